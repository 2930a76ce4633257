/*
 * Holds inventory in two typed tables inside one DataSet: item definitions, and item associations
 * that link an item to a printer with its tracking settings and usage levels. Each table creates
 * rows of its own row class by overriding GetRowType and NewRowFromBuilder, which lets the Add…Row
 * methods cast the result of NewRow. The three usage-level columns start as DBNull on a new
 * association row. Readers therefore test the Is…Null methods first, as GetAssociatedItemUsed
 * does.
 */
using System;
using System.Data;

namespace Maestro
{
    /// <summary>
    /// The inventory data InventoryUtility reads: item definitions (how an item's level is shown)
    /// and item associations (an item fitted to a printer, with its tracking unit, maximum,
    /// adjustment and the usage counted so far, all levels in base units).
    /// </summary>
    public class NetworkDataSet : DataSet
    {
        public NetworkDataSet()
            : base("NetworkDataSet")
        {
            // The tables are created and added only here, so the ItemDefinition and
            // ItemAssociation properties always point at the tables inside this DataSet.
            ItemDefinition = new ItemDefinitionDataTable();
            ItemAssociation = new ItemAssociationDataTable();
            Tables.Add(ItemDefinition);
            Tables.Add(ItemAssociation);
        }

        public ItemDefinitionDataTable ItemDefinition { get; private set; }

        public ItemAssociationDataTable ItemAssociation { get; private set; }

        /// <summary>
        /// The usage counted for the association, in base units; 0 when none is counted.
        /// </summary>
        public double GetAssociatedItemUsed(ItemAssociationRow associationRow)
        {
            // The null test comes first because the UsageLevel getter unboxes the cell and throws
            // on DBNull. A row with no usage gives 0; one holding 12.5 gives 12.5.
            return associationRow.IsUsageLevelNull() ? 0 : associationRow.UsageLevel;
        }

        public class ItemDefinitionDataTable : DataTable
        {
            public ItemDefinitionDataTable()
                : base("ItemDefinition")
            {
                Columns.Add("Name", typeof(string));
                Columns.Add("Type", typeof(string));
                Columns.Add("Category", typeof(string));
                Columns.Add("DisplayAs", typeof(string));
            }

            public ItemDefinitionRow AddItemDefinitionRow(string name, string type, string category, string displayAs)
            {
                // The cast holds because NewRowFromBuilder returns an ItemDefinitionRow. Without
                // that override it would throw InvalidCastException.
                var row = (ItemDefinitionRow)NewRow();
                row["Name"] = name;
                row["Type"] = type;
                row["Category"] = category;
                // Set through the property, so a null display text is stored as DBNull.
                row.DisplayAs = displayAs;
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType() { return typeof(ItemDefinitionRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ItemDefinitionRow(builder); }
        }

        public class ItemDefinitionRow : DataRow
        {
            internal ItemDefinitionRow(DataRowBuilder builder) : base(builder) { }

            public string DisplayAs
            {
                get { return IsNull("DisplayAs") ? null : (string)this["DisplayAs"]; }
                // The (object) cast lets ?? combine a string with DBNull.Value.
                set { this["DisplayAs"] = (object)value ?? DBNull.Value; }
            }
        }

        public class ItemAssociationDataTable : DataTable
        {
            public ItemAssociationDataTable()
                : base("ItemAssociation")
            {
                Columns.Add("ItemName", typeof(string));
                Columns.Add("PrinterName", typeof(string));
                Columns.Add("Tracking", typeof(string));
                Columns.Add("TrackingEnabled", typeof(bool));
                Columns.Add("UsageLevel", typeof(double));
                Columns.Add("UsageLevelMaximum", typeof(double));
                Columns.Add("UsageLevelAdjustment", typeof(double));
            }

            /// <summary>
            /// UsageLevel, UsageLevelMaximum and UsageLevelAdjustment stay DBNull on the new row
            /// until they are set.
            /// </summary>
            public ItemAssociationRow AddItemAssociationRow(string itemName, string printerName, string tracking, bool trackingEnabled)
            {
                var row = (ItemAssociationRow)NewRow();
                row["ItemName"] = itemName;
                row["PrinterName"] = printerName;
                row.Tracking = tracking;
                row.TrackingEnabled = trackingEnabled;
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType() { return typeof(ItemAssociationRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ItemAssociationRow(builder); }
        }

        public class ItemAssociationRow : DataRow
        {
            internal ItemAssociationRow(DataRowBuilder builder) : base(builder) { }

            public string Tracking
            {
                get { return IsNull("Tracking") ? null : (string)this["Tracking"]; }
                set { this["Tracking"] = (object)value ?? DBNull.Value; }
            }

            public bool TrackingEnabled
            {
                // A DBNull cell reads as false instead of throwing.
                get { return !IsNull("TrackingEnabled") && (bool)this["TrackingEnabled"]; }
                set { this["TrackingEnabled"] = value; }
            }

            public double UsageLevel
            {
                // There is no null check here, so reading a DBNull cell throws
                // InvalidCastException. Call IsUsageLevelNull first.
                get { return (double)this["UsageLevel"]; }
                set { this["UsageLevel"] = value; }
            }

            public double UsageLevelMaximum
            {
                get { return (double)this["UsageLevelMaximum"]; }
                set { this["UsageLevelMaximum"] = value; }
            }

            public double UsageLevelAdjustment
            {
                get { return (double)this["UsageLevelAdjustment"]; }
                set { this["UsageLevelAdjustment"] = value; }
            }

            /// <summary>
            /// These three tests tell whether each usage cell has been set, so check them before
            /// reading its getter.
            /// </summary>
            public bool IsUsageLevelNull() { return IsNull("UsageLevel"); }
            public bool IsUsageLevelMaximumNull() { return IsNull("UsageLevelMaximum"); }
            public bool IsUsageLevelAdjustmentNull() { return IsNull("UsageLevelAdjustment"); }
        }
    }
}

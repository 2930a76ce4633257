// Stand-in for Syncfusion's SfDataGrid (Syncfusion.SfDataGrid.XForms; a paid licence, so not used):
// a plain Xamarin.Forms view holding the rows, the columns, the selection and a filtered view of the
// rows, with the events the pages handle. It draws nothing itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Auto, Star, LastColumnFill, SizeToHeader }
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum ScrollMode { None, Bounce }
    public enum LiveDataUpdateMode { Default, AllowDataShaping, AllowSummaryUpdate }

    /// <summary>
    /// Draws no cells and does not sort: SortColumnDescriptions, AutoGenerateColumns, sizing and
    /// style properties are only stored, whereas the library grid lays out and sorts its rows by
    /// them.
    /// </summary>
    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).ItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).OnSelectionChanged(o, n));

        public SfDataGrid()
        {
            SelectionController = new GridSelectionController(this);
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public ObservableCollection<SortColumnDescription> SortColumnDescriptions { get; } = new ObservableCollection<SortColumnDescription>();
        public static readonly BindableProperty GridStyleProperty =
            BindableProperty.Create(nameof(GridStyle), typeof(DataGridStyle), typeof(SfDataGrid), null);

        public DataGridStyle GridStyle
        {
            get => (DataGridStyle)GetValue(GridStyleProperty);
            set => SetValue(GridStyleProperty, value);
        }
        public bool AllowResizingColumn { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowTriStateSorting { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        public ColumnSizer ColumnSizer { get; set; }
        public double HeaderRowHeight { get; set; } = 40;
        public double RowHeight { get; set; } = 48;
        public SelectionMode SelectionMode { get; set; }
        public ScrollMode VerticalOverScrollMode { get; set; }
        public LiveDataUpdateMode LiveDataUpdateMode { get; set; }

        /// <summary>The rows as shown: ItemsSource through the view's filter. Null until there are rows.</summary>
        public GridCollectionView View { get; private set; }

        public GridSelectionController SelectionController { get; }

        public event EventHandler<GridTappedEventArgs> GridTapped;
        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<QueryRowStyleEventArgs> QueryRowStyle;
        public event EventHandler<GridViewCreatedEventArgs> GridViewCreated;

        /// <summary>Asks the pages for each shown row's style again.</summary>
        public void Refresh()
        {
            if (View == null) return;
            // QueryRowStyle fires only here, for every shown row at once, and nothing reads the
            // Style or Handled a handler sets; the library grid raises it as each row is drawn and
            // applies the style.
            foreach (var row in View.Records)
                QueryRowStyle?.Invoke(this, new QueryRowStyleEventArgs(row));
        }

        /// <summary>What a tap on a row does: selects it (unless selection is off) and reports the tap.</summary>
        public void TapRow(object rowData)
        {
            if (SelectionMode != SelectionMode.None)
                SelectedItem = SelectionMode == SelectionMode.SingleDeselect && Equals(SelectedItem, rowData) ? null : rowData;
            GridTapped?.Invoke(this, new GridTappedEventArgs(rowData));
        }

        void ItemsSourceChanged()
        {
            // The view reads the source once, so adding to an observable ItemsSource changes
            // Records only at the next RefreshFilter or a new ItemsSource, unlike the library
            // grid, which follows collection changes; a new view starts with no Filter.
            View = ItemsSource is IEnumerable items ? new GridCollectionView(items) : null;
            if (View != null)
                GridViewCreated?.Invoke(this, new GridViewCreatedEventArgs());
            Refresh();
        }

        void OnSelectionChanged(object oldItem, object newItem)
        {
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(
                newItem == null ? new List<object>() : new List<object> { newItem },
                oldItem == null ? new List<object>() : new List<object> { oldItem }));
        }
    }

    public class GridSelectionController
    {
        readonly SfDataGrid grid;

        public GridSelectionController(SfDataGrid grid) { this.grid = grid; }

        public void ClearSelection() { grid.SelectedItem = null; }
    }

    /// <summary>The rows of ItemsSource that pass Filter, read afresh on RefreshFilter.</summary>
    public class GridCollectionView
    {
        readonly IEnumerable source;

        public GridCollectionView(IEnumerable source)
        {
            this.source = source;
            RefreshFilter();
        }

        public Predicate<object> Filter { get; set; }

        public IReadOnlyList<object> Records { get; private set; }

        public void RefreshFilter()
        {
            Records = source.Cast<object>().Where(o => Filter == null || Filter(o)).ToList();
        }
    }

    public class DataGridStyle
    {
    }

    public abstract class GridColumn : BindableObject
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public double Width { get; set; } = double.NaN;
        public bool AllowSorting { get; set; } = true;
        public FontAttributes HeaderFontAttribute { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public Thickness Padding { get; set; }
        public string Format { get; set; }
        public BindingBase DisplayBinding { get; set; }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridDateTimeColumn : GridColumn
    {
    }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GridTappedEventArgs : EventArgs
    {
        public GridTappedEventArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class GridViewCreatedEventArgs : EventArgs
    {
    }

    public class QueryRowStyleEventArgs : EventArgs
    {
        public QueryRowStyleEventArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
        public RowStyle Style { get; } = new RowStyle();
        public bool Handled { get; set; }
    }

    public class RowStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color ForegroundColor { get; set; } = Color.Default;
    }
}

/*
 * Loads custom fields and their allowed values from the database and saves edited fields back.
 * GetAll runs one joined query and folds the flat rows into CustomField objects, each holding its
 * CustomFieldValue list. Update writes a list of fields inside one transaction, replacing every
 * field's stored values each time. Both methods open their own connection from the base Repository
 * and pass the logger into each query call.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// Each public method opens and disposes its own connection, so calls share no connection or
    /// transaction state.
    /// </summary>
    public class CustomFieldRepository : Repository, ICustomFieldRepository
    {
        private readonly ILogger<CustomFieldRepository> logger;

        /// <summary>
        /// Options and formatter go to the base class; only the logger is kept here, and it is
        /// handed to every query and execute call.
        /// </summary>
        public CustomFieldRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter,
            ILogger<CustomFieldRepository> logger) : base(dbOptions, sqlFormatter)
        {
            this.logger = logger;
        }

        public async Task<List<CustomField>> GetAll()
        {
            List<CustomField> pocos = new List<CustomField>();
            // The LEFT JOIN keeps fields that have no values; for those, the row carries nulls in
            // the cfv columns. The cf and cfv prefixes on the aliases keep the two tables' value
            // and displayindex columns apart in the dynamic row.
            StringBuilder sb = new StringBuilder("select " +
                "cf.name as cfname, cf.value as cfvalue, cf.display as cfdisplay, cf.displayindex as cfdisplayindex, " +
                "cf.uieditable as cfuieditable, " +
                "cf.handhelddisplay as cfhandhelddisplay, cf.handheldvalue as cfhandheldvalue, cf.handhelddisplayindex as cfhandhelddisplayindex, " +
                "cf.datatype as cfdatatype, " +
                "cfv.value as cfvvalue, cfv.displayindex as cfvdisplayindex, cfv.customfieldname as cfvcustomfieldname " +
                "FROM customfield cf " +
                "LEFT JOIN customfieldvalue cfv ON cfv.customfieldname = cf.name " +

                "ORDER BY cfdisplayindex ASC, cfname ASC, cfvdisplayindex ASC");

            using (DbConnection conn = GetConnection())
            {
                IEnumerable<dynamic> result = await conn.QueryAsync(sb.ToString(), logger);
                // Holds the field that rows are currently being added to, carried from one loop
                // pass to the next.
                CustomField currentCustomField = null;
                foreach (dynamic row in result)
                {
                    string cfName = row.cfname;
                    string cfValue = row.cfvalue;
                    bool cfDisplay = row.cfdisplay;
                    // The column comes back as dynamic, so Convert is used instead of a plain
                    // conversion, which would fail if the driver returns a wider integer type.
                    short cfDisplayIndex = Convert.ToInt16(row.cfdisplayindex);
                    bool cfUIEditable = row.cfuieditable;

                    bool cfHandheldDisplay = row.cfhandhelddisplay;
                    string cfHandheldValue = row.cfhandheldvalue;
                    short cfHandheldDisplayIndex = Convert.ToInt16(row.cfhandhelddisplayindex);

                    string cfDataType = row.cfdatatype;

                    string cfvValue = row.cfvvalue;
                    byte? cfvDisplayIndex = Convert.ToByte(row.cfvdisplayindex);

                    try
                    {
                        // Rows arrive ordered by field display index and then field name, so all
                        // rows for one field are adjacent even when two fields share a display
                        // index.
                        if (currentCustomField == null || !currentCustomField.Name.Equals(cfName))
                        {
                            currentCustomField = new CustomField
                            {
                                Name = cfName,
                                Value = cfValue,
                                Display = cfDisplay,
                                DisplayIndex = cfDisplayIndex,
                                UIEditable = cfUIEditable,
                                HandheldDisplay = cfHandheldDisplay,
                                HandheldValue = cfHandheldValue,
                                HandheldDisplayIndex = cfHandheldDisplayIndex,
                                DataType = cfDataType,
                            };

                            pocos.Add(currentCustomField);
                        }

                        // For example, a field "Size" with values "S" and "M" gives two rows. The
                        // first row creates the field and adds "S", and the second row adds "M" to
                        // the same object.
                        if(cfvValue != null && cfvDisplayIndex != null)
                        {
                            CustomFieldValue cfv = new CustomFieldValue
                            {
                                Value = cfvValue,
                                DisplayIndex = (byte)cfvDisplayIndex,
                                CustomFieldName = cfName
                            };

                            currentCustomField.CustomFieldValues.Add(cfv);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws while being mapped is dropped, and the loop goes on
                        // with the next row.
                        continue;
                    }
                }

                return pocos;
            }

        }

        /// <summary>
        /// The fields are matched by Name, and Name itself is never changed.
        /// </summary>
        public async Task Update(List<CustomField> pocos)
        {
            using (DbConnection conn = GetConnection())
            {
                // All updates, deletes and inserts for every field share this transaction.
                using (DbTransaction tr = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var poco in pocos)
                        {
                            //UPDATE CUSTOMFIELD
                            StringBuilder sb = new StringBuilder("UPDATE customfield SET value=@Value,display=@Display,displayindex=@Displayindex,uieditable=@UIEditable,")
                            .Append("handhelddisplay=@HandheldDisplay,handheldvalue=@HandheldValue,handhelddisplayindex=@HandheldDisplayIndex,")
                            .Append("datatype=@DataType WHERE name=@Name");
                            // Dapper-style parameters are read from the poco's properties by name.
                            // If no row has that name, nothing is updated, but the value rows
                            // below are still deleted and inserted.
                            await conn.ExecuteAsync(sb.ToString(), logger, poco, tr);

                            //INSERT CUSTOMFIELDVALUE
                            //Delete then insert always (A delete always occurs because current versions of the UI less than the version were this is applicable, are not aware of the concept of Value being an 'enum' vs a free-form value.
                            string sql = "DELETE FROM customfieldvalue WHERE customfieldname=@customfieldname";
                            await conn.ExecuteAsync(sql, logger, new { customfieldname = poco.Name }, tr);

                            // The values are inserted in list order. An empty list leaves the
                            // field with no stored values.
                            foreach (var cfvs in poco.CustomFieldValues)
                            {
                                sb = new StringBuilder("INSERT INTO customfieldvalue(value,displayindex, customfieldname) VALUES (@Value, @Displayindex, @CustomFieldName)");
                                await conn.ExecuteAsync(sb.ToString(), logger, cfvs, tr);
                            }
                        }

                        // The commit runs only after all fields are written, so a failure partway
                        // through leaves none of the list saved.
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // After rollback the exception is rethrown, so the caller sees the
                        // failed save.
                        tr.Rollback();
                        throw;
                    }
                }
            }
        }
    }
}

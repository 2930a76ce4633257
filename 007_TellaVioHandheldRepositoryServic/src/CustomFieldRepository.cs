/*
 * Keeps custom fields and their ordered values in a local SQLite database, with every read and
 * replace serialised through the Mutex from the base class. GetAll loads fields in handheld
 * display order, then queries each field's values by name. Update deletes both tables and
 * reinserts the given fields with their values.
 */
namespace TellaVio.HandheldRepository.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using TellaVio.Client.Interface;
    using TellaVio.Entities;
    using TellaVio.Entities.Libs;
    using TellaVio.HandheldRepository.Libs;

    public class CustomFieldRepository : Repository, ICustomFieldRepository
    {
        public CustomFieldRepository(ISQLite connection, ISqlFormatter sqlFormatter) : base(connection, sqlFormatter)
        {
        }

        public async Task<List<CustomField>> GetAll()
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // Issues one further query per field, so three fields cost four queries in all.
                var customFields = await iSqlLite.GetConnection("GetAll").QueryAsync<CustomField>(
                    "select * from customfield order by handhelddisplayindex");

                foreach (var customField in customFields)
                {
                    var customFieldValues = await iSqlLite.GetConnection("GetAll").QueryAsync<CustomFieldValue>(
                        "select * from customfieldvalue where customfieldname=? ORDER BY displayindex", customField.Name);

                    customField.CustomFieldValues = customFieldValues;
                }

                return customFields;
            }
        }

        /// <summary>
        /// Replaces all stored rows rather than merging, so an empty list leaves both tables empty.
        /// </summary>
        public async Task Update(List<CustomField> pocos)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                await iSqlLite.GetConnection("Update").ExecuteAsync("DELETE FROM customfield");
                await iSqlLite.GetConnection("Update").ExecuteAsync("DELETE FROM customfieldvalue");

                foreach (var poco in pocos)
                {
                    await HandheldSchema.Insert(iSqlLite.GetConnection("Update"), "customfield", poco);

                    // Values are inserted as given and nothing here sets their customfieldname, so
                    // each must already carry its field's name for GetAll to find it.
                    foreach (var customFieldValue in poco.CustomFieldValues)
                    {
                        await iSqlLite.GetConnection("Update").InsertAsync(customFieldValue);
                    }
                }
            }
        }
    }
}

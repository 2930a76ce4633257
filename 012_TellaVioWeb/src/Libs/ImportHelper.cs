/*
 * Reads uploaded Excel workbooks with the EPPlus library. Uploads are stored under a temp import
 * folder and addressed by file id. GetColumns turns the cells of row 1 of the first worksheet into
 * column descriptors with zero-based indexes, which a caller can pair with ImportField definitions
 * to build MappedImportField entries. GetEntities then reads each row of the first worksheet,
 * creates one T per row and copies cell text into the properties the mapping names.
 * GetImportFilePath resolves every file id and throws for any that points outside the import
 * folder.
 */
using TellaVio.Entities;
using Newtonsoft.Json;
using System.Text;
using OfficeOpenXml;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.Web.Libs
{
    public class ImportError
    {
        public int Row { get; set; }

        public string? Error { get; set; }
    }

    public class ImportHelper
    {
        public const int CLEANUPTHRESHOLD_HOURS = 48;



        /// <summary>
        /// Creates the folder on each access if it is missing, so callers can write into it without
        /// checking first.
        /// </summary>
        public static String ImportFolder
        {
            get
            {
                String tempFolder = Path.GetTempPath();
                String webTemp = Path.Combine(tempFolder, "tellavioImports");

                if (!Directory.Exists(webTemp))
                    Directory.CreateDirectory(webTemp);

                return webTemp;
            }
        }


        public static List<ImportColumn> GetColumns(string fileId)
        {
            FileInfo file = new FileInfo(GetImportFilePath(fileId));
            List<ImportColumn> result = new List<ImportColumn>();

            using (ExcelPackage package = new ExcelPackage(file))
            {
         
                foreach (var ws in package.Workbook.Worksheets)
                {
                    ExcelCellAddress? start = ws.Dimension.Start;
                    ExcelCellAddress? end = ws.Dimension.End;
                    // The upper bound of 1 limits the scan to row 1, the header row; if the used
                    // range starts below row 1, the loop body never runs and no columns are
                    // returned.
                    for (int row = start.Row; row <= 1; row++)
                    {
                        StringBuilder sb = new StringBuilder("Row:").Append(row).Append("...");
                  
                        for (int col = start.Column; col <= end.Column; col++)
                        {
                            Object value = ws.Cells[row, col].Text;
                            // EPPlus columns are 1-based, and subtracting 1 gives the index
                            // GetEntities looks up; for example column C (3) becomes 2. The cell's
                            // displayed text becomes the name.
                            ImportColumn column = new ImportColumn() { ColumnIndex = col - 1, ColumnName = value.ToString() };
                            result.Add(column);
                     
                        }
                       
                        Console.WriteLine(sb);
                    }
                    // The break stops after the first worksheet in enumeration order.
                    break;
                }
            }

            return result;
        }

        public static List<T> GetEntities<T>(String fileId, List<MappedImportField> importFields, bool includeFirstRow) where T : new()
        {
            FileInfo file = new FileInfo(GetImportFilePath(fileId));
            List<T> result = new List<T>();
   
            using (ExcelPackage package = new ExcelPackage(file))
            {
                ExcelWorksheet ws = package.Workbook.Worksheets[0];
                ExcelCellAddress? start = ws.Dimension.Start;
                ExcelCellAddress? end = ws.Dimension.End;

 
                // Each mapped field's property is resolved once, before the row loop, and matched
                // case-insensitively. A name with no matching property is stored as null, and a
                // field name listed twice with a column makes Add throw.
                Dictionary<string, System.Reflection.PropertyInfo> propertiesByName = new Dictionary<string, System.Reflection.PropertyInfo>();

                foreach (MappedImportField field in importFields)
                {
                    if (field.ColumnIndex != null)
                    {
                        string fieldName = field.FieldName;
                        var prop = typeof(T).GetProperty(fieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                        propertiesByName.Add(fieldName, prop);
                    }
                }


                for (int row = start.Row; row <= end.Row; row++)
                {
                    // Row 1 is treated as the header and skipped unless includeFirstRow is set.
                    // The test uses absolute row 1, not start.Row.
                    if (!includeFirstRow && row == 1)
                        continue;

                    Dictionary<int, string> valuesByIndex = new Dictionary<int, string>();

                    StringBuilder sb = new StringBuilder("Row:").Append(row).Append("...");
                    for (int col = start.Column; col <= end.Column; col++)
                    {
                        // Text is the formatted cell text, so numbers and dates arrive as they are
                        // displayed.
                        Object value = ws.Cells[row, col].Text;
                        sb.Append("col").Append(col).Append(":").Append(value).Append("------");
                        // Keys are zero-based to match ImportColumn.ColumnIndex, so a mapping to
                        // index 0 reads sheet column A.
                        valuesByIndex[col - 1] = value.ToString();
                    }
                    Console.WriteLine(sb);

                    // An entity is added for every row, including rows whose cells are all empty;
                    // such rows keep default property values.
                    T entity = new T();

                    foreach (MappedImportField field in importFields)
                    {
                        if (field.ColumnIndex != null)
                        {
                            // A mapped index outside the used range is skipped for that row.
                            if (valuesByIndex.ContainsKey(field.ColumnIndex.Value))
                            {
                                String val = valuesByIndex[field.ColumnIndex.Value];
                                string fieldName = field.FieldName;
                                var prop = propertiesByName[fieldName];
                                // An empty cell leaves the property at its default, and a field
                                // without a matching property is ignored. The value is always
                                // passed to SetValue as a string.
                                if (prop != null && !String.IsNullOrEmpty(val))
                                    prop.SetValue(entity, val);
                            }
                        }
                    }

                    result.Add(entity);
                }

            }

            return result;
        }

        public static String GetImportFilePath(String fileId)
        {
            // Both paths are normalized with GetFullPath, so ".." segments in fileId are resolved
            // before the containment test. For example, "../x.xlsx" lands outside the folder and
            // throws. An absolute fileId replaces the folder inside Path.Combine and is rejected
            // the same way.
            String folder = Path.GetFullPath(ImportFolder);
            String path = Path.GetFullPath(Path.Combine(folder, fileId));
            // The trailing separator stops a sibling such as "tellavioImports2" from passing the
            // prefix test.
            String prefix = Path.EndsInDirectorySeparator(folder) ? folder : folder + Path.DirectorySeparatorChar;

            if (!path.StartsWith(prefix, StringComparison.Ordinal))
                throw new ArgumentException("Invalid file id.", nameof(fileId));

            return path;
        }

    }

    /// <summary>
    /// Pairs a field definition with the zero-based sheet column chosen for it; a null ColumnIndex
    /// leaves the field unmapped, and GetEntities skips it.
    /// </summary>
    public class MappedImportField : ImportField
    {
        public int? ColumnIndex { get; set; }
    }

    /// <summary>
    /// One header cell from GetColumns: its text and its zero-based column index.
    /// </summary>
    public class ImportColumn
    {
        public string? ColumnName { get; set; }

        public int ColumnIndex { get; set; }
    }

    /// <summary>
    /// Describes a target property. FieldName is matched case-insensitively against T's public
    /// instance properties in GetEntities, and Required is not read by ImportHelper.
    /// </summary>
    public class ImportField
    {
        public ImportField()
        {
        }

        public ImportField(string fieldname, string displayname, bool required)
        {
            this.FieldName = fieldname;
            this.DisplayName = displayname;
            this.Required = required;
        }

        public string FieldName { get; set; }

        public string DisplayName { get; set; }

        public bool Required { get; set; }

    }
}

using Dapper;
using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TellaVio.Repository.Libs.Extensions
{
    /// <summary>
    /// The SQL names the tag columns vtag... (vtagid, vtagx, parentvtag ...) where the entities
    /// name their properties ValleVik... (ValleVikID, ValleVikX, ParentValleVik ...). This is the
    /// one place that joins the two names: a vtag column is read into the ValleVik property, and a
    /// @vtag parameter that the SQL names is bound from the ValleVik property.
    /// </summary>
    public static class ValleVikNames
    {
        /// <summary>
        /// Makes every Dapper row mapping fall back to the ValleVik name of a vtag column.
        /// </summary>
        public static void Register()
        {
            Func<Type, SqlMapper.ITypeMap> inner = SqlMapper.TypeMapProvider;
            SqlMapper.TypeMapProvider = type => new TypeMap(inner(type));
        }

        /// <summary>
        /// An entity or anonymous object whose ValleVik properties the SQL names as @vtag... comes
        /// back as DynamicParameters that carry those names too; anything else is returned as
        /// given.
        /// </summary>
        public static object Parameters(string sql, object param)
        {
            if (param == null || param is SqlMapper.IDynamicParameters || param is System.Collections.IEnumerable)
                return param;
            DynamicParameters dp = null;
            foreach (PropertyInfo p in param.GetType().GetProperties())
            {
                if (p.Name.IndexOf("ValleVik", StringComparison.OrdinalIgnoreCase) < 0 || p.GetIndexParameters().Length > 0)
                    continue;
                string name = Regex.Replace(p.Name, "ValleVik", "vtag", RegexOptions.IgnoreCase);
                if (!Regex.IsMatch(sql, "[@:]" + name + "\\b", RegexOptions.IgnoreCase))
                    continue;
                if (dp == null)
                    dp = new DynamicParameters(param);
                dp.Add(name, p.GetValue(param));
            }
            return (object)dp ?? param;
        }

        class TypeMap : SqlMapper.ITypeMap
        {
            readonly SqlMapper.ITypeMap map;

            public TypeMap(SqlMapper.ITypeMap map) { this.map = map; }

            public ConstructorInfo FindConstructor(string[] names, Type[] types) => map.FindConstructor(names, types);

            public ConstructorInfo FindExplicitConstructor() => map.FindExplicitConstructor();

            public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName) => map.GetConstructorParameter(constructor, columnName);

            public SqlMapper.IMemberMap GetMember(string columnName) =>
                map.GetMember(columnName) ?? map.GetMember(Regex.Replace(columnName, "vtag", "vallevik", RegexOptions.IgnoreCase));
        }
    }
}

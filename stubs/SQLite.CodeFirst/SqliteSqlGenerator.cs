// Stands in for the SQLite.CodeFirst package (creating SQLite tables from the EF6 model).
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Annotations;
using System.Linq;
using System.Text;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Generates CREATE TABLE statements for the entity sets of a store model and CREATE INDEX
    /// statements for the indexes declared with [Index].
    /// </summary>
    public class SqliteSqlGenerator : ISqlGenerator
    {
        private const string IndexAnnotationName =
            "http://schemas.microsoft.com/ado/2013/11/edm/customannotation:Index";

        public string Generate(EdmModel storeModel)
        {
            return string.Join(";\n", CreateStatements(storeModel)) + ";";
        }

        internal static IEnumerable<string> TableNames(EdmModel storeModel)
        {
            return storeModel.Container.EntitySets.Select(TableName);
        }

        internal static List<string> CreateStatements(EdmModel storeModel)
        {
            var statements = new List<string>();
            foreach (EntitySet set in storeModel.Container.EntitySets)
            {
                statements.Add(CreateTable(set));
                statements.AddRange(CreateIndexes(set));
            }
            return statements;
        }

        /// <summary>
        /// This stub writes only each column's type, NOT NULL and a PRIMARY KEY clause; the
        /// SQLite.CodeFirst package also writes foreign key constraints for the model's
        /// associations, which this stub leaves out.
        /// </summary>
        private static string CreateTable(EntitySet set)
        {
            var lines = new List<string>();
            foreach (EdmProperty property in set.ElementType.Properties)
            {
                string line = Quote(property.Name) + " " + ColumnType(property);
                if (!property.Nullable)
                {
                    line += " NOT NULL";
                }
                lines.Add(line);
            }

            var keys = set.ElementType.KeyProperties.Select(p => Quote(p.Name)).ToList();
            if (keys.Count > 0)
            {
                lines.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            }

            var sql = new StringBuilder();
            sql.Append("CREATE TABLE ").Append(Quote(TableName(set))).Append(" (\n    ");
            sql.Append(string.Join(",\n    ", lines)).Append("\n)");
            return sql.ToString();
        }

        private static IEnumerable<string> CreateIndexes(EntitySet set)
        {
            // (index name, order, column, unique) for every [Index] on a column of this table.
            var columns = new List<System.Tuple<string, int, string, bool>>();
            foreach (EdmProperty property in set.ElementType.Properties)
            {
                foreach (MetadataProperty meta in property.MetadataProperties)
                {
                    var annotation = meta.Value as IndexAnnotation;
                    if (meta.Name != IndexAnnotationName || annotation == null)
                    {
                        continue;
                    }
                    foreach (var index in annotation.Indexes)
                    {
                        string name = index.Name ?? "IX_" + property.Name;
                        columns.Add(System.Tuple.Create(name, index.Order, property.Name, index.IsUnique));
                    }
                }
            }

            foreach (var group in columns.GroupBy(c => c.Item1))
            {
                var ordered = group.OrderBy(c => c.Item2).Select(c => Quote(c.Item3));
                yield return string.Format(
                    "CREATE {0}INDEX {1} ON {2} ({3})",
                    group.Any(c => c.Item4) ? "UNIQUE " : "",
                    Quote(group.Key),
                    Quote(TableName(set)),
                    string.Join(", ", ordered));
            }
        }

        private static string ColumnType(EdmProperty property)
        {
            PrimitiveType type = property.PrimitiveType;
            if (type == null)
            {
                return "TEXT";
            }
            switch (type.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean:
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64:
                    return "INTEGER";
                case PrimitiveTypeKind.Decimal:
                case PrimitiveTypeKind.Single:
                case PrimitiveTypeKind.Double:
                    return "REAL";
                case PrimitiveTypeKind.Binary:
                    return "BLOB";
                default:
                    return "TEXT";
            }
        }

        private static string TableName(EntitySet set)
        {
            // The schema ("dbo") has no meaning in SQLite and is left out.
            return string.IsNullOrEmpty(set.Table) ? set.Name : set.Table;
        }

        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}

// Stands in for the SQLite.CodeFirst package (creating SQLite tables from the EF6 model).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// The part the initializers share: finding the data file and creating the model's tables.
    /// </summary>
    internal sealed class SqliteDatabaseCreator
    {
        private readonly DbModelBuilder _modelBuilder;

        public SqliteDatabaseCreator(DbModelBuilder modelBuilder)
        {
            if (modelBuilder == null)
            {
                throw new ArgumentNullException("modelBuilder");
            }
            _modelBuilder = modelBuilder;
        }

        /// <summary>
        /// False for an in-memory database, a missing data file or (when asked) an empty one.
        /// </summary>
        public static bool DatabaseExists(DbContext context, bool nullByteFileMeansNotExisting)
        {
            string path = DataFilePath(context.Database.Connection);
            if (path == null || !File.Exists(path))
            {
                return false;
            }
            return !(nullByteFileMeansNotExisting && new FileInfo(path).Length == 0);
        }

        /// <summary>
        /// Creates the tables and indexes on the context's connection in one transaction,
        /// dropping the model's tables first when asked. The connection is left as it was found.
        /// </summary>
        public void Create(DbContext context, bool dropFirst)
        {
            DbConnection connection = context.Database.Connection;
            string path = DataFilePath(connection);
            if (path != null)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }

            DbModel model = _modelBuilder.Build(connection);
            var statements = new List<string>();
            if (dropFirst)
            {
                statements.AddRange(SqliteSqlGenerator.TableNames(model.StoreModel)
                    .Select(t => "DROP TABLE IF EXISTS " + SqliteSqlGenerator.Quote(t)));
            }
            statements.AddRange(SqliteSqlGenerator.CreateStatements(model.StoreModel));

            using (DbContextTransaction transaction = context.Database.BeginTransaction())
            {
                foreach (string statement in statements)
                {
                    context.Database.ExecuteSqlCommand(statement);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// The full path of the data file, or null for ":memory:" or no Data Source.
        /// </summary>
        private static string DataFilePath(DbConnection connection)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            object value;
            if (!builder.TryGetValue("Data Source", out value) && !builder.TryGetValue("DataSource", out value))
            {
                return null;
            }
            string path = Convert.ToString(value).Trim();
            if (path.Length == 0 || path.Equals(":memory:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            const string dataDirectory = "|DataDirectory|";
            if (path.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
            {
                string root = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                    ?? AppDomain.CurrentDomain.BaseDirectory;
                path = Path.Combine(root, path.Substring(dataDirectory.Length).TrimStart('\\', '/'));
            }
            return Path.GetFullPath(path);
        }
    }
}

// Stands in for the SQLite.CodeFirst package (creating SQLite tables from the EF6 model).
using System.Data.Entity;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Creates the SQLite database from the model when its data file does not exist yet
    /// (or is empty, when nullByteFileMeansNotExisting is set), then seeds it.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        private readonly SqliteDatabaseCreator _creator;
        private readonly bool _nullByteFileMeansNotExisting;

        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder, bool nullByteFileMeansNotExisting = false)
        {
            _creator = new SqliteDatabaseCreator(modelBuilder);
            _nullByteFileMeansNotExisting = nullByteFileMeansNotExisting;
        }

        public virtual void InitializeDatabase(TContext context)
        {
            if (SqliteDatabaseCreator.DatabaseExists(context, _nullByteFileMeansNotExisting))
            {
                return;
            }
            _creator.Create(context, false);
            Seed(context);
            context.SaveChanges();
        }

        protected virtual void Seed(TContext context)
        {
        }
    }
}

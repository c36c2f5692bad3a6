// Stands in for the SQLite.CodeFirst package (creating SQLite tables from the EF6 model).
using System.Data.Entity;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Drops the model's tables and creates them afresh on every initialization, then seeds.
    /// </summary>
    public class SqliteDropCreateDatabaseAlways<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        private readonly SqliteDatabaseCreator _creator;

        public SqliteDropCreateDatabaseAlways(DbModelBuilder modelBuilder)
        {
            _creator = new SqliteDatabaseCreator(modelBuilder);
        }

        public virtual void InitializeDatabase(TContext context)
        {
            _creator.Create(context, true);
            Seed(context);
            context.SaveChanges();
        }

        protected virtual void Seed(TContext context)
        {
        }
    }
}

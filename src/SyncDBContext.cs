using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using jalroTix.Model;
using SQLite.CodeFirst;

namespace jalroTix
{
	public class DBConn
	{
		private static SQLiteConnection _conn;

		public static DbConnection GetConnection(string connectionString)
		{
			// The configuration is read even when a connection string is passed in.
			jalroTixConf conf = Configuration.Instance.GetServiceConfiguration();

			if (string.IsNullOrEmpty(connectionString))
			{
				connectionString = conf.GetDbConnectionString();
			}

			// One shared connection is kept for the process, and the connection string is used
			// only on the first call, later strings are ignored.
			if (_conn == null)
			{
				_conn = new SQLiteConnection(connectionString);
			}

			return _conn;
		}
	}

	public class SyncDBContext : DbContext
	{
		private static jalroTix.Configuration _config = jalroTix.Configuration.Instance;

		public DbSet<SyncObject> SyncObjects { get; set; }
		public DbSet<UserGroup> UserGroups { get; set; }
		public DbSet<UserGroupAssignment> UserGroupAssignments { get; set; }

		/// <summary>
		/// Passing true lets this context dispose the shared connection, which the next
		/// GetConnection call still returns.
		/// </summary>
		public SyncDBContext() : base(DBConn.GetConnection(null), true)
		{
			if (_config == null || _config.GetServiceConfiguration() == null)
			{
				throw new SystemException("could not get DB configuration.");
			}
			System.Data.Entity.Database.SetInitializer<SyncDBContext>(_config.GetServiceConfiguration().GetDbInitializer());
		}

		public SyncDBContext(string connectionString, IDatabaseInitializer<SyncDBContext> strategy)
			: base(DBConn.GetConnection(connectionString), false)
		{
			System.Data.Entity.Database.SetInitializer<SyncDBContext>(strategy);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// Setting the initializer here overrides whatever either constructor set, because
			// model creation runs after them.
			System.Data.Entity.Database.SetInitializer<SyncDBContext>(
					new SqliteCreateDatabaseIfNotExists<SyncDBContext>(modelBuilder, true)
				);

			DbModel dbModel = modelBuilder.Build(this.Database.Connection);
			ISqlGenerator sqliteGenerator = new SqliteSqlGenerator();
			string sql = sqliteGenerator.Generate(dbModel.StoreModel);
		}
	}

	public class SyncDBContextInitializer : SqliteDropCreateDatabaseAlways<SyncDBContext>
	{
		public SyncDBContextInitializer(DbModelBuilder modelBuilder)
			: base(modelBuilder)
		{ }

		protected override void Seed(SyncDBContext context)
		{
		}
	}
}

/*
 * Provides the Entity Framework context for the sync's SQLite database over a shared connection.
 * DBConn hands out that connection, and both context constructors pass it with
 * contextOwnsConnection false before registering a database initializer. When none is given,
 * OnModelCreating falls back to create-if-not-exists, and SyncDBContextInitializer drops and
 * recreates the database on every initialization with no seed data.
 */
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

		/// <summary>
		/// A null or empty connectionString means the configured one; for example, calling with
		/// null and then with that same configured string returns the same object.
		/// </summary>
		public static DbConnection GetConnection(string connectionString)
		{
			jalroTixConf conf = Configuration.Instance.GetServiceConfiguration();

			if (string.IsNullOrEmpty(connectionString))
			{
				connectionString = conf.GetDbConnectionString();
			}

			// One shared connection is kept for the process; another connection string replaces it.
			if (_conn == null || _conn.ConnectionString != connectionString)
			{
				_conn = new SQLiteConnection(connectionString);
			}

			return _conn;
		}
	}

	public class SyncDBContext : DbContext
	{
		private static jalroTix.Configuration _config = jalroTix.Configuration.Instance;
		private IDatabaseInitializer<SyncDBContext> _strategy;

		public DbSet<SyncObject> SyncObjects { get; set; }
		public DbSet<UserGroup> UserGroups { get; set; }
		public DbSet<UserGroupAssignment> UserGroupAssignments { get; set; }

		/// <summary>
		/// The shared connection outlives this context, as GetConnection returns it again.
		/// </summary>
		public SyncDBContext() : base(DBConn.GetConnection(null), false)
		{
			if (_config == null || _config.GetServiceConfiguration() == null)
			{
				throw new SystemException("could not get DB configuration.");
			}
			_strategy = _config.GetServiceConfiguration().GetDbInitializer();
			// SetInitializer is static per context type, so this replaces the initializer for
			// every SyncDBContext, not just this instance.
			System.Data.Entity.Database.SetInitializer<SyncDBContext>(_strategy);
		}

		public SyncDBContext(string connectionString, IDatabaseInitializer<SyncDBContext> strategy)
			: base(DBConn.GetConnection(connectionString), false)
		{
			_strategy = strategy;
			System.Data.Entity.Database.SetInitializer<SyncDBContext>(strategy);
		}

		/// <summary>
		/// EF6 runs this once per context type and caches the model, so only the first context
		/// created decides the fallback below.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// A context given no initializer gets create-if-not-exists, which needs the model builder.
			if (_strategy == null)
			{
				System.Data.Entity.Database.SetInitializer<SyncDBContext>(
						new SqliteCreateDatabaseIfNotExists<SyncDBContext>(modelBuilder, true)
					);
			}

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

/*
 * Configures Entity Framework migrations for SyncDBContext, so that its schema follows the model
 * automatically and no seed data is added.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace jalroTix.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<SyncDBContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
            // Points the DataDirectory placeholder at a subfolder of C:\, so connection strings
            // that use it resolve there.
            AppDomain.CurrentDomain.SetData("DataDirectory", System.IO.Path.Combine("C:\\", jalroTix.Configuration.CONF_SUBFOLDER));
        }

        protected override void Seed(SyncDBContext context)
        {
        }
    }
}

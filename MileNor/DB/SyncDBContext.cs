/*
 * Sets up Entity Framework 6 over SQLite. The configuration class registers the SQLite provider
 * factories and services. The context opens a database file beside the executable and builds its
 * schema from the model on first use.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using SQLite.CodeFirst;
using MileNor.SyncEngin;

namespace MileNor.DB
{
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
        }
    }

    internal class SyncDBContext : DbContext
    {
        public static SyncDBContext db = new SyncDBContext();
        /// <summary>
        /// The true argument gives the context ownership of the connection, so disposing the
        /// context closes it.
        /// </summary>
        public SyncDBContext() : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder() { DataSource = System.AppDomain.CurrentDomain.BaseDirectory + @"\RenraRioClientDB.db3" }.ConnectionString
        }, true)
        {

        }
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Keeps table names equal to entity names, so SyncHistory maps to a table called
            // SyncHistory rather than a pluralized one.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();

            var sqliteConnectionInitializer = new SqliteCreateDatabaseIfNotExists<SyncDBContext>(modelBuilder);
            Database.SetInitializer(sqliteConnectionInitializer);
        }
        public DbSet<SyncHistory> SyncHistory { get; set; }
    }
    
}

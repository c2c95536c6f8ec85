// Stand-in for the SQLite.CodeFirst library, which no registry here serves: an Entity Framework 6
// initializer that creates the tables of the context's model when the SQLite database file does
// not exist yet (System.Data.SQLite's EF6 provider cannot create a database by itself).
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;

namespace SQLite.CodeFirst
{
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        private readonly DbModelBuilder modelBuilder;

        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
            this.modelBuilder = modelBuilder;
        }

        public void InitializeDatabase(TContext context)
        {
            DbConnection connection = context.Database.Connection;
            string file = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString }["data source"].ToString();
            if (File.Exists(file)) return;
            var store = modelBuilder.Build(connection).StoreModel;
            foreach (EntitySet set in store.Container.EntitySets)
                context.Database.ExecuteSqlCommand(CreateTable(set));
        }

        private static string CreateTable(EntitySet set)
        {
            var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
            var columns = set.ElementType.Properties.Select(p =>
                keys.Count == 1 && keys[0] == p.Name && p.IsStoreGeneratedIdentity
                    ? $"\"{p.Name}\" INTEGER PRIMARY KEY"
                    : $"\"{p.Name}\" {p.TypeName}{(p.Nullable ? "" : " NOT NULL")}").ToList();
            if (!(keys.Count == 1 && set.ElementType.Properties[keys[0]].IsStoreGeneratedIdentity))
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(k => $"\"{k}\"")) + ")");
            return $"CREATE TABLE \"{set.Table}\" ({string.Join(", ", columns)})";
        }
    }
}

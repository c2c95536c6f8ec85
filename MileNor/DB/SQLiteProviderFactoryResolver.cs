using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace MileNor.DB
{
    /// <summary>
    /// Tells Entity Framework the factory of a SQLite connection, which the netstandard build of
    /// System.Data.SQLite does not report through the connection itself.
    /// </summary>
    public class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
    {
        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}

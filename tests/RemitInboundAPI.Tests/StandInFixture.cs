using RemitInboundAPI.Common.Helper;
using SqlServerStandIn;
using System.Data.SqlClient;
using Xunit;

namespace RemitInboundAPI.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the connection string in appsettings.json
    /// </summary>
    public class StandInFixture
    {
        public StandInFixture()
        {
            // DataSource must be "host,port". Without a comma, [1] throws
            // IndexOutOfRangeException.
            string server = new SqlConnectionStringBuilder(Utilities.ReadAppSettings("ConnectionStrings:Dev")).DataSource;
            TdsServer.Start(int.Parse(server.Split(',')[1]));
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}

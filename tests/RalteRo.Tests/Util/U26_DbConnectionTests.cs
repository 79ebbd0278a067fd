/*
 * Runs against a live MySQL server and checks that EnsureOpen and EnsureOpenAsync open a closed
 * connection, return the same connection object, and leave an already open connection alone. The
 * server thread id is compared before and after the second call to tell a kept session from a
 * reopened one.
 */
using System.Configuration;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using RalteRo.Util.Linq;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U26_DbConnectionTests
    {
        /// <summary>
        /// The connection string comes from the "RalteTest" entry in the test configuration, so
        /// this test needs that entry and a reachable server.
        /// </summary>
        static readonly string Cs = ConfigurationManager.ConnectionStrings["RalteTest"].ConnectionString;

        [Fact]
        public async Task U26_EnsureOpen_OpensAClosedConnectionAndKeepsAnOpenOne()
        {
            using (var conn = new MySqlConnection(Cs))
            {
                Assert.Same(conn, conn.EnsureOpen());
                Assert.Equal(ConnectionState.Open, conn.State);
                // ServerThread identifies the server session; if EnsureOpen reopened the
                // connection this id would change.
                var thread = conn.ServerThread;
                conn.EnsureOpen();
                Assert.Equal(thread, conn.ServerThread);
                Assert.Equal("1", new MySqlCommand("SELECT 1", conn).ExecuteScalar().ToString());
                // Closing first makes the async path do a real open rather than repeat the
                // already-open case.
                conn.Close();
                await conn.EnsureOpenAsync(CancellationToken.None);
                Assert.Equal(ConnectionState.Open, conn.State);
                thread = conn.ServerThread;
                await conn.EnsureOpenAsync(CancellationToken.None);
                Assert.Equal(thread, conn.ServerThread);
            }
        }
    }
}

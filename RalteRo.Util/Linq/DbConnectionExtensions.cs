using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace RalteRo.Util.Linq;

/// <summary>provides C#'s extension method support when the first parameter is a DB connection instance</summary>
public static class DbConnectionExtensions
{
    /// <summary>guarantees that a connection is open - closing and reopening if necessary.</summary>
    /// <typeparam name="T">a type that is an implementation of IDbConnection</typeparam>
    /// <param name="connection">the input connection object</param>
    /// <returns>The same connection object this function was called on that's now known to be an open connection.</returns>
    public static T EnsureOpen<T>(this T connection) where T : IDbConnection
    {
        // Fetching and the other ADO.NET states are flags, so combined values need their own case
        // labels to avoid falling to default.
        switch (connection.State)
        {
            case ConnectionState.Closed: 
                break;
            // already open or busy so leave it alone
            case ConnectionState.Open:
            // Connecting, Executing and Fetching count as in use, and opening again would
            // interrupt the running operation.
            case ConnectionState.Connecting:
            case ConnectionState.Executing:
            case ConnectionState.Fetching:
                return connection;
            // combined states are opened again
            case ConnectionState.Open | ConnectionState.Connecting:
            case ConnectionState.Open | ConnectionState.Executing:
            case ConnectionState.Connecting | ConnectionState.Executing:
            case ConnectionState.Open | ConnectionState.Connecting | ConnectionState.Executing:
                break;
            case ConnectionState.Broken: // so close the connection first and then
                // A broken connection must be closed before Open can succeed, and a failing Close
                // is ignored so that the reopen is still tried.
                try { connection.Close(); } catch { /* nop */ }

                // reopen it
                connection.Open();
                return connection;
            default: // logic error
                // Any state not listed is treated like Closed and opened.
                connection.Open();
                return connection;
        }
        
        // now dispatch the open command
        connection.Open();
        return connection;
    }

    /// <summary>For Asynchronous connectors guarantees open or at least will open and retry even if some pathological
    /// connection state does not prompt automatic state re-evaluation.</summary>
    /// <param name="connection">the connection expected to be an MySQL connection (hence C# extension method accpetance)</param>
    /// <param name="cancellationToken">type that allows use to cancel asynchronous operation</param>
    /// <returns>the same connection object as the input</returns>
    public static async Task<MySqlConnection> EnsureOpenAsync(this MySqlConnection connection, CancellationToken cancellationToken)
    {
        switch (connection.State)
        {
            case ConnectionState.Closed:
                break;
            case ConnectionState.Open: // already open or busy so leave it alone
            case ConnectionState.Connecting:
            case ConnectionState.Executing:
            case ConnectionState.Fetching:
                return connection;
            case ConnectionState.Open | ConnectionState.Connecting: // combined states are opened again
            case ConnectionState.Open | ConnectionState.Executing:
            case ConnectionState.Connecting | ConnectionState.Executing:
            case ConnectionState.Open | ConnectionState.Connecting | ConnectionState.Executing:
                break;
            // A failure while closing is ignored so that the reopen is still tried; the
            // cancellation token is passed only to the open.
            case ConnectionState.Broken: // coerce closed then reopen
                try { await connection.CloseAsync(); } catch { /* nop */ }
                await connection.OpenAsync(cancellationToken);
                return connection;
            // default case logic error interpreted as closed
        }
        
        // now dispatch the open command
        await connection.OpenAsync(cancellationToken);
        return connection;
    }
}

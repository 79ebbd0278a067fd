/*
 * Answers whether a user belongs to an LDAP group, including nested membership, using settings
 * read from the application configuration. Each role check passes a configured group name to
 * IsUserInGroup. That method connects to the first reachable server, binds with the configured
 * service account, and runs one subtree search for the user filtered by group. It reports true
 * only when a matching entry can be read. Connection failures, LDAP errors and referrals all yield
 * false, and a connection that was opened is disconnected on exit.
 */
using System;
using System.Configuration;
using System.Text;
using NLog;
using Novell.Directory.Ldap;

namespace RalteRo.Util
{
    /// <summary>
    /// Provides LDAP authorization to check users are in the correct LDAP group
    /// </summary>
    public class ServerLdap : ILdap
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string[] _ldapServers;
        private readonly string _ldapUser;
        private readonly string _ldapPassword;
        private readonly string _ldapBase;
        private readonly string _ldapGroupAdmin;
        private readonly string _ldapGroupOperator;
        private readonly string _ldapGroupEngineer;

        public ServerLdap()
        {
            // Load the config settings from disk
            _ldapServers = ConfigurationManager.AppSettings["LdapServer"].Split(',');
            _ldapUser = ConfigurationManager.AppSettings["LdapUser"];
            _ldapPassword = ConfigurationManager.AppSettings["LdapPassword"];
            _ldapBase = ConfigurationManager.AppSettings["LdapBase"];

            _ldapGroupAdmin = ConfigurationManager.AppSettings["LdapGroupAdmin"];
            _ldapGroupOperator = ConfigurationManager.AppSettings["LdapGroupOperator"];
            _ldapGroupEngineer = ConfigurationManager.AppSettings["LdapGroupEngineer"];
        }

        public bool IsUserAdmin(string user)
        {
            return IsUserInGroup(user, _ldapGroupAdmin);
        }

        public bool IsUserOperator(string user)
        {
            return IsUserInGroup(user, _ldapGroupOperator);
        }

        public bool IsUserEngineer(string user)
        {
            return IsUserInGroup(user, _ldapGroupEngineer);
        }

        public bool IsUserInGroup(string user, string group)
        {
            // A single connection object is reused across attempts; after a failed Connect the
            // loop moves on to the next server.
            var lconn = new LdapConnection();

            // need to try each of the servers as one may not work
            // copes if we add an array of servers to the config
            foreach (var server in _ldapServers)
            {
                try
                {
                    lconn.Connect(server, LdapConnection.DefaultPort);
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to connect to server {0}: {1}", server, e.Message);
                    continue;
                }

                // Stops at the first server that accepts the connection, so later servers are
                // tried only on failure.
                break;
            }

            // if we connected fine, go and check the user has the right permissions
            if (!lconn.Connected)
            {
                Logger.Error("Failed to connect to the LDAP server(s)");
                return false;
            }

            try
            {
                // Binding with the service account, not the user's credentials, means this checks
                // membership only and never verifies the user's password.
                lconn.Bind(LdapConnection.LdapV3, _ldapUser, _ldapPassword);

                // Need to check for membership of the group "recursively"
                LdapSearchResults searchResults = lconn.Search(_ldapBase, LdapConnection.ScopeSub,
                    string.Format(
                        "(&(objectClass=user)(sAMAccountName={0})(memberOf:1.2.840.113556.1.4.1941:={1}))",
                        EscapeFilterValue(user), EscapeFilterValue(group)),
                    new[] { "dn" }, true);

                // Finding one matching entry is the whole answer; the search asks only for the dn
                // attribute.
                try
                {
                    // all we are checking here is that the user is in the group argument passed into the function
                    if (!searchResults.hasMore())
                    {
                        return false;
                    }

                    try
                    {
                        // Reading the entry can raise a referral instead of a result, and that
                        // case counts as not a member.
                        searchResults.next();
                    }
                    catch (LdapReferralException)
                    {
                        return false;
                    }

                    return true;
                }
                finally
                {
                    // Abandoning the search releases any outstanding results on the server,
                    // whichever way the block exits.
                    lconn.Abandon(searchResults);
                }
            }
            catch (LdapException e)
            {
                // Bind and search failures are logged and reported as non-membership rather than
                // thrown.
                Logger.Error("LDAP error: " + e.LdapErrorMessage);
                return false;
            }
            finally
            {
                // ok, we're done, disconnect
                if (lconn.Connected)
                {
                    lconn.Disconnect();
                }
            }
        }

        private static string EscapeFilterValue(string value)
        {
            // Null and empty values are returned unchanged.
            if (string.IsNullOrEmpty(value))
                return value;

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                // Replaces the filter's special characters with a backslash and two hex digits, so
                // user and group text cannot alter the filter's structure.
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}

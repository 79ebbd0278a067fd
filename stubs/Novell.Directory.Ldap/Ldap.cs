// Stand-in for the Novell.Directory.Ldap client and the directory server behind it (a sign-in
// service, not rebuilt): only the members ServerLdap calls. The directory lives in memory and is
// filled by its caller through LdapDirectory; host names are resolved for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Novell.Directory.Ldap
{
    /// <summary>The in-memory directory that every LdapConnection answers from.</summary>
    public static class LdapDirectory
    {
        /// <summary>Bind DN to password of the accounts that may bind.</summary>
        public static readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>sAMAccountName to the user's DN.</summary>
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        /// <summary>Member DN (user or group) to the DNs of the groups it is directly a member of.</summary>
        public static readonly Dictionary<string, List<string>> MemberOf = new Dictionary<string, List<string>>();

        public static void Clear()
        {
            Accounts.Clear();
            Users.Clear();
            MemberOf.Clear();
        }

        public static void AddMember(string memberDn, string groupDn)
        {
            if (!MemberOf.TryGetValue(memberDn, out var groups))
                MemberOf[memberDn] = groups = new List<string>();
            groups.Add(groupDn);
        }

        internal static bool IsMember(string memberDn, string groupDn, HashSet<string> seen)
        {
            if (!seen.Add(memberDn) || !MemberOf.TryGetValue(memberDn, out var groups))
                return false;
            return groups.Any(g => string.Equals(g, groupDn, StringComparison.OrdinalIgnoreCase) || IsMember(g, groupDn, seen));
        }
    }

    public class LdapException : Exception
    {
        public LdapException(string message) : base(message) { }

        public string LdapErrorMessage => Message;
    }

    public class LdapReferralException : LdapException
    {
        public LdapReferralException(string message) : base(message) { }
    }

    public class LdapEntry
    {
        public LdapEntry(string dn) { DN = dn; }

        public string DN { get; }
    }

    public class LdapSearchResults
    {
        private readonly Queue<LdapEntry> entries;

        internal LdapSearchResults(IEnumerable<LdapEntry> entries)
        {
            this.entries = new Queue<LdapEntry>(entries);
        }

        public bool hasMore() => entries.Count > 0;

        public LdapEntry next()
        {
            if (entries.Count == 0)
                throw new LdapException("No more results");
            return entries.Dequeue();
        }
    }

    public class LdapConnection
    {
        public const int DefaultPort = 389;
        public const int LdapV3 = 3;
        public const int ScopeSub = 2;

        private static readonly Regex AccountFilter = new Regex(@"\(sAMAccountName=([^)]*)\)");
        private static readonly Regex GroupFilter = new Regex(@"\(memberOf:1\.2\.840\.113556\.1\.4\.1941:=([^)]*)\)");

        private bool bound;

        public bool Connected { get; private set; }

        /// <summary>
        /// Connect only resolves the host name and opens no socket, so the port is ignored and no
        /// server is ever reached, unlike the real client, which opens a connection to the given
        /// host and port.
        /// </summary>
        public void Connect(string host, int port)
        {
            try
            {
                if (Dns.GetHostAddresses(host.Trim()).Length == 0)
                    throw new LdapException("Host has no address: " + host);
            }
            catch (Exception e) when (!(e is LdapException))
            {
                throw new LdapException("Connect error: " + e.Message);
            }
            Connected = true;
        }

        public void Bind(int version, string dn, string password)
        {
            if (!Connected)
                throw new LdapException("Not connected");
            if (dn == null || !LdapDirectory.Accounts.TryGetValue(dn, out var expected) || expected != password)
                throw new LdapException("Invalid Credentials");
            bound = true;
        }

        /// <summary>
        /// The scope, attributes and typesOnly arguments are ignored, and only a filter that holds
        /// both a sAMAccountName clause and the in-chain memberOf clause can find an entry, whereas
        /// the real client sends any filter to the server and returns whatever it answers.
        /// </summary>
        public LdapSearchResults Search(string searchBase, int scope, string filter, string[] attributes, bool typesOnly)
        {
            if (!bound)
                throw new LdapException("Operations error: bind first");
            var account = AccountFilter.Match(filter);
            var group = GroupFilter.Match(filter);
            var found = new List<LdapEntry>();
            if (account.Success && group.Success
                && LdapDirectory.Users.TryGetValue(Unescape(account.Groups[1].Value), out var userDn)
                && userDn.EndsWith(searchBase, StringComparison.OrdinalIgnoreCase)
                && LdapDirectory.IsMember(userDn, Unescape(group.Groups[1].Value), new HashSet<string>()))
            {
                found.Add(new LdapEntry(userDn));
            }
            return new LdapSearchResults(found);
        }

        /// <summary>
        /// Empty body: nothing is cancelled here, unlike the real client, which asks the server to
        /// abandon the outstanding search.
        /// </summary>
        public void Abandon(LdapSearchResults results) { }

        public void Disconnect()
        {
            Connected = false;
            bound = false;
        }

        private static string Unescape(string value) =>
            Regex.Replace(value, @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
    }
}

/*
 * Checks role lookup through LDAP against an in-memory directory. It covers direct and nested
 * group membership, names containing filter characters and a failing service bind. The directory
 * is static, so the constructor, which runs before each test, clears and refills it.
 */
using Novell.Directory.Ldap;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U47_ServerLdapTests
    {
        /// <summary>
        /// Shared group-path suffix; each group's distinguished name is built by prefixing a CN.
        /// </summary>
        const string Groups = ",OU=Groups,DC=example,DC=com";
        const string Admins = "CN=Admins" + Groups, Operators = "CN=Operators" + Groups, Engineers = "CN=Engineers" + Groups;

        public U47_ServerLdapTests()
        {
            // The directory the sign-in service holds; the service account comes from App.config.
            LdapDirectory.Clear();
            LdapDirectory.Accounts["CN=svc-ralte,OU=Service,DC=example,DC=com"] = "svc-secret";
            LdapDirectory.Users["anna"] = "CN=Anna,OU=Users,DC=example,DC=com";
            LdapDirectory.Users["bert"] = "CN=Bert,OU=Users,DC=example,DC=com";
            // Anna is a direct member of Admins.
            LdapDirectory.AddMember("CN=Anna,OU=Users,DC=example,DC=com", Admins);
            LdapDirectory.AddMember("CN=Bert,OU=Users,DC=example,DC=com", "CN=Shift B" + Groups);
            // Bert reaches Operators only through the nested Shift B group, so the operator check
            // must follow nested membership.
            LdapDirectory.AddMember("CN=Shift B" + Groups, Operators);
        }

        [Fact]
        public void U47_ServerLdap_ChecksRolesPastAnUnreachableFirstServer()
        {
            var ldap = new ServerLdap();
            Assert.True(ldap.IsUserAdmin("anna"));
            Assert.False(ldap.IsUserOperator("anna"));
            Assert.True(ldap.IsUserOperator("bert"));
            Assert.False(ldap.IsUserAdmin("bert"));
            Assert.False(ldap.IsUserEngineer("nobody"));
            // A user name containing LDAP filter characters is denied rather than matching Anna.
            Assert.False(ldap.IsUserInGroup("anna)(", Admins));
        }

        [Fact]
        public void U47_ServerLdap_FailedBindDeniesEveryone()
        {
            // The service password no longer matches, so the bind fails and every role check
            // answers false.
            LdapDirectory.Accounts["CN=svc-ralte,OU=Service,DC=example,DC=com"] = "changed";
            Assert.False(new ServerLdap().IsUserAdmin("anna"));
        }
    }
}

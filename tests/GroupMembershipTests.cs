/*
 * Checks GroupMembership against real machine accounts. The user running the tests passes the
 * setup check, and an impersonated login passes only with the right account and the right
 * password. GetDomains must return the machine name alone. The results depend on the accounts
 * described in the class summary, because the tests create none.
 */
using System;
using PRIRORIO.DS.NetworkSolutions.CTI.BWHosted;
using Xunit;

namespace PRIRORIO.DS.NetworkSolutions.CTI.Tests
{
    /// <summary>
    /// Needs stubs/accounts.sh run as root: ctiadmin and the test runner are in "BUILTIN\CTI Power Users".
    /// </summary>
    public class GroupMembershipTests
    {
        IGroupInterface rights = new GroupMembership();

        [Fact]
        public void TheUserRunningTheTestsIsASetupUser()
        {
            Assert.True(rights.IsValidSetupUser());
        }

        [Fact]
        public void AnImpersonatedUserIsValidOnlyWithItsPassword()
        {
            Assert.True(rights.IsValidImpersonatedUser(Environment.MachineName, "ctiadmin", "ctiadmin-pw"));
            Assert.False(rights.IsValidImpersonatedUser(Environment.MachineName, "ctiadmin", "wrong"));
            Assert.False(rights.IsValidImpersonatedUser(Environment.MachineName, "no-such-account", "ctiadmin-pw"));
        }

        [Fact]
        public void TheDomainsHoldTheMachineNameOnce()
        {
            // The arrays are compared element by element, so a repeated machine name or any extra
            // domain fails.
            Assert.Equal(new[] { Environment.MachineName }, rights.GetDomains());
        }
    }
}

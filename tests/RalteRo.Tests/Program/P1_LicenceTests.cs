/*
 * After Run, Manager.Verify returns false and the static ProductId reads -1.
 */
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    public class P1_LicenceTests
    {
        [Fact]
        public void P1_Licence_ManagerDoesNotVerifyThroughTheRefusingStandIn()
        {
            var manager = new Manager();
            manager.Run();
            Assert.False(manager.Verify());
            Assert.Equal(-1, Manager.ProductId);
        }
    }
}

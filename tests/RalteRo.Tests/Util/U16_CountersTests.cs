/*
 * Checks that InterlockedCounter loses no increments under Parallel.For, and that the DoIncrement
 * and DoAdd extensions accept a null ICounter.
 */
using System.Linq;
using System.Threading.Tasks;
using RalteRo.Util;
using Xunit;

namespace RalteRo.Tests.Util
{
    public class U16_CountersTests
    {
        [Fact]
        public void U16_Counter_CountsAcrossThreadsAndNullCounterIsNoOp()
        {
            ICounter counter = new InterlockedCounter();
            Parallel.For(0, 1000, _ => counter.DoIncrement());
            counter.DoAdd(5);
            Assert.Equal(1005, counter.Value);
            Assert.Equal(1007, counter.Add(2));
            // Calls on a null counter must not throw.
            ICounter none = null;
            none.DoIncrement();
            none.DoAdd(1);
        }
    }
}

using System.Linq;
using Utils.Core.IO.Monitoring;
using MultiMonitor.VM;
using Xunit;

namespace DCT.Tests.Trending
{
    public class SignalVMTests
    {
        [Fact]
        public void EqualLimitsArePushedApart()
        {
            var source = new MemoryPointSource();
            source.AddSignal(new Variable { Name = "Torque", MonitorMin = 10, MonitorMax = 10, Decimals = 2 });
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);

            SignalVM signal = collection.DataSourcesVm.Single().SignalsVM.Single();
            Assert.Equal(6.0, signal.Min);
            Assert.Equal(14.0, signal.Max);
            Assert.Equal(6.0.ToString("F2"), signal.MinValue);
        }
    }
}

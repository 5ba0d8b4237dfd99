using MultiMonitor.VM;
using Xunit;

namespace DCT.Tests.Trending
{
    public class ChartStateTests
    {
        [Fact]
        public void EmptyChartShowsTheInitialWindow()
        {
            var state = new ChartState(new ListLogger());
            Assert.True(state.Initialize(new PointDataSourceCollection(0), new AppendingBuffer()));
            Assert.Equal(0.0, state.ViewAreaXmin);
            Assert.Equal(180.0, state.ViewAreaxMax);
            state.TearDown();
        }

        [Fact]
        public void OverviewFollowsTheLastDayUntilThePageMoves()
        {
            var source = new MemoryPointSource();
            source.SetMaxTick(100000);
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(new ListLogger());
            state.Initialize(collection, new AppendingBuffer());
            Assert.Equal(180.0, state.ViewAreaxMax);

            source.SetMaxTick(200000);
            Assert.Equal(200000.0, state.ViewAreaxMax);
            Assert.Equal(199820.0, state.ViewAreaXmin);
            Assert.Equal(200000.0, state.HistoGramMaxTick);
            Assert.Equal(200000.0 - 86400.0, state.HistoGramMinTick);

            state.MoveLeftButtonClickCommand.Execute(null);
            Assert.False(state.AutoScroll);
            Assert.Equal(200000.0 - 43200.0, state.ViewAreaxMax);
            source.SetMaxTick(300000);
            Assert.Equal(200000.0 - 43200.0, state.ViewAreaxMax);
            state.TearDown();
        }

        [Fact]
        public void AlarmOverviewOverADayStartsAtItsFirstTick()
        {
            var source = new MemoryPointSource(Utils.Core.GUI.Trending.PointDataSourceType.Alarm);
            source.MinTick = 100000;
            source.SetMaxTick(200000);
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(new ListLogger());
            state.Initialize(collection, new AppendingBuffer());
            Assert.Equal(100000.0, state.HistoGramMinTick);
            Assert.Equal(100000.0 + 86400.0, state.HistoGramMaxTick);
            state.TearDown();
        }
    }
}

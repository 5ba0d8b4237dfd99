using Utils.Core.GUI.Trending.Utils;

namespace Recording.Models
{
    /// <summary>
    /// The recording's start and chart view; stored as its chart settings.
    /// </summary>
    public class ChartViewOptions : GeneralInfo, IChartSettings
    {
        public double CommonYMax { get; set; }
        public double CommonYMin { get; set; }
        public TickUnit TickUnit { get; set; }
        public long ScrollPositionTick { get; set; }
        public ulong XAxisWidthTick { get; set; }
        public uint SampleRate { get; set; }
        public long LeftRulerPosTick { get; set; }
        public long RightRulerPosTick { get; set; }
        public double TopRulePosValue { get; set; }
        public double BottomRulePosValue { get; set; }
    }
}

using Utils.Core.GUI.Trending.Utils;

namespace Recording.Models
{
    /// <summary>
    /// The chart view stored with a recording.
    /// </summary>
    public interface IChartSettings
    {
        uint StartTime { get; }
        double CommonYMax { get; set; }
        double CommonYMin { get; set; }
        TickUnit TickUnit { get; set; }
        long ScrollPositionTick { get; set; }
        ulong XAxisWidthTick { get; set; }
        uint SampleRate { get; set; }
        long LeftRulerPosTick { get; set; }
        long RightRulerPosTick { get; set; }
        double TopRulePosValue { get; set; }
        double BottomRulePosValue { get; set; }
    }
}

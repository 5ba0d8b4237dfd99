/*
 * Nine category values, Channel0 through Channel8, which SignalRecord stores as bytes.
 */
namespace Acquisition
{
    public enum SignalCategory
    {
        Channel0,
        Channel1,
        Channel2,
        Channel3,
        Channel4,
        Channel5,
        Channel6,
        Channel7,
        Channel8
    }
}

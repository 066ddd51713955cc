/*
 * Levels of detail, from seconds to years, that MakeTimeText uses to choose a display format.
 */
namespace HistoryUtils
{
    public enum TimeDisplayMode
    {
        Seconds = 0,
        Minutes = 1,
        Days = 2,
        Months = 3,
        Years = 4,
    }
}

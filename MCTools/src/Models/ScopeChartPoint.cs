/*
 * One scope sample: the time it was taken (in the scope's time units, from the start of the
 * acquisition) and the register value at that time; a chart point like the trajectory's.
 */
namespace MCTools.Models
{
    public class ScopeChartPoint : TrajectoryChartPoint
    {
        public ScopeChartPoint(double time, double value)
            : base(time, value)
        {
        }
    }
}

/*
 * Holds one chart sample as a time and value pair of mutable doubles, set by the constructor and
 * replaceable later with no change notification to bindings.
 */
namespace MCTools.Models
{
    public class TrajectoryChartPoint
    {
        private double _time;
        private double _value;

        public TrajectoryChartPoint(double time, double value)
        {
            _time = time;
            _value = value;
        }
        #region Attributes

        public double Time
        {
            get { return _time; }
            set { _time = value; }
        }
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
    }
}

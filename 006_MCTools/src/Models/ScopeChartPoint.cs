/*
 * One scope sample: the time it was taken (in the scope's time units, from the start of the
 * acquisition) and the register value at that time.
 */
namespace MCTools.Models
{
    public class ScopeChartPoint
    {
        private double _time;
        private double _value;

        public ScopeChartPoint(double time, double value)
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

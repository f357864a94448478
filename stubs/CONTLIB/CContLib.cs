// Stands in for the CONTLIB drive tuning/test library (not the maker's code): current loop tuning
// from motor data. The plant is duty (%) -> current (per unit of rated current):
// K = Vbus / (R * Irated) / 100, tau = L / R.
using System;

namespace CONTLIB
{
    /// <summary>
    /// Current loop tuning from motor and system parameters, one instance.
    /// </summary>
    public class CContLib
    {
        private static readonly CContLib _instance = new CContLib();

        private double _resistance;
        private double _inductance;
        private double _ratedCurrent;
        private double _busVoltage;
        private double _samplingTime;

        private CContLib()
        {
        }

        /// <summary>
        /// The tuning instance.
        /// </summary>
        public static CContLib Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Motor phase resistance (Ohm), phase inductance (H) and rated current (A).
        /// </summary>
        public void SetMotorParameters(double dResistance, double dInductance, double dRatedCurrent)
        {
            _resistance = dResistance;
            _inductance = dInductance;
            _ratedCurrent = dRatedCurrent;
        }

        /// <summary>
        /// Bus voltage (V).
        /// </summary>
        public void SetSystemParameters(double dBusVoltage)
        {
            _busVoltage = dBusVoltage;
        }

        /// <summary>
        /// Sampling time of the current loop (s).
        /// </summary>
        public void SetSamplingTime(double dSamplingTime)
        {
            _samplingTime = dSamplingTime;
        }

        /// <summary>
        /// Designs the current loop PI for the damping and bandwidth (Hz) and returns it in the
        /// drive's fixed-point form. Throws when a parameter is missing or the bandwidth is too low.
        /// </summary>
        public void CurrentLoopTuning(double dDamping, double dBandwidth, ref tCurrentLoopConstants constants)
        {
            if ((_resistance <= 0) || (_inductance <= 0) || (_ratedCurrent <= 0))
            {
                throw new InvalidOperationException("Motor resistance, inductance and rated current must be greater than zero");
            }
            if ((_busVoltage <= 0) || (_samplingTime <= 0))
            {
                throw new InvalidOperationException("Bus voltage and sampling time must be greater than zero");
            }

            double k = _busVoltage / (_resistance * _ratedCurrent) / 100;
            double tau = _inductance / _resistance;
            double kp, ki;
            if (!LoopMath.DesignPI(k, tau, dDamping, dBandwidth, out kp, out ki))
            {
                throw new InvalidOperationException("Bandwidth must be at least " + Math.Ceiling(LoopMath.MinBandwidth(tau, dDamping)) + " Hz");
            }
            constants = ToFixedPoint(kp, ki, _samplingTime);
        }

        /// <summary>
        /// Kp and Ki*Ts scaled by the largest 2^scale (scale 0..15) that keeps both within a short.
        /// </summary>
        internal static tCurrentLoopConstants ToFixedPoint(double kp, double ki, double ts)
        {
            double kiDiscrete = ki * ts;
            byte scale = 15;
            while ((scale > 0) && (Math.Max(kp, kiDiscrete) * Math.Pow(2, scale) > short.MaxValue))
            {
                scale--;
            }
            tCurrentLoopConstants constants;
            constants.u8Scale = scale;
            constants.i16Kp = (short)Math.Min(short.MaxValue, Math.Round(kp * Math.Pow(2, scale)));
            constants.i16Ki = (short)Math.Min(short.MaxValue, Math.Round(kiDiscrete * Math.Pow(2, scale)));
            return constants;
        }
    }
}

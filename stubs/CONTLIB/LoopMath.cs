// Stands in for the CONTLIB drive tuning/test library (not the maker's code): the plant and
// controller arithmetic behind the tuning calls (first-order plants K/(tau*s+1), PI design by pole
// placement, Bode values).
using System;
using System.Collections.Generic;
using System.Numerics;

namespace CONTLIB
{
    internal static class LoopMath
    {
        /// <summary>
        /// Reads gain K and time constant tau of a first-order model; false when the model is not one.
        /// </summary>
        internal static bool GetFirstOrder(ref _tModel model, out double k, out double tau)
        {
            k = 0;
            tau = 0;
            if ((model.dZeroCoeff == null) || (model.dPoleCoeff == null) || (model.dZeroCoeff.Count < 1) || (model.dPoleCoeff.Count < 2) || (model.dPoleCoeff[0] == 0))
            {
                return false;
            }
            k = model.dZeroCoeff[0] / model.dPoleCoeff[0];
            tau = model.dPoleCoeff[1] / model.dPoleCoeff[0];
            return (k > 0) && (tau > 0);
        }

        /// <summary>
        /// Builds the model K/(tau*s+1).
        /// </summary>
        internal static void SetFirstOrder(ref _tModel model, double k, double tau, double ts, bool identified)
        {
            model.bModelType = identified;
            model.bModelContNDisc = true;
            model.dTs = ts;
            model.u16ZeroOrder = 0;
            model.u16PoleOrder = 1;
            model.dZeroCoeff = new List<double> { k };
            model.dPoleCoeff = new List<double> { 1, tau };
        }

        /// <summary>
        /// Fits y[k+1] = a*y[k] + b*u[k] to the data by least squares and returns the equivalent
        /// continuous K and tau; false when the data hold no response.
        /// </summary>
        internal static bool FitFirstOrder(List<double> u, List<double> y, double ts, out double k, out double tau)
        {
            double syy = 0, syu = 0, suu = 0, sy1y = 0, sy1u = 0;
            for (int i = 0; i + 1 < y.Count; i++)
            {
                syy += y[i] * y[i];
                syu += y[i] * u[i];
                suu += u[i] * u[i];
                sy1y += y[i + 1] * y[i];
                sy1u += y[i + 1] * u[i];
            }
            double det = (syy * suu) - (syu * syu);
            k = 0;
            tau = 0;
            if (Math.Abs(det) <= 1e-12 * Math.Max(1, syy * suu))
            {
                return false;
            }
            double a = ((sy1y * suu) - (sy1u * syu)) / det;
            double b = ((syy * sy1u) - (syu * sy1y)) / det;
            if ((a <= 0) || (a >= 1))
            {
                return false;
            }
            tau = -ts / Math.Log(a);
            k = b / (1 - a);
            return k > 0;
        }

        /// <summary>
        /// PI gains placing the closed-loop poles of K/(tau*s+1) at natural frequency 2*pi*bw and
        /// the given damping; false when the bandwidth is too low for a positive Kp.
        /// </summary>
        internal static bool DesignPI(double k, double tau, double damping, double bw, out double kp, out double ki)
        {
            double wn = 2 * Math.PI * bw;
            kp = Math.Max(0, ((2 * damping * wn * tau) - 1) / k);
            ki = (wn * wn * tau) / k;
            return (damping > 0) && (bw > 0) && ((2 * damping * wn * tau) >= 1 - 1e-9);
        }

        /// <summary>
        /// Lowest bandwidth (Hz) for which DesignPI gives Kp >= 0 at the given damping.
        /// </summary>
        internal static double MinBandwidth(double tau, double damping)
        {
            return 1 / (2 * Math.PI * 2 * damping * tau);
        }

        /// <summary>
        /// Plant frequency response at f (Hz), from the model's coefficients.
        /// </summary>
        internal static Complex Plant(ref _tModel model, double f)
        {
            Complex s = new Complex(0, 2 * Math.PI * f);
            return Polynomial(model.dZeroCoeff, s) / Polynomial(model.dPoleCoeff, s);
        }

        /// <summary>
        /// Controller frequency response Kp + Ki/s at f (Hz).
        /// </summary>
        internal static Complex Controller(ref _tController controller, double f)
        {
            Complex s = new Complex(0, 2 * Math.PI * f);
            return controller.dKp + (controller.dKi / s);
        }

        /// <summary>
        /// Phase margin (degrees) of the open loop controller*plant.
        /// </summary>
        internal static double PhaseMargin(ref _tModel model, ref _tController controller)
        {
            double lo = 1e-3, hi = 1e6;
            if ((Complex.Abs(OpenLoop(ref model, ref controller, lo)) < 1) || (Complex.Abs(OpenLoop(ref model, ref controller, hi)) > 1))
            {
                return 180;
            }
            for (int i = 0; i < 100; i++)
            {
                double mid = Math.Sqrt(lo * hi);
                if (Complex.Abs(OpenLoop(ref model, ref controller, mid)) > 1)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            return 180 + (OpenLoop(ref model, ref controller, lo).Phase * 180 / Math.PI);
        }

        internal static Complex OpenLoop(ref _tModel model, ref _tController controller, double f)
        {
            return Controller(ref controller, f) * Plant(ref model, f);
        }

        /// <summary>
        /// Magnitude in dB and phase in degrees.
        /// </summary>
        internal static void ToBode(Complex g, ref double mag, ref double phase)
        {
            mag = 20 * Math.Log10(Complex.Abs(g));
            phase = g.Phase * 180 / Math.PI;
        }

        private static Complex Polynomial(List<double> coefficients, Complex s)
        {
            Complex result = Complex.Zero;
            for (int i = coefficients.Count - 1; i >= 0; i--)
            {
                result = (result * s) + coefficients[i];
            }
            return result;
        }
    }
}

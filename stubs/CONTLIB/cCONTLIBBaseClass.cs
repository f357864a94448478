// Stands in for the CONTLIB drive tuning/test library (not the maker's code). There is no motor
// here: the identification runs a step test on a bench plant per loop and fits a first-order model
// to the recorded demand/actual data; Bode values, boundaries and gains are computed from the
// model; the drive tests report success with the drive's default settings.
using System;
using System.Collections.Generic;

namespace CONTLIB
{
    /// <summary>
    /// The library's entry point, one instance.
    /// </summary>
    public class cCONTLIBBaseClass
    {
        // Bench plants per loop (0 current, 1 velocity, 2 position): sampling time (s), gain, time constant (s).
        private static readonly double[] BenchTs = { 100e-6, 1e-3, 1e-3 };
        private static readonly double[] BenchGain = { 0.2, 40, 2 };
        private static readonly double[] BenchTau = { 1e-3, 80e-3, 20e-3 };

        // Drive ratings used by the maximum duty calculation.
        private const double BusVoltage = 48;
        private const double PeakCurrent = 10;

        private const int TotalData = 2000;
        private const int StepSample = 20;

        private static readonly cCONTLIBBaseClass _instance = new cCONTLIBBaseClass();

        private volatile bool _stopRequested;

        private cCONTLIBBaseClass()
        {
            lstContlibInit = new Dictionary<object, object>();
        }

        /// <summary>
        /// The library instance.
        /// </summary>
        public static cCONTLIBBaseClass Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Links the library was initialised for (contlibNET_Init adds the device).
        /// </summary>
        public Dictionary<object, object> lstContlibInit { get; private set; }

        /// <summary>
        /// Initialises the library for a communication device.
        /// </summary>
        public int contlibNET_Init(object device)
        {
            if (device == null)
            {
                return (int)RESULT_ERROR.WIZARD_ERR_CONNECTION_FAILED;
            }
            lstContlibInit[device] = device;
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Maximum duty (%) that keeps the current within the drive's peak current for the given
        /// phase resistance (mOhm).
        /// </summary>
        public int contlibNET_CalculateMaxDuty(byte u8NodeID, ref double dPhaseResistance, out double dMaxDuty)
        {
            dMaxDuty = 0;
            if (lstContlibInit.Count == 0)
            {
                return (int)RESULT_ERROR.WIZARD_ERR_CONNECTION_FAILED;
            }
            if (dPhaseResistance <= 0)
            {
                return (int)RESULT_ERROR.NOT_AVAILABLE;
            }
            dMaxDuty = Math.Min(100, 100 * (dPhaseResistance / 1000) * PeakCurrent / BusVoltage);
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Identifies the plant of a loop: applies a step of the given level, records demand and
        /// actual data and fits a first-order model to them. Blocks until done or stopped.
        /// </summary>
        public int contlibNET_Tune_ModelizePlant(byte u8NodeID, byte u8Loop, uint u32Timeout, double dLevel, ref _tModel model, ref _tSystemRes sysRes)
        {
            _stopRequested = false;
            if (lstContlibInit.Count == 0)
            {
                return (int)RESULT_ERROR.WIZARD_ERR_CONNECTION_FAILED;
            }
            if (u8Loop >= BenchTs.Length)
            {
                return (int)RESULT_ERROR.NOT_AVAILABLE;
            }

            double ts = BenchTs[u8Loop];
            double a = Math.Exp(-ts / BenchTau[u8Loop]);
            double b = BenchGain[u8Loop] * (1 - a);
            List<double> demand = new List<double>();
            List<double> actual = new List<double>();
            double y = 0;
            for (int i = 0; i < TotalData; i++)
            {
                if (_stopRequested)
                {
                    return (int)RESULT_ERROR.WIZARD_USER_STOPPED;
                }
                if (i * ts * 1000 > u32Timeout)
                {
                    break;
                }
                double u = (i >= StepSample) ? dLevel : 0;
                demand.Add(u);
                actual.Add(y);
                y = (a * y) + (b * u);
            }

            double k, tau;
            if (!LoopMath.FitFirstOrder(demand, actual, ts, out k, out tau))
            {
                return (int)RESULT_ERROR.MOVE_NOT_DETECTED;
            }
            LoopMath.SetFirstOrder(ref model, k, tau, ts, true);
            model.u16TotalData = (ushort)demand.Count;
            model.dDemandData = demand;
            model.dActualData = actual;
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Stops a running identification; it returns WIZARD_USER_STOPPED.
        /// </summary>
        public void conlibNET_StopModelling()
        {
            _stopRequested = true;
        }

        /// <summary>
        /// Builds the current loop plant 1/(L*s+R) from the phase resistance (Ohm) and inductance (H).
        /// </summary>
        public int contlibNET_Tune_ModelizeTheoricalPlant(byte u8NodeID, byte u8Loop, double dPhaseResistance, double dPhaseInductance,
            double dParam3, double dParam4, double dParam5, double dParam6, ref _tModel model, ref _tSystemRes sysRes)
        {
            if (u8Loop != 0)
            {
                return (int)RESULT_ERROR.NOT_AVAILABLE;
            }
            if ((dPhaseResistance <= 0) || (dPhaseInductance <= 0))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            LoopMath.SetFirstOrder(ref model, 1 / dPhaseResistance, dPhaseInductance / dPhaseResistance, 0, false);
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Range of bandwidth (Hz) and damping a controller can be designed for on this model.
        /// </summary>
        public int contlibNET_Tune_CheckControllerBoundaries(byte u8Loop, ref _tModel model, ref _tBoundary bandwidth, ref _tBoundary damping)
        {
            double k, tau;
            if (!LoopMath.GetFirstOrder(ref model, out k, out tau))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            damping.Min = 0.5;
            damping.Max = 2;
            bandwidth.Min = LoopMath.MinBandwidth(tau, damping.Min);
            bandwidth.Max = (model.dTs > 0) ? 1 / (20 * model.dTs) : 100 * bandwidth.Min;
            return (bandwidth.Min < bandwidth.Max) ? (int)RESULT_ERROR.NO_ERROR : (int)RESULT_ERROR.NOT_AVAILABLE;
        }

        /// <summary>
        /// Designs the loop's PI controller for the damping and bandwidth (Hz), returns the phase
        /// margin achieved and proposes the drive's gain objects (current loop 0x2503/01-03,
        /// velocity loop 0x2501/01-06, position loop 0x2500/01-07).
        /// </summary>
        public int contlibNET_Tune_CalcController(byte u8Loop, ref _tModel model, ref _tSystemRes sysRes, ref _tController controller,
            double dDamping, double dBandwidth, ref double dPhaseMarginAchieved, List<_tObjValue> proposedValues)
        {
            double k, tau, kp, ki;
            if (!LoopMath.GetFirstOrder(ref model, out k, out tau) || (u8Loop > 2))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            if (!LoopMath.DesignPI(k, tau, dDamping, dBandwidth, out kp, out ki))
            {
                return (int)RESULT_ERROR.NOT_AVAILABLE;
            }
            controller.dKp = kp;
            controller.dKi = ki;
            dPhaseMarginAchieved = LoopMath.PhaseMargin(ref model, ref controller);

            if (u8Loop == 0)
            {
                tCurrentLoopConstants constants = CContLib.ToFixedPoint(kp, ki, (model.dTs > 0) ? model.dTs : 100e-6);
                proposedValues.Add(Value(0x2503, 1, constants.i16Kp));
                proposedValues.Add(Value(0x2503, 2, constants.i16Ki));
                proposedValues.Add(Value(0x2503, 3, constants.u8Scale));
            }
            else
            {
                // Gains in thousandths; the feed-forwards invert the plant (velocity 1/K, acceleration tau/K).
                uint index = (u8Loop == 1) ? 0x2501u : 0x2500u;
                List<double> gains = new List<double> { kp, ki, 0, ki / Math.Max(kp, 1e-9) };
                if (u8Loop == 2)
                {
                    gains.Add(1 / k);
                }
                gains.Add(tau / k);
                for (int i = 0; i < gains.Count; i++)
                {
                    proposedValues.Add(Value(index, (byte)(i + 1), (long)Math.Round(gains[i] * 1000)));
                }
                proposedValues.Add(Value(index, (byte)(gains.Count + 1), 1000));
            }
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Bode value of the plant at f (Hz): magnitude in dB, phase in degrees.
        /// </summary>
        public int contlibNET_OpenLoopBode(ref _tModel model, double dFrequency, ref double dMagnitude, ref double dPhase)
        {
            double k, tau;
            if (!LoopMath.GetFirstOrder(ref model, out k, out tau))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            LoopMath.ToBode(LoopMath.Plant(ref model, dFrequency), ref dMagnitude, ref dPhase);
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Bode value of controller * plant at f (Hz).
        /// </summary>
        public int contlibNET_OpenLoopControllerBode(byte u8Loop, ref _tModel model, ref _tController controller, double dFrequency, ref double dMagnitude, ref double dPhase)
        {
            double k, tau;
            if (!LoopMath.GetFirstOrder(ref model, out k, out tau) || ((controller.dKp == 0) && (controller.dKi == 0)))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            LoopMath.ToBode(LoopMath.OpenLoop(ref model, ref controller, dFrequency), ref dMagnitude, ref dPhase);
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Bode value of the closed loop L/(1+L), L = controller * plant, at f (Hz).
        /// </summary>
        public int contlibNET_CloseLoopBode(byte u8Loop, ref _tModel model, ref _tController controller, double dFrequency, ref double dMagnitude, ref double dPhase)
        {
            double k, tau;
            if (!LoopMath.GetFirstOrder(ref model, out k, out tau) || ((controller.dKp == 0) && (controller.dKi == 0)))
            {
                return (int)RESULT_ERROR.INTERNAL_ERROR;
            }
            System.Numerics.Complex open = LoopMath.OpenLoop(ref model, ref controller, dFrequency);
            LoopMath.ToBode(open / (1 + open), ref dMagnitude, ref dPhase);
            return (int)RESULT_ERROR.NO_ERROR;
        }

        /// <summary>
        /// Checks the motor phase connections with the given current level.
        /// </summary>
        public int contlibNET_PhaseDetection(byte u8NodeID, uint u32Time, int i32CurrentLevel)
        {
            return ConnectedTestResult(i32CurrentLevel);
        }

        /// <summary>
        /// Digital halls test: reports polarity (0x2321/01, 1 = standard) and offset (0x2321/03, in 60 degree steps).
        /// </summary>
        public int contlibNET_DigitalHallsTest(byte u8NodeID, byte u8Halls, int i32Current, uint u32MaxTime, List<_tObjValue> results)
        {
            int result = ConnectedTestResult(i32Current);
            if (result == (int)RESULT_ERROR.NO_ERROR)
            {
                results.Add(Value(0x2321, 1, 1));
                results.Add(Value(0x2321, 3, 0));
            }
            return result;
        }

        /// <summary>
        /// Stops a running digital halls test.
        /// </summary>
        public void contlibNET_DigitalHallsTestStop()
        {
            _stopRequested = true;
        }

        /// <summary>
        /// Encoder test: reports the swap mode (0x2311/00, 0 = standard).
        /// </summary>
        public int contlibNET_EncoderTest(byte u8NodeID, byte u8Encoder, int i32Current, uint u32MaxTime, List<_tObjValue> results)
        {
            int result = ConnectedTestResult(i32Current);
            if (result == (int)RESULT_ERROR.NO_ERROR)
            {
                results.Add(Value(0x2311, 0, 0));
            }
            return result;
        }

        /// <summary>
        /// Stops a running encoder test.
        /// </summary>
        public void contlibNET_EncoderTestStop()
        {
            _stopRequested = true;
        }

        private int ConnectedTestResult(int i32Current)
        {
            _stopRequested = false;
            if (lstContlibInit.Count == 0)
            {
                return (int)RESULT_ERROR.WIZARD_ERR_CONNECTION_FAILED;
            }
            return (i32Current > 0) ? (int)RESULT_ERROR.NO_ERROR : (int)RESULT_ERROR.MOVE_NOT_DETECTED;
        }

        private static _tObjValue Value(uint index, byte subIndex, long value)
        {
            _tObjValue objValue;
            objValue.u32Index = index;
            objValue.u8SubIndex = subIndex;
            objValue.i64Value = value;
            return objValue;
        }
    }
}

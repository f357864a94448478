// Stands in for the CONTLIB drive tuning/test library (not the maker's code): the structs and
// codes its callers use, shaped as the callers use them.
using System.Collections.Generic;

namespace CONTLIB
{
    /// <summary>
    /// Plant model: a transfer function in s (continuous) with its coefficients in ascending
    /// powers, plus the demand/actual data it was identified from.
    /// </summary>
    public struct _tModel
    {
        /// <summary>True when identified from measured data, false when built from motor data.</summary>
        public bool bModelType;
        /// <summary>True for a continuous model.</summary>
        public bool bModelContNDisc;
        /// <summary>Sampling time of the data and of the loop, in s.</summary>
        public double dTs;
        public ushort u16ZeroOrder;
        public ushort u16PoleOrder;
        public ushort u16TotalData;
        public List<double> dZeroCoeff;
        public List<double> dPoleCoeff;
        public List<double> dDemandData;
        public List<double> dActualData;
    }

    /// <summary>
    /// Resolutions of the system, passed along with a model.
    /// </summary>
    public struct _tSystemRes
    {
        public double dPosResolution;
        public double dVelResolution;
        public double dTorqueResolution;
    }

    /// <summary>
    /// Designed controller (PI gains in model units); opaque to the callers.
    /// </summary>
    public struct _tController
    {
        internal double dKp;
        internal double dKi;
    }

    /// <summary>
    /// Allowed range of a design value.
    /// </summary>
    public struct _tBoundary
    {
        public double Min;
        public double Max;
    }

    /// <summary>
    /// One object value proposed or measured by the library.
    /// </summary>
    public struct _tObjValue
    {
        public uint u32Index;
        public byte u8SubIndex;
        public long i64Value;
    }

    /// <summary>
    /// Current loop constants in the drive's fixed-point form: gain = value / 2^scale.
    /// </summary>
    public struct tCurrentLoopConstants
    {
        public short i16Kp;
        public short i16Ki;
        public byte u8Scale;
    }

    /// <summary>
    /// Return value of the tuning calls.
    /// </summary>
    public enum EReturnValue
    {
        RET_SUCESS = 0
    }

    /// <summary>
    /// Result codes of the library calls (0 = success).
    /// </summary>
    public enum RESULT_ERROR
    {
        NO_ERROR = 0,
        WIZARD_USER_STOPPED = 1,
        INTERNAL_ERROR = -10,
        STATUS_TRANSITION_NOT_POSSIBLE = -11,
        DRIVER_FAULT = -12,
        NOT_AVAILABLE = -13,
        MOVE_NOT_DETECTED = -17,
        WIZARD_ERR_CONNECTION_FAILED = -18
    }

    /// <summary>
    /// Encoder inputs the encoder test can check.
    /// </summary>
    public enum ENCODER_INDEX
    {
        E1 = 1
    }
}

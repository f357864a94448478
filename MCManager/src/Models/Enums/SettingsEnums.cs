/*
 * Option lists of the drive settings. Where a member stands for a drive code, its value is that
 * code (the same codes as COMMNETAPI's drive-capability lists); the display text of each member
 * is the ResourceTexts string named in its LocalizableDescription.
 */
using MCLocalization.Resources;
using MCManager.ViewModels.ViewHelpers;

namespace MCManager.Models.Enums
{
    /// <summary>
    /// Motor type, as held in object 0x6402 (UInt16).
    /// </summary>
    public enum MotorTypes : ushort
    {
        [LocalizableDescription("MotorTypesSquirrelCageInduction", typeof(ResourceTexts))]
        SquirrelCageInduction = 7,
        [LocalizableDescription("MotorTypesStepper", typeof(ResourceTexts))]
        Stepper = 9,
        [LocalizableDescription("MotorTypesRotaryBrushlessAC", typeof(ResourceTexts))]
        RotaryBrushlessAC = 10,
        [LocalizableDescription("MotorTypesRotaryBrushlessDC", typeof(ResourceTexts))]
        RotaryBrushlessDC = 11,
        [LocalizableDescription("MotorTypesDCBrushed", typeof(ResourceTexts))]
        DCBrushed = 13,
        [LocalizableDescription("MotorTypesRotaryVoiceCoil", typeof(ResourceTexts))]
        RotaryVoiceCoil = 32768,
        [LocalizableDescription("MotorTypesLinearBrushlessAC", typeof(ResourceTexts))]
        LinearBrushlessAC = 32769,
        [LocalizableDescription("MotorTypesLinearBrushlessDC", typeof(ResourceTexts))]
        LinearBrushlessDC = 32770,
        [LocalizableDescription("MotorTypesLinearVoiceCoil", typeof(ResourceTexts))]
        LinearVoiceCoil = 32771,
        [LocalizableDescription("MotorTypesLinearDCBrushed", typeof(ResourceTexts))]
        LinearDCBrushed = 32772
    }

    /// <summary>
    /// Position (and commutation) sensor, as held in 0x2310/03 and 0x2305/01; 9 means none.
    /// </summary>
    public enum PositionFeedbacks : byte
    {
        [LocalizableDescription("PositionFeedbacksDigitalEncoder", typeof(ResourceTexts))]
        DigitalEncoder = 0,
        [LocalizableDescription("PositionFeedbacksDigitalHalls", typeof(ResourceTexts))]
        HALLSM = 1,
        [LocalizableDescription("PositionFeedbacksAnalogHalls", typeof(ResourceTexts))]
        AnalogHalls = 2,
        [LocalizableDescription("PositionFeedbacksAnalogSignal", typeof(ResourceTexts))]
        AnalogSignal = 3,
        [LocalizableDescription("PositionFeedbacksSinCos", typeof(ResourceTexts))]
        SinCos = 4,
        [LocalizableDescription("PositionFeedbacksPWMSignal", typeof(ResourceTexts))]
        PWMSignal = 5,
        [LocalizableDescription("PositionFeedbacksResolver", typeof(ResourceTexts))]
        Resolver = 6,
        [LocalizableDescription("PositionFeedbacksNone", typeof(ResourceTexts))]
        TYPE_FEEDBACK_NONE = 9
    }

    /// <summary>
    /// Velocity sensor, as held in 0x2310/02: the derivative of the position sensor, a tachometer,
    /// or none.
    /// </summary>
    public enum VelocityFeedbacks : byte
    {
        [LocalizableDescription("VelocityFeedbacksEstimateFromPosition", typeof(ResourceTexts))]
        TYPE_FEEDBACK_DERIVATIVE = 0,
        [LocalizableDescription("VelocityFeedbacksTachometer", typeof(ResourceTexts))]
        Tachometer = 7,
        [LocalizableDescription("VelocityFeedbacksNone", typeof(ResourceTexts))]
        TYPE_FEEDBACK_NONE = 9
    }

    /// <summary>
    /// Mode of operation, as held in 0x6060 (sbyte).
    /// </summary>
    public enum OperationMode : sbyte
    {
        [LocalizableDescription("OperationModeOpenLoopVector", typeof(ResourceTexts))]
        OpenLoopVector = -2,
        [LocalizableDescription("OperationModeOpenLoopScalar", typeof(ResourceTexts))]
        OpenLoopScalar = -1,
        [LocalizableDescription("OperationModeProfilePosition", typeof(ResourceTexts))]
        ProfilePosition = 1,
        [LocalizableDescription("OperationModeVelocity", typeof(ResourceTexts))]
        Velocity = 2,
        [LocalizableDescription("OperationModeProfileVelocity", typeof(ResourceTexts))]
        ProfileVelocity = 3,
        [LocalizableDescription("OperationModeProfileTorque", typeof(ResourceTexts))]
        ProfileTorque = 4,
        [LocalizableDescription("OperationModeHoming", typeof(ResourceTexts))]
        Homing = 6,
        [LocalizableDescription("OperationModeInterpolatedPosition", typeof(ResourceTexts))]
        InterpolatedPosition = 7,
        [LocalizableDescription("OperationModeCyclicSyncPosition", typeof(ResourceTexts))]
        CyclicalSynchronousPosition = 8,
        [LocalizableDescription("OperationModeCyclicSyncVelocity", typeof(ResourceTexts))]
        CyclicalSynchronousVelocity = 9,
        [LocalizableDescription("OperationModeCyclicSyncTorque", typeof(ResourceTexts))]
        CyclicalSynchronousTorque = 10
    }

    /// <summary>
    /// Organization of the interpolation data buffer (byte).
    /// </summary>
    public enum BufferOrganization : byte
    {
        [LocalizableDescription("BufferOrganizationFIFO", typeof(ResourceTexts))]
        FIFO = 0,
        [LocalizableDescription("BufferOrganizationRing", typeof(ResourceTexts))]
        Ring = 1
    }

    /// <summary>
    /// Source of the motion command.
    /// </summary>
    public enum CommandSources
    {
        [LocalizableDescription("CommandSourcesNetwork", typeof(ResourceTexts))]
        Network = 0,
        [LocalizableDescription("CommandSourcesAnalogInput", typeof(ResourceTexts))]
        AnalogInput = 1,
        [LocalizableDescription("CommandSourcesPWM", typeof(ResourceTexts))]
        PWM = 2,
        [LocalizableDescription("CommandSourcesStepAndDirection", typeof(ResourceTexts))]
        StepAndDirection = 3,
        [LocalizableDescription("CommandSourcesElectronicGearing", typeof(ResourceTexts))]
        ElectronicGearing = 5,
        [LocalizableDescription("CommandSourcesInternalGenerator", typeof(ResourceTexts))]
        InternalGenerator = 6
    }

    /// <summary>
    /// Motion tested in the Motion window.
    /// </summary>
    public enum MotionModes
    {
        [LocalizableDescription("MotionModesPosition", typeof(ResourceTexts))]
        Position,
        [LocalizableDescription("MotionModesVelocity", typeof(ResourceTexts))]
        Velocity,
        [LocalizableDescription("MotionModesTorque", typeof(ResourceTexts))]
        Torque,
        /// <summary>Torque given as a current command (digital torque; force on the status rows).</summary>
        [LocalizableDescription("MotionModesForce", typeof(ResourceTexts))]
        Current,
        [LocalizableDescription("MotionModesHoming", typeof(ResourceTexts))]
        Homing,
        [LocalizableDescription("MotionModesOscillation", typeof(ResourceTexts))]
        Oscillation,
        [LocalizableDescription("MotionModesOpenLoop", typeof(ResourceTexts))]
        OpenLoop,
        InterpolatedPosition,
        CyclicSyncTorque,
        Inertia
    }
}

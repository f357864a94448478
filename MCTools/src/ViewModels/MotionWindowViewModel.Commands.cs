/*
 * Runs the motion test window. Command handlers start and stop background workers for each motion
 * mode, write original or user values back to the drive, and back up or restore motion macros
 * behind a modal waiting dialog. Status word notifications arrive through StatusWordDelegate. It
 * keeps bIsFault and the per-mode status rows current, and calls OnStopMotion when a running
 * motion leaves the expected state or a fault appears. OnStartMotion refuses every mode while
 * bIsFault is set. OnStopMotion only requests cancellation of the worker that fits the current
 * mode and UseMacros value. SaveMotionConfiguration stores window geometry and motion options, one
 * value per line, in isolated storage.
 */
using System;
using System.Windows.Media;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using COMMNETAPI;
using System.Windows.Input;
using System.IO.Ports;
using System.Windows.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using MCManager;
using MCManager.Views;
using MCManager.ViewModels;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Models;

namespace MCTools.ViewModels {
    public partial class MotionWindowViewModel : ViewModelBase {
        /// <summary>
        /// Callback for status word updates; only i64Data is read, and the identifier, index, size
        /// and direction arguments are ignored. The whole body sits in a catch that swallows every
        /// exception. So an exception anywhere, such as an ElementAt index beyond the entries in
        /// _statusValues, also skips the property change notifications at the end.
        /// </summary>
        private void StatusWordDelegate(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation) {
            try {
                // The low 16 bits are the status word. Masking with 0x4F keeps bits 0 to 3 and bit
                // 6, and only the pattern 0x08 (bit 3 alone among them) counts as a fault.
                // Example: 0x0608 & 0x4F = 0x08, so bIsFault becomes true and any started movement
                // is stopped. A fault takes priority over the running-state check below.
                UInt16 u16StatusWord = (UInt16)i64Data;
                //Update StateMachine according to StatusWord
                if ((u16StatusWord & 0x4F) == u16CStatusFault) {
                    this.bIsFault = true;
                    if (this.bMovementStarted) {
                        this.OnStopMotion(null);
                    }
                } else {
                    this.bIsFault = false;
                    if (this.bMovementStarted)
                    {
                        // While a movement is running, bits 0, 1, 2, 3, 5 and 6 must stay exactly
                        // 0x27, and any other pattern stops it. Example: 0x0637 & 0x6F = 0x27, so
                        // the motion continues, while 0x0633 & 0x6F = 0x23 stops it.
                        if ((u16StatusWord & 0x6F) != u16CStatusOperationEnabled) {
                            this.OnStopMotion(null);
                        }
                    }
                }

                // These masks are tested against the raw 64-bit value below: 1024 is bit 10, 2048
                // is bit 11, 4096 is bit 12 and 8192 is bit 13. The two masks named for position
                // mode are also read in the Speed, Homing and Oscillation cases.
                UInt32 TargetReached = 1024;
                UInt32 InternalLimitActive = 2048;

                UInt32 SetpointAckMaskPositionMode = 4096;
                UInt32 FollowingErrorMaskPositionMode = 8192;



                // Each mode reads its status rows from fixed positions in _statusValues, so that
                // collection must hold rows in this order for the current mode. Position and
                // Homing need four rows, Speed three, Torque and Current two, and
                // Oscillation one. Modes with no case here, such as OpenLoop, update no rows
                // but still raise the notifications below.
                switch (this.MotionMode) {
                    case MotionModes.Position:
                        // Every flag is rewritten on each update, so a row shows only what the
                        // latest status word says and never a latched earlier value.
                        MotionStatusInfo stTgtReached = _statusValues.ElementAt(0),
                        stInternalLimit = _statusValues.ElementAt(1),
                        stSetPoint = _statusValues.ElementAt(2),
                        stFollowingError = _statusValues.ElementAt(3);

                        //Target reached
                        if ((i64Data & TargetReached) == TargetReached)
                        {
                            stTgtReached.IsActive = true;
                            _targetReached = true;
                        }
                        else
                        {
                            stTgtReached.IsActive = false;
                            _targetReached = false;
                        }
                        //Internal limit
                        if ((i64Data & InternalLimitActive) == InternalLimitActive)
                        {
                            stInternalLimit.IsActive = true;
                        }
                        else
                        {
                            stInternalLimit.IsActive = false;
                        }
                        //Setpoint Ack
                        if ((i64Data & SetpointAckMaskPositionMode) == SetpointAckMaskPositionMode)
                        {
                            stSetPoint.IsActive = true;
                            _setpointAck = true;
                        }
                        else
                        {
                            stSetPoint.IsActive = false;
                            _setpointAck = false;
                        }
                        //Following Error
                        if ((i64Data & FollowingErrorMaskPositionMode) == FollowingErrorMaskPositionMode)
                        {
                            stFollowingError.IsActive = true;
                            _followingError = true;
                        }
                        else
                        {
                            stFollowingError.IsActive = false;
                            _followingError = false;
                        }
                        break;


                    case MotionModes.Velocity:
                        MotionStatusInfo stSpTgtReached = _statusValues.ElementAt(0),
                        stSpInternalLimit = _statusValues.ElementAt(1),
                        stSpeed = _statusValues.ElementAt(2);

                        //Target reached
                        if ((i64Data & TargetReached) == TargetReached)
                        {
                            stSpTgtReached.IsActive = true;
                            _targetReached = true;
                        }
                        else
                        {
                            stSpTgtReached.IsActive = false;
                            _targetReached = false;
                        }
                        //Internal limit
                        if ((i64Data & InternalLimitActive) == InternalLimitActive)
                        {
                            stSpInternalLimit.IsActive = true;
                        }
                        else
                        {
                            stSpInternalLimit.IsActive = false;
                        }
                        //Setpoint Ack
                        if ((i64Data & SetpointAckMaskPositionMode) == SetpointAckMaskPositionMode)
                        {
                            // In Speed mode bit 12 is read the other way round: when it is set,
                            // stSpeed and _speed are cleared, and when it is clear they are set.
                            // Example: a status word containing 0x1000 leaves _speed false.
                            stSpeed.IsActive = false;
                            _speed = false;
                        }
                        else
                        {
                            stSpeed.IsActive = true;
                            _speed = true;
                        }
                        break;



                    // Torque and Current share two rows. Bits 12 and 13 are not shown for them,
                    // and the _setpointAck, _followingError, _speed and homing flags keep whatever
                    // value they last had.
                    case MotionModes.Torque:
                    case MotionModes.Current:
                        MotionStatusInfo stOLTgtReached = _statusValues.ElementAt(0),
                        stOLInternalLimit = _statusValues.ElementAt(1);

                        //Target reached
                        if ((i64Data & TargetReached) == TargetReached)
                        {
                            stOLTgtReached.IsActive = true;
                            _targetReached = true;
                        }
                        else
                        {
                            stOLTgtReached.IsActive = false;
                            _targetReached = false;
                        }
                        //Internal limit
                        if ((i64Data & InternalLimitActive) == InternalLimitActive)
                        {
                            stOLInternalLimit.IsActive = true;
                        }
                        else
                        {
                            stOLInternalLimit.IsActive = false;
                        }
                        break;



                    // Homing reads the same bits 12 and 13 as Position but stores them in
                    // _homingAttained and _homingError, leaving _setpointAck and _followingError
                    // untouched.
                    case MotionModes.Homing:
                        MotionStatusInfo stHomingTgtReached = _statusValues.ElementAt(0),
                        stHomingInternalLimit = _statusValues.ElementAt(1),
                        stHomingSetpointAttained = _statusValues.ElementAt(2),
                        stHomingError = _statusValues.ElementAt(3);

                        //Target reached
                        if ((i64Data & TargetReached) == TargetReached)
                        {
                            stHomingTgtReached.IsActive = true;
                            _targetReached = true;
                        }
                        else
                        {
                            stHomingTgtReached.IsActive = false;
                            _targetReached = false;
                        }
                        //Internal limit
                        if ((i64Data & InternalLimitActive) == InternalLimitActive)
                        {
                            stHomingInternalLimit.IsActive = true;
                        }
                        else
                        {
                            stHomingInternalLimit.IsActive = false;
                        }
                        //Setpoint Ack
                        if ((i64Data & SetpointAckMaskPositionMode) == SetpointAckMaskPositionMode)
                        {
                            stHomingSetpointAttained.IsActive = true;
                            _homingAttained = true;
                        }
                        else
                        {
                            stHomingSetpointAttained.IsActive = false;
                            _homingAttained = false;
                        }
                        //Following Error
                        if ((i64Data & FollowingErrorMaskPositionMode) == FollowingErrorMaskPositionMode)
                        {
                            stHomingError.IsActive = true;
                            _homingError = true;
                        }
                        else
                        {
                            stHomingError.IsActive = false;
                            _homingError = false;
                        }
                        break;

                    case MotionModes.Oscillation:

                        // Oscillation mode shows bit 13 in its only row, which is stored in the
                        // local named for target reached; _targetReached itself is not changed in
                        // this mode.
                        MotionStatusInfo stFTgtReached = _statusValues.ElementAt(0);
                        //Following Error
                        if ((i64Data & FollowingErrorMaskPositionMode) == FollowingErrorMaskPositionMode)
                        {
                            stFTgtReached.IsActive = true;
                            _followingError = true;
                        }
                        else
                        {
                            stFTgtReached.IsActive = false;
                            _followingError = false;
                        }
                        break;
                }
                // Raised after every mode, including modes with no case, so bindings on StatusInfo
                // and the row backgrounds refresh even when no flag changed.
                this.OnPropertyChanged("StatusInfo");
                this.OnPropertiesChangedMotionStatusInfoBackground();
            } catch (Exception) { }
        }

        private void MacroAccumDelegate(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, Int64 i64Data, bool isReadOperation) {
            // Any notification on this channel stops the current motion; the value and the other
            // arguments are not examined. Exceptions from OnStopMotion are swallowed.
            try {
                this.OnStopMotion(null);
            }
            catch (Exception) {
            }
        }
        #region CommandFaultReset
        public ICommand FaultResetCommand {
            get;
            private set;
        }

        /// <summary>
        /// call when pushing button [FAULT RESET], on [MOTION CONTROL PANEL] window, this triggers the command to do [FAULT RESET] action, SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnFaultReset(object arg) {
            // Does nothing when no drive object exists. Any exception from the reset request
            // produces a fixed message dialog, and the exception text itself is not shown.
            if (this._myMC != null) {
                try {
                    this._myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                }
                catch {
                    this.ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }
        #endregion
        #region CommandCreateTrajectory
        /// <summary>
        /// Command to "Create Trajectory", SETUP case ONLY
        /// </summary>
        public ICommand CreateTrajectoryCommand {
            get;
            private set;
        }

        public void OnCreateTrajectory(object arg) {
            // BackgroundWorker.RunWorkerAsync throws when the worker is already running. The
            // IsBusy check means repeated clicks during a trajectory calculation are ignored
            // rather than queued.
            if (!this._bWorkerTrajectoryCalc.IsBusy) {
                this._bWorkerTrajectoryCalc.RunWorkerAsync();
            }
        }
        #endregion
        #region CommandUpdateLoopValues
        public ICommand UpdateLoopValuesCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Update Loop Values", this push user values to drive registers, 
        /// SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnUpdateLoopValues(object arg) {
            // An exception from setUserLoopValues is shown with its own message in a modal dialog
            // centred on this window. When the connection is already lost, no dialog is shown.
            try {
                this.setUserLoopValues();
            }
            catch (Exception ex) {
                if (!_myMC.ConnectionLost) {
                    UserInteractionWindow ownWindow = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                    ownWindow.Owner = this.Window;
                    ownWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ownWindow.ShowDialog();
                }
            }
        }
        #endregion
        #region CommandRefreshLoopValues
        public ICommand RefreshLoopValuesCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "RefreshLoopValues", read Loop Values from drive, 
        /// SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnRefreshLoopValues(object arg) {
            try {
                // Unlike the update commands, a failed refresh shows a fixed message and makes no
                // connection check.
                this.refreshLoopValues();
            }
            catch (Exception) {
                this.ShowError("Error found", "Unable to refresh Loop Values");
            }
        }
        #endregion
        #region UpdateMotionValuesCommand
        public ICommand UpdateMotionValuesCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Update Motion Values", this push user values to drive registers, 
        /// SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnUpdateMotionValues(object arg) {
            try {
                // Errors are handled the same way as in OnUpdateLoopValues, here for
                // setUserMotionValues.
                this.setUserMotionValues();
            }
            catch (Exception ex) {
                if (!_myMC.ConnectionLost) {
                    UserInteractionWindow ownWindow = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                    ownWindow.Owner = this.Window;
                    ownWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ownWindow.ShowDialog();
                }
            }
        }
        #endregion
        #region CommandApplyRestoreValues
        public ICommand ApplyRestoreValuesCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Apply Restore Values", this push original values to drive registers, 
        /// SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnApplyRestoreValues(object arg) {
            try {
                RestoreWindowResult restoreWindowResult = null;

                // Each value is resolved, converted and written on its own, and the inner catch
                // swallows any failure so one bad value never stops the rest. A null arg does
                // nothing. An arg that is not a RestoreWindowResult throws on the cast and reaches
                // the outer catch.
                if (arg != null) {
                    restoreWindowResult = (RestoreWindowResult)arg;
                    foreach (ValueInfo valueInfo in restoreWindowResult.Values) {
                        try {
                            // Names with no mapping in GetMCObjectByValueName return null and are
                            // skipped silently.
                            MCObject mcObject = GetMCObjectByValueName(valueInfo.Name);

                            if (mcObject != null) {
                                // DownloadOriginalValue picks the drive's original SyncValue;
                                // otherwise the user's value is used. Boolean text becomes "1" or
                                // "0" because the registers take numbers. Any other text passes
                                // through unchanged and is parsed later only if the register needs
                                // a unit conversion.
                                if (valueInfo.DownloadOriginalValue) {
                                    if (valueInfo.SyncValue == "True") {
                                        mcObject.Value = "1";
                                    }
                                    else if (valueInfo.SyncValue == "False") {
                                        mcObject.Value = "0";
                                    }
                                    else {
                                        mcObject.Value = valueInfo.SyncValue;
                                    }
                                }
                                else {
                                    if (valueInfo.UserValue == "True") {
                                        mcObject.Value = "1";
                                    }
                                    else if (valueInfo.UserValue == "False") {
                                        mcObject.Value = "0";
                                    }
                                    else {
                                        mcObject.Value = valueInfo.UserValue;
                                    }
                                }

                                // Position, velocity, acceleration and torque values are converted
                                // from the window's units into drive units, then rounded and
                                // stored as integer text. The conversion runs only when _units is
                                // set; without it the value is just rounded. Math.Round rounds
                                // halves to even, so 12.5 becomes 12 and 13.5 becomes 14. Regular
                                // registers keep their text as given.
                                RegisterType registerType = GetRegisterTypeByName(valueInfo.Name);
                                switch (registerType) {
                                    case RegisterType.Position: {
                                            Double dValue = _dt.getNumericValueDouble(mcObject.Value);
                                            if (_units != null) {
                                                dValue = _myMC.UnitsConverter.positionUserToNative(dValue, this.PositionUnits);
                                            }
                                            mcObject.Value = Math.Round(dValue).ToString();
                                            break;
                                        }
                                    case RegisterType.Velocity: {
                                            Double dValue = _dt.getNumericValueDouble(mcObject.Value);
                                            if (_units != null)
                                                dValue = _myMC.UnitsConverter.velocityUserToNative(dValue, this.VelocityUnits);
                                            mcObject.Value = Math.Round(dValue).ToString();
                                            break;
                                        }
                                    case RegisterType.Acceleration: {
                                            Double dValue = _dt.getNumericValueDouble(mcObject.Value);
                                            if (_units != null)
                                                dValue = _myMC.UnitsConverter.accelerationUserToNative(dValue, this.AccelerationUnits);
                                            mcObject.Value = Math.Round(dValue).ToString();
                                            break;
                                        }
                                    case RegisterType.Torque: {
                                            Double dValue = _dt.getNumericValueDouble(mcObject.Value);
                                            if (_units != null)
                                                dValue = _myMC.UnitsConverter.torqueUserToNative(dValue, this.TorqueUnits);
                                            mcObject.Value = Math.Round(dValue).ToString();
                                            break;
                                        }
                                    case RegisterType.Regular: {
                                            break;
                                        }
                                }

                                // The write waits for confirmation, and SyncValue is updated from
                                // the read-back result only on success. After a failed write the
                                // object keeps the new Value but the old SyncValue.
                                MCObjectIOResult mcObjectIOResult = _myMC.writeMCObjectToNetworkConfirmed(mcObject);
                                if (!mcObjectIOResult.ErrorFound) {
                                    mcObject.SyncValue = mcObjectIOResult.Object.Value;
                                }

                                //Torque Loop 2 (ID:100)
                                if (valueInfo.Name == sCTorqueProportionalGain) {
                                    // The three torque-loop values are copied to a second set of
                                    // objects using the value just written. That value is
                                    // unconverted, because these names are Regular registers. Each
                                    // copy is written and confirmed separately, with its own
                                    // success check.
                                    this.tq_proportional_loop2.Value = mcObject.Value;
                                    mcObjectIOResult = _myMC.writeMCObjectToNetworkConfirmed(this.tq_proportional_loop2);
                                    if (!mcObjectIOResult.ErrorFound) {
                                        this.tq_proportional_loop2.SyncValue = mcObjectIOResult.Object.Value;
                                    }
                                }
                                else if (valueInfo.Name == sCTorqueIntegralGain) {
                                    this.tq_integral_loop2.Value = mcObject.Value;
                                    mcObjectIOResult = _myMC.writeMCObjectToNetworkConfirmed(this.tq_integral_loop2);
                                    if (!mcObjectIOResult.ErrorFound) {
                                        this.tq_integral_loop2.SyncValue = mcObjectIOResult.Object.Value;
                                    }
                                }
                                else if (valueInfo.Name == sCTorqueConstantScaling) {
                                    this.constant_scaling2.Value = mcObject.Value;
                                    mcObjectIOResult = _myMC.writeMCObjectToNetworkConfirmed(this.constant_scaling2);
                                    if (!mcObjectIOResult.ErrorFound) {
                                        this.constant_scaling2.SyncValue = mcObjectIOResult.Object.Value;
                                    }
                                }
                            }
                        }
                        catch (Exception) {
                        }
                    }

                    // The commit runs once, after all values are written, and only when the
                    // restore window asked for it. A failed commit is reported, but the values
                    // already written stay in the drive.
                    if (restoreWindowResult.CommitChanges) {
                        try {
                            this._myMC.CommitParameters();
                        }
                        catch (Exception) {
                            this.ShowError("Restore Values", "Unable to Commit Parameters to Drive");
                        }

                    }
                }
            }
            catch (Exception ex) {
                // Uses the same dialog rules as the update commands: the exception message is
                // shown unless the connection is lost.
                if (!_myMC.ConnectionLost) {
                    UserInteractionWindow ownWindow = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                    ownWindow.Owner = this.Window;
                    ownWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ownWindow.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Only these five names get a unit conversion in OnApplyRestoreValues. Every other name is
        /// written without conversion, including oscillation frequency, target voltage, target
        /// frequency and all loop gains. A new convertible value needs a case here as well as in
        /// GetMCObjectByValueName.
        /// </summary>
        private RegisterType GetRegisterTypeByName(String sValueName) {
            switch (sValueName) {
                case sCProfileVelocity:
                    return RegisterType.Velocity;
                case sCProfileAcceleration:
                case sCProfileDeceleration:
                    return RegisterType.Acceleration;
                case sCTorqueSlope:
                    return RegisterType.Torque;
                case sCOscillationAmplitude:
                    return RegisterType.Position;
                default:
                    return RegisterType.Regular;
            }
        }
        private MCObject GetMCObjectByValueName(String sValueName) {
            // Maps each restore-window value name to the drive object that holds it, and returns
            // null for an unknown name, which the caller skips. The torque names map only to the
            // first loop's objects; the caller writes the second loop's objects itself.
            switch (sValueName) {
                case sCProfileVelocity:
                    return mcObj_profileVelocity;
                case sCProfileAcceleration:
                    return mcObj_profileAcceleration;
                case sCProfileDeceleration:
                    return mcObj_profileDeceleration;
                case sCTorqueSlope:
                    return mcObj_torqueSlope;
                case sCOscillationAmplitude:
                    return mcObj_oscillationAmplitude;
                case sCOscillationFrequency:
                    return mcObj_oscillationFrequency;
                case sCTargetVoltage:
                    return mcObj_targetVoltage;
                case sCTargetFrequency:
                    return mcObj_targetFrequency;
                case sCPositionProportionalGain:
                    return this.pos_proportional_gain;
                case sCPositionIntegralGain:
                    return this.pos_integral_gain;
                case sCPositionDerivativeGain:
                    return this.pos_derivative_gain;
                case sCPositionIntegralAWGain:
                    return this.pos_integral_aw;
                case sCPositionVelocityFFGain:
                    return this.pos_velocity_ff;
                case sCPositionAccelerationFFGain:
                    return this.pos_acceleration_ff;
                case sCPositionIntegralLimit:
                    return this.pos_integral_limit;
                case sCVelocityProportionalGain:
                    return this.vel_proportional_gain;
                case sCVelocityIntegralGain:
                    return this.vel_integral_gain;
                case sCVelocityDerivativeGain:
                    return this.vel_derivative_gain;
                case sCVelocityIntegralAWGain:
                    return this.vel_integral_aw;
                case sCVelocityAccelerationFFGain:
                    return this.acceleration_ff;
                case sCVelocityIntegralLimit:
                    return this.vel_integral_limit;
                case sCVelocityCutOffFrequency:
                    return this.cutoff_freq;
                case sCVelocityFilterEnabled:
                    return this.enable_filter;
                case sCTorqueProportionalGain:
                    return this.tq_proportional_loop;
                case sCTorqueIntegralGain:
                    return this.tq_integral_loop;
                case sCTorqueConstantScaling:
                    return this.constant_scaling;
                default:
                    return null;
            }
        }
        #endregion
        #region CommandCancelRestoreValues
        public ICommand CancelRestoreValuesCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Cancel Restore Values", SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnCancelRestoreValues(object arg) {
            try {
                // Only raises bCancelClose; nothing is written to the drive.
                this.bCancelClose = true;
            }
            catch (Exception ex) {
                if (!_myMC.ConnectionLost) {
                    UserInteractionWindow ownWindow = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                    ownWindow.Owner = this.Window;
                    ownWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ownWindow.ShowDialog();
                }
            }
        }
        #endregion
        #region CommandDownloadMotionMacro
        public ICommand DownloadMotionMacroCommand {
            get;
            private set;
        }
        /// <summary>
        /// Download Motion Macro (time/temp file)
        /// </summary>
        /// <param name="arg"></param>
        public void OnDownloadMotionMacro(object arg) {
            //If no parameter is sent, use Position by default
            MotionModes mode = MotionModes.Position;
            // When given, arg must be a MotionModes value; anything else throws on the cast before
            // the worker starts.
            if (arg != null) {
                mode = (MotionModes)arg;
            }
            // The worker must start before the dialog, because ShowDialog below blocks this method
            // until the waiting window closes. When the worker is already busy, no new run is
            // queued, but the dialog still opens.
            if (!this._bWorkerMacros.IsBusy) {
                this._bWorkerMacros.RunWorkerAsync(mode);
            }
            //Waiting message
            this.vmDownload = new LoadingViewModel();
            this.vmDownload.IsBusy = true;
            // bMackupDone picks the text: the backup message before the backup is done, and the
            // initialization message afterwards.
            if (!this.bMackupDone) {
                this.vmDownload.Message = "Backing up data";
            }
            else {
                this.vmDownload.Message = "Initializing Motion";
            }
            LoadingWindow loading = new LoadingWindow();
            loading.Height = 150;
            loading.Width = 250;
            loading.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            loading.Owner = this.Window;
            loading.Header = "Please wait";
            loading.Background = (Brush)(new BrushConverter()).ConvertFrom("#FF636363");
            loading.ModalBackground = (Brush)(new BrushConverter()).ConvertFrom("#FFFF0000");
            loading.ResizeMode = ResizeMode.NoResize;
            loading.CanMove = false;
            loading.setDataContext(this.vmDownload);
            // The dialog is modal, fixed in size and cannot be moved. It is bound to a freshly
            // created vmDownload, so it shows only the state of this run.
            loading.ShowDialog();
        }
        #endregion
        #region CommandRestoreBackupMotionMacro
        public ICommand RestoreBackupMotionMacroCommand {
            get;
            private set;
        }
        /// <summary>
        /// Restore Backup Motion Macro (time/temp file)
        /// </summary>
        /// <param name="arg"></param>
        public void OnRestoreBackupMotionMacro(object arg) {
            try {
                // The restore runs only when macros can be used and no restore is already running.
                if (this._canUseMacros && !this._bWorkerRestoreBackup.IsBusy) {
                    this._bWorkerRestoreBackup.RunWorkerAsync();
                }
                // Whether the waiting dialog opens depends only on the connection state, not on
                // whether the worker started above. Unlike the download dialog, it is centred on
                // the screen. Any exception here, including from the dialog, is swallowed.
                if (!_myMC.ConnectionLost) {
                    //Waiting message
                    this.vmRestoreBackup = new LoadingViewModel();
                    this.vmRestoreBackup.IsBusy = true;
                    this.vmRestoreBackup.Message = "Restoring data";
                    LoadingWindow loading = new LoadingWindow();
                    loading.Height = 150;
                    loading.Width = 250;
                    loading.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    loading.Owner = this.Window;
                    loading.Header = "Please wait";
                    loading.Background = (Brush)(new BrushConverter()).ConvertFrom("#FF636363");
                    loading.ModalBackground = (Brush)(new BrushConverter()).ConvertFrom("#FFFF0000");
                    loading.ResizeMode = ResizeMode.NoResize;
                    loading.CanMove = false;
                    loading.setDataContext(this.vmRestoreBackup);
                    loading.ShowDialog();
                }
            }
            catch (Exception) { }
        }
        #endregion
        #region CommandStartMotion
        public ICommand StartMotionCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Start Motion", SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnStartMotion(object arg) {

            // On CANopen nodes the status word polling worker starts first, for every mode, and is
            // not restarted while it is still running.
            if (_isCANNode && !this._bWorkerCANopenStatuswordPolling.IsBusy) {
                this._bWorkerCANopenStatuswordPolling.RunWorkerAsync();
            }

            // Every mode checks bIsFault, which StatusWordDelegate maintains, and shows an error
            // instead of starting while that flag is set.
            switch (this.MotionMode) {
                case MotionModes.Homing: {
                        if (this.bIsFault == false) {
                            // Homing sets the buttons to their in-progress state and enables the
                            // drive watchdog before the homing worker starts.
                            this.inProgressButtonsHoming();
                            this._myMC.EnableWatchDog();
                            if (!this._bWorkerHoming.IsBusy) {
                                this._bWorkerHoming.RunWorkerAsync();
                            }
                        } else {
                            this.ShowError("Start Motion", "Drive is on Fault status");
                        }
                        break;
                    }

                case MotionModes.OpenLoop: {
                        if (this.bIsFault == false) {
                            // Open loop marks itself started and resets TargetVoltage to zero
                            // before its worker runs, so each run begins from zero voltage.
                            this.bOpenLoopStarted = true;
                            this.StopMotionEnabled = true;
                            this._myMC.EnableWatchDog();
                            this.TargetVoltage = 0;
                            if (!this._bWorkerOpenLoop.IsBusy) {
                                this._bWorkerOpenLoop.RunWorkerAsync();
                            }
                        } else {
                            this.ShowError("Start Motion", "Drive is on Fault status");
                        }
                        break;
                    }

                case MotionModes.Current: {

                        if (this.bIsFault == false) {
                            this.StopMotionEnabled = true;
                            this._myMC.EnableWatchDog();
                            // UseMacros picks which worker runs the motion. OnStopMotion uses the
                            // same property to choose the worker to cancel, so the value must stay
                            // unchanged while a motion runs.
                            if (this.UseMacros) {
                                if (!this._bWorkerMotionWithMacros.IsBusy) {
                                    this._bWorkerMotionWithMacros.RunWorkerAsync();
                                }
                            } else {
                                if (!this._bWorkerMotion.IsBusy) {
                                    this._bWorkerMotion.RunWorkerAsync();
                                }
                            }
                        } else {
                            this.ShowError("Start Motion", "Drive is on Fault status");
                        }
                        break;
                    }

                default: {
                        // All remaining modes follow the same path as Current: fault check,
                        // watchdog, then the worker chosen by UseMacros.
                        if (this.bIsFault == false) {
                            this.StopMotionEnabled = true;
                            this._myMC.EnableWatchDog();
                            if (this.UseMacros) {
                                if (!this._bWorkerMotionWithMacros.IsBusy) {
                                    this._bWorkerMotionWithMacros.RunWorkerAsync();
                                }
                            } else {
                                if (!this._bWorkerMotion.IsBusy) {
                                    this._bWorkerMotion.RunWorkerAsync();
                                }
                            }
                        } else {
                            this.ShowError("Start Motion", "Drive is on Fault status");
                        }
                        break;
                    }
            }
        }
        #endregion
        #region CommandStopMotion
        public ICommand StopMotionCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Stop Motion", SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnStopMotion(object arg) {
            // Cancellation is only a request: CancelAsync sets CancellationPending and returns,
            // and the worker has to end itself. The WorkerSupportsCancellation checks are needed
            // because CancelAsync throws when cancellation is not enabled. This method is called
            // from the status word and macro callbacks, the button and the DRVSTART command.
            switch (this.MotionMode) {
                case MotionModes.Homing: {
                        if (this._bWorkerHoming.WorkerSupportsCancellation) {
                            this._bWorkerHoming.CancelAsync();
                        }
                        if (this._bWorkerGoHome.WorkerSupportsCancellation) {
                            this._bWorkerGoHome.CancelAsync();
                        }
                        // Both the homing and go-home workers get a cancel request, and the
                        // buttons return to their idle state at once, without waiting for either
                        // worker to finish.
                        this.initButtonsHoming();
                        break;
                    }

                case MotionModes.OpenLoop: {
                        if (this._bWorkerOpenLoop.WorkerSupportsCancellation) {
                            this._bWorkerOpenLoop.CancelAsync();
                        }
                        break;
                    }

                default: {
                        // This path also covers Current; the worker cancelled follows the
                        // current UseMacros value.
                        if (this.UseMacros) {
                            if (this._bWorkerMotionWithMacros.WorkerSupportsCancellation) {
                                this._bWorkerMotionWithMacros.CancelAsync();
                            }
                        } else {
                            if (this._bWorkerMotion.WorkerSupportsCancellation) {
                                this._bWorkerMotion.CancelAsync();
                            }
                        }
                        break;
                    }
            }
        }
        #endregion
        #region CommandGoHome
        public ICommand GoHomeCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "Go Home", SETUP case ONLY
        /// </summary>
        /// <param name="arg"></param>
        public void OnGoHome(object arg) {
            // Unlike Start Motion, Go Home does not check bIsFault before it enables the watchdog
            // and starts the worker.
            this.inProgressButtonsHoming();
            this._myMC.EnableWatchDog();
            if (!this._bWorkerGoHome.IsBusy) {
                this._bWorkerGoHome.RunWorkerAsync();
            }
        }
        #endregion
        #region CommandClose
        public ICommand CloseCommand {
            get;
            private set;
        }
        /// <summary>
        /// Command to "CloseCommand", this closes the window
        /// </summary>
        /// <param name="arg"></param>
        public void OnClose(object arg) {
            // Does nothing when no window is attached.
            if (this.Window != null) {
                this.Window.Close();
            }
        }
        #endregion
        /// <summary>
        /// Execute commands sent via communication channel
        /// </summary>
        /// <param name="command"></param>
        public void executeCommand(MotionCommands command) 
        {
            // Only the four listed commands have an effect; any other command value is ignored.
            switch (command) {
                case MotionCommands.Homing://Homing
                    // _bModeChangedFromComand is set before MotionMode changes, in every case that
                    // changes the mode.
                    this._bModeChangedFromComand = true;
                    MotorTypes motorType = _myMC.ConfigHelper.MotorSettings.MotorType;
                    // A Homing command does not select the Homing mode. It selects the torque
                    // mode the mode list offers for the motor type: Torque for every motor type
                    // (createMotionModeValueList offers Current for none).
                    switch (motorType) {
                        default:
                            this.MotionMode = MotionModes.Torque;
                            break;
                    }
                    break;
                case MotionCommands.Position://Position
                    this._bModeChangedFromComand = true;
                    this.MotionMode = MotionModes.Position;
                    break;
                case MotionCommands.Speed://Speed
                    this._bModeChangedFromComand = true;
                    this.MotionMode = MotionModes.Velocity;
                    break;
                case MotionCommands.DRVSTART:
                    // DRVSTART stops the current motion rather than starting one.
                    this.OnStopMotion(null);
                    break;
            }
        }

        #region Methods to load configuration
        public void SaveMotionConfiguration() {
            // Sixteen values are written one per line in a fixed order, so any reader of this file
            // must read them back in the same order and with the same types. WindowState is
            // written as its Int16 number, MotionMode as its Int32 number, and booleans as True or
            // False text.
            try {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
                // FileMode.Create replaces any earlier settings file. Every exception is
                // swallowed, so a failed save shows no message and the caller carries on.
                StreamWriter streamWriter = new StreamWriter(new IsolatedStorageFileStream(MOTION_SETTINGS_FILE_NAME, FileMode.Create, isoStore));
                streamWriter.WriteLine(this.Window.ActualWidth);
                streamWriter.WriteLine(this.Window.ActualHeight);
                streamWriter.WriteLine(this.Window.Left);
                streamWriter.WriteLine(this.Window.Top);
                streamWriter.WriteLine((Int16)this.Window.WindowState);
                streamWriter.WriteLine((Int32)this.MotionMode);
                streamWriter.WriteLine(this.IsCurrentPosInitial);
                streamWriter.WriteLine(this.InitialPosition);
                streamWriter.WriteLine(this.IsRelativePosition);
                streamWriter.WriteLine(this.IsBackAndForward);
                streamWriter.WriteLine(this.IsCyclic);
                streamWriter.WriteLine(this.CyclicEnabled);
                streamWriter.WriteLine(this.WaitTargetReached);
                streamWriter.WriteLine(this.TargetTime);
                streamWriter.WriteLine(this.SleepGoBack);
                streamWriter.WriteLine(this.SleepCycles);

                streamWriter.Flush();
                // Closing the writer also closes the isolated storage stream it wraps.
                streamWriter.Close();
            }
            catch { }
        }
        #endregion
    }
}

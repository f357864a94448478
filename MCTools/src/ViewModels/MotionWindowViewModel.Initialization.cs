/*
 * Restores the motion window's saved layout and motion-test options from a per-user
 * isolated-storage file, falling back to fixed defaults when the file cannot be read. It builds
 * the motion modes offered to the user from the motor type, commutation sensor setting and the
 * drive's reported capabilities, and builds the status rows that go with the chosen mode. It also
 * fills the position, velocity and current loop gain properties from device objects.
 * LoadMotionConfiguration checks the restored mode against MotionModeValues, so the mode list
 * should be built before the settings are loaded. Otherwise a saved mode is never accepted and
 * ProfilePosition is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using MCManager.Models;
using MCManager.Models.Enums;
using Telerik.Windows.Controls;
using MCManager;
using System.Windows;
using COMMNETAPI;
using MCTools.Models;
using System.Collections.ObjectModel;


namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        #region Private Methods

        /// <summary>
        /// Reads the settings file as one value per line in a fixed order: width, height, left,
        /// top, window state, motion mode, then ten motion-test values. The order must match
        /// whatever writes the file. Any missing file, short file or unparsable line ends up in the
        /// catch block and then in the defaults block.
        /// </summary>
        private void LoadMotionConfiguration()
       {
           StreamReader settingsSrReader = null;
           // Stays true only if every line parsed. Properties assigned before a failing line keep
           // their values unless the defaults block below overwrites them.
           bool areSettingsLoaded = true;

           try
           {
               IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForAssembly();
               settingsSrReader = new StreamReader(
                                    new IsolatedStorageFileStream(MOTION_SETTINGS_FILE_NAME, FileMode.Open, isoStore));
               if (settingsSrReader != null)
               {
                   _windowWidth = double.Parse(settingsSrReader.ReadLine());
                   _windowHeight = double.Parse(settingsSrReader.ReadLine());
                   _windowLeft = double.Parse(settingsSrReader.ReadLine());
                   _windowTop = double.Parse(settingsSrReader.ReadLine());
                   // The window state is stored as its numeric enum value and cast back without a
                   // range check.
                   _windowState = (WindowState)short.Parse(settingsSrReader.ReadLine());

                   MotionModes readMotionMode = (MotionModes)int.Parse(settingsSrReader.ReadLine());
                   // A saved mode the current drive does not offer falls back to ProfilePosition.
                   // For example, a file saved with Home selected, loaded on a drive that does not
                   // list Homing, opens in ProfilePosition.
                   if (MotionModeValues.Contains(readMotionMode))
                   {
                       MotionMode = readMotionMode;
                   }
                   else
                   {
                       MotionMode = MotionModes.Position;
                   }

                   bool readCurrentPosition = bool.Parse(settingsSrReader.ReadLine());
                   // Without macros, the saved choice is ignored and the current position is
                   // always used as the initial position. The line is still read so the following
                   // lines stay aligned.
                   IsCurrentPosInitial = this.UseMacros ? readCurrentPosition : true;
                   InitialPosition = double.Parse(settingsSrReader.ReadLine());
                   IsRelativePosition = bool.Parse(settingsSrReader.ReadLine());
                   IsBackAndForward = bool.Parse(settingsSrReader.ReadLine());
                   IsCyclic = bool.Parse(settingsSrReader.ReadLine());
                   CyclicEnabled = bool.Parse(settingsSrReader.ReadLine());
                   bool readWaitTargetReached = bool.Parse(settingsSrReader.ReadLine());
                   // Waiting for target reached is likewise forced on unless macros are in use.
                   WaitTargetReached = this.UseMacros ? readWaitTargetReached : true;
                   TargetTime = int.Parse(settingsSrReader.ReadLine());
                   SleepGoBack = int.Parse(settingsSrReader.ReadLine());
                   SleepCycles = int.Parse(settingsSrReader.ReadLine());
               }
               else
               {
                   areSettingsLoaded = false;
               }
           }
           catch
           {
               areSettingsLoaded = false;
           }
           finally
           {
               // Closing here also covers the failure path, so the isolated-storage stream is
               // released even when parsing throws.
               if (settingsSrReader != null)
               {
                   settingsSrReader.Close();
               }
           }
           // Only the listed values are reset. Window width, height and state, IsCyclic and
           // CyclicEnabled keep whatever they held, including values parsed before a failing line.
           // Clearing left and top to null leaves the window position unset.
           if (!areSettingsLoaded)
           {
               _windowLeft = null;
               _windowTop = null;
               MotionMode = MotionModes.Position;
               IsCurrentPosInitial = true;
               InitialPosition = 0;
               IsRelativePosition = true;
               IsBackAndForward = false;
               WaitTargetReached = true;
               TargetTime = 0;
               SleepGoBack = 0;
               SleepCycles = 0;
               _useOpenLoopVector = false;
           }
           

       }

        /// <summary>
        /// Fills _motionModeValues, _isBrushlessMotorType, _isCommutationSensorConfigured and
        /// _supportedOperationModes. Each device read is wrapped so that a failed read leads to a
        /// fallback value rather than an exception.
        /// </summary>
        private void createMotionModeValueList()
        {
            // DC is the default when the motor type object is absent or the read fails, which
            // classifies the motor as not brushless.
            MotorTypes motorType = MotorTypes.DCBrushed;
            try
            {
                const string indexMotorType = "0x6402";
                MCObject objToRead = _myMC.getObjectByIndex(indexMotorType, "0x00");

                if (objToRead != null)
                {
                    objToRead = _myMC.readMCObjectFromNetwork(objToRead);
                    // The object is refreshed from the network before its value is decoded, so the
                    // current device setting is used rather than a cached one.
                    motorType = (MotorTypes)_dt.getNumericValueU16(objToRead.Value);
                }
            }
            catch
            { }

            // Only the four listed types count as not brushless; every other motor type value,
            // including unknown ones, sets the brushless flag.
            switch (motorType)
            {
                case MotorTypes.DCBrushed:
                    _isBrushlessMotorType = false;
                    break;
                default:
                    _isBrushlessMotorType = true;
                    break;
            }

            try
            {
                const string indexCommutationSensor = "0x2305";
                const string subindexCommutationSensor = "0x01";
                MCObject objToRead = _myMC.getObjectByIndex(indexCommutationSensor, subindexCommutationSensor);

                if (objToRead != null)
                {
                    objToRead = _myMC.readMCObjectFromNetwork(objToRead);
                    // Any value other than 9 counts as a configured commutation sensor. A missing
                    // object or a failed read counts as not configured.
                    _isCommutationSensorConfigured = ((_dt.getNumericValueU8(objToRead.Value) == (byte)9) ? false : true);
                }
                else
                {
                    _isCommutationSensorConfigured = false;
                }

            }
            catch
            {
                _isCommutationSensorConfigured = false;
            }

            List<ECommandSourcesManaged> supportedSources = null;
            try
            {
                supportedSources = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cDriveCapabilities.SupportedCommandSources;
            }
            catch
            {
                supportedSources = null;
            }

            // When the capabilities cannot be read, every command source in the enum is assumed to
            // be supported.
            if (supportedSources == null)
            {
                supportedSources = new List<ECommandSourcesManaged>();
                foreach (ECommandSourcesManaged action in Enum.GetValues(typeof(ECommandSourcesManaged)))
                {
                    supportedSources.Add(action);
                }
            }

            _motionModeValues = new ObservableCollection<MotionModes>();
            {
                List<EDriveModesManaged> supportedDriveModes;

                try
                {
                    supportedDriveModes = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cDriveCapabilities.SupportedDriveModes;
                }
                catch
                {
                    supportedDriveModes = null;
                }

                // The same fallback applies to drive modes: every mode in the enum is assumed
                // supported. This fallback list is what ends up in _supportedOperationModes.
                if (supportedDriveModes == null)
                {
                    supportedDriveModes = new List<EDriveModesManaged>();
                    foreach (EDriveModesManaged action in Enum.GetValues(typeof(EDriveModesManaged)))
                    {
                        supportedDriveModes.Add(action);
                    }
                }

                // Iterating the enum instead of the supported list makes the order of the offered
                // modes follow the enum declaration, whatever order the device reports.
                foreach (EDriveModesManaged action in Enum.GetValues(typeof(EDriveModesManaged)))
                {
                    if (supportedDriveModes.Contains(action))
                    {
                        switch (action)
                        {
                            case EDriveModesManaged.InterpolatedPosition:
                            case EDriveModesManaged.CyclicSyncPosition:
                                // These drive modes never become a selectable motion mode on their
                                // own. CyclicSyncPosition is still used below as a condition for the
                                // oscillation test.
                                continue;

                            case EDriveModesManaged.Homing:
                                _motionModeValues.Add(MotionModes.Homing);
                                break;

                            case EDriveModesManaged.OpenLoopVector:
                                // Torque command and voltage command both map to
                                // CurrentLoopAutotuning, and the Contains check keeps it from
                                // being listed twice when both are supported.
                                if (!_motionModeValues.Contains(MotionModes.OpenLoop))
                                {
                                    _motionModeValues.Add(MotionModes.OpenLoop);
                                }
                                break;

                            case EDriveModesManaged.OpenLoopScalar:
                                // Voltage command adds autotuning unless the motor is brushless
                                // without a configured commutation sensor. For example, a
                                // brushless motor whose sensor object reads 9 gets no autotuning
                                // from this case. It can still get autotuning from the torque
                                // command case.
                                if (!(_isBrushlessMotorType && !_isCommutationSensorConfigured) && !_motionModeValues.Contains(MotionModes.OpenLoop))
                                {
                                    _motionModeValues.Add(MotionModes.OpenLoop);
                                }
                                break;

                            case EDriveModesManaged.ProfilePosition:
                                _motionModeValues.Add(MotionModes.Position);
                                break;

                            case EDriveModesManaged.ProfileTorque:
                                // This switch uses the motor type from ConfigHelper settings, not
                                // the motorType read from the network above, so the two sources
                                // can disagree.
                                switch (_myMC.ConfigHelper.MotorSettings.MotorType)
                                {
                                    default:
                                        _motionModeValues.Add(MotionModes.Torque);
                                        break;
                                }
                                break;

                            case EDriveModesManaged.ProfileVelocity:
                                _motionModeValues.Add(MotionModes.Velocity);
                                break;

                            default:
                                continue;
                        }
                    }
                }

                // The oscillation test is appended last and needs profile position,
                // CyclicSyncPosition, the internal generator command source and _canUseMacros. When both
                // capability reads fell back to full enum lists, only _canUseMacros decides.
                if ((supportedDriveModes.Contains(EDriveModesManaged.ProfilePosition)) &&
                     (supportedDriveModes.Contains(EDriveModesManaged.CyclicSyncPosition)) &&
                     (supportedSources.Contains(ECommandSourcesManaged.InternalGenerator)) && _canUseMacros)
                {
                    _motionModeValues.Add(MotionModes.Oscillation);
                }

                _supportedOperationModes = supportedDriveModes;
            }
        }

        /// <summary>
        /// Offers a single oscillation shape and selects it by setting the backing field directly,
        /// so no property change is raised here.
        /// </summary>
        private void createOscillationModeList()
        {
            _oscillationModeValues = new ObservableCollection<string>();
            _oscillationModeValues.Add("Sinusoidal");

            _oscillationMode = _oscillationModeValues.ElementAt(0);
        }

        /// <summary>
        /// Reuses the existing collection by clearing it, so anything already bound to it sees the
        /// new rows in the same instance. Every row starts in the false state, keyed by its status
        /// bit number as a string.
        /// </summary>
        private void createMotionStatusValues(MotionModes motionMode)
        {

            if (_statusValues == null)
            {
                _statusValues = new ObservableCollection<MotionStatusInfo>();
            }
            else
            {
                _statusValues.Clear();
            }


            switch (motionMode)
            {
                case MotionModes.Position:
                    _statusValues.Add(new MotionStatusInfo("10", "Target position reached", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("11", "Internal limit", false, MotionStatusInfo.MotionStatusInfoMeaning.Warning));
                    _statusValues.Add(new MotionStatusInfo("12", "Moving to new position", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("13", "Following error", false, MotionStatusInfo.MotionStatusInfoMeaning.Error));
                    break;

                case MotionModes.Velocity:
                    _statusValues.Add(new MotionStatusInfo("10", "Target velocity reached", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("11", "Internal limit", false, MotionStatusInfo.MotionStatusInfoMeaning.Warning));
                    _statusValues.Add(new MotionStatusInfo("12", "Motor moving", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    break;


                case MotionModes.Current:
                    _statusValues.Add(new MotionStatusInfo("10", "Target force reached", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("11", "Internal limit", false, MotionStatusInfo.MotionStatusInfoMeaning.Warning));
                    break;

                case MotionModes.Torque:
                    _statusValues.Add(new MotionStatusInfo("10", "Target torque reached", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("11", "Internal limit", false, MotionStatusInfo.MotionStatusInfoMeaning.Warning));
                    break;

                case MotionModes.Homing:
                    _statusValues.Add(new MotionStatusInfo("10", "Target position reached", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("11", "Internal limit", false, MotionStatusInfo.MotionStatusInfoMeaning.Warning));
                    _statusValues.Add(new MotionStatusInfo("12", "Homing attained", false, MotionStatusInfo.MotionStatusInfoMeaning.Achieved));
                    _statusValues.Add(new MotionStatusInfo("13", "Homing error", false, MotionStatusInfo.MotionStatusInfoMeaning.Error));
                    break;
                // The oscillation test shows only the following error bit, as an error.
                case MotionModes.Oscillation:
                    _statusValues.Add(new MotionStatusInfo("13", "Following error", false, MotionStatusInfo.MotionStatusInfoMeaning.Error));
                    break;

                // Current loop autotuning leaves the list empty, so no status rows are shown.
                case MotionModes.OpenLoop:
                    break;

                default:
                    // Any mode without a case here throws. A new MotionModes value added to the
                    // mode list also needs a case here.
                    throw new Exception("MotionViewModel.createMotionStatusValues: Error in motion mode: " + motionMode);
            }

            // Notifications go out only after the list is rebuilt, so the dependent visibility,
            // text and background properties are re-read against the new rows.
            OnPropertyChanged("StatusInfo");
            OnPropertiesChangedMotionStatusInfoVisibility();
            OnPropertiesChangedMotionStatusInfoText();
            OnPropertiesChangedMotionStatusInfoBackground();
        }

        /// <summary>
        /// Looks up the loop tuning objects by index and subindex and stores them in fields. A
        /// lookup that finds nothing leaves its field null, and initLoopValues checks for that.
        /// </summary>
        private void GetLoopObjects()
        {
            /* Position loop */
            pos_proportional_gain = _myMC.getObjectByIndex("0x2500", "0x01");
            pos_integral_gain = _myMC.getObjectByIndex("0x2500", "0x02");
            pos_derivative_gain = _myMC.getObjectByIndex("0x2500", "0x03");
            pos_integral_aw = _myMC.getObjectByIndex("0x2500", "0x04");
            pos_velocity_ff = _myMC.getObjectByIndex("0x2500", "0x05");
            pos_acceleration_ff = _myMC.getObjectByIndex("0x2500", "0x06");
            pos_integral_limit = _myMC.getObjectByIndex("0x2500", "0x07");

            /* Velocity loop */
            vel_proportional_gain = _myMC.getObjectByIndex("0x2501", "0x01");
            vel_integral_gain = _myMC.getObjectByIndex("0x2501", "0x02");
            vel_derivative_gain = _myMC.getObjectByIndex("0x2501", "0x03");
            vel_integral_aw = _myMC.getObjectByIndex("0x2501", "0x04");
            acceleration_ff = _myMC.getObjectByIndex("0x2501", "0x05");
            vel_integral_limit = _myMC.getObjectByIndex("0x2501", "0x06");
            cutoff_freq = _myMC.getObjectByIndex("0x2504", "0x02");
            enable_filter = _myMC.getObjectByIndex("0x2504", "0x01");
            // Raised right after the filter objects are looked up, so the filter visibility is
            // re-evaluated against the new objects.
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");

            /* Current loop */
            tq_proportional_loop = _myMC.getObjectByIndex("0x2503", "0x01");
            tq_proportional_loop2 = _myMC.getObjectByIndex("0x2502", "0x01");
            tq_integral_loop = _myMC.getObjectByIndex("0x2503", "0x02");
            tq_integral_loop2 = _myMC.getObjectByIndex("0x2502", "0x02");
            constant_scaling = _myMC.getObjectByIndex("0x2503", "0x03");
            constant_scaling2 = _myMC.getObjectByIndex("0x2502", "0x03");
        }

        /// <summary>
        /// Must run after GetLoopObjects, which it calls first. Each displayed property is set from
        /// the object's Value and paired with a synched string taken from SyncValue. A missing
        /// object sets both to "0".
        /// </summary>
        private void initLoopValues()
        {
            try
            {
                GetLoopObjects();

                /* Check brushless and a error in position register */
                MCObject velocityLoopConfig = _myMC.getObjectByIndex("0x2507", "0x05");
                // _bIsLoopsPosition is only ever set to true here, on a byte of 0xFF. Any other
                // value, or a missing object, leaves its previous value unchanged.
                if (velocityLoopConfig != null)
                {
                    byte u8VelocityLoopConfig = _dt.getNumericValueU8(velocityLoopConfig.Value);
                    if (u8VelocityLoopConfig == 0xFF)
                        _bIsLoopsPosition = true;
                }

                if (pos_proportional_gain != null)
                {
                    // Position loop values are decoded as unsigned 32-bit numbers and shown as
                    // decimal strings.
                    PositionProportionalGain = _dt.getNumericValueU32(pos_proportional_gain.Value).ToString();
                    _sPositionProportionalGainSynched = _dt.getNumericValueU32(pos_proportional_gain.SyncValue).ToString();
                }
                else
                {
                    PositionProportionalGain = "0";
                    _sPositionProportionalGainSynched = "0";
                }

                if (pos_integral_gain != null)
                {
                    PositionIntegralGain = _dt.getNumericValueU32(pos_integral_gain.Value).ToString();
                    _sPositionIntegralGainSynched = _dt.getNumericValueU32(pos_integral_gain.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralGain = "0";
                    _sPositionIntegralGainSynched = "0";
                }

                if (pos_derivative_gain != null)
                {
                    PositionDerivativeGain = _dt.getNumericValueU32(pos_derivative_gain.Value).ToString();
                    _sPositionDerivativeGainSynched = _dt.getNumericValueU32(pos_derivative_gain.SyncValue).ToString();
                }
                else
                {
                    PositionDerivativeGain = "0";
                    _sPositionDerivativeGainSynched = "0";
                }

                if (pos_integral_aw != null)
                {
                    PositionIntegralAWGain = _dt.getNumericValueU32(pos_integral_aw.Value).ToString();
                    _sPositionIntegralAWGainSynched = _dt.getNumericValueU32(pos_integral_aw.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralAWGain = "0";
                    _sPositionIntegralAWGainSynched = "0";
                }

                if (pos_velocity_ff != null)
                {
                    PositionVelocityFFGain = _dt.getNumericValueU32(pos_velocity_ff.Value).ToString();
                    _sPositionVelocityFFGainSynched = _dt.getNumericValueU32(pos_velocity_ff.SyncValue).ToString();
                }
                else
                {
                    PositionVelocityFFGain = "0";
                    _sPositionVelocityFFGainSynched = "0";
                }

                if (pos_acceleration_ff != null)
                {
                    PositionAccelerationFFGain = _dt.getNumericValueU32(pos_acceleration_ff.Value).ToString();
                    _sPositionAccelerationFFGainSynched = _dt.getNumericValueU32(pos_acceleration_ff.SyncValue).ToString();
                }
                else
                {
                    PositionAccelerationFFGain = "0";
                    _sPositionAccelerationFFGainSynched = "0";
                }

                if (pos_integral_limit != null)
                {
                    PositionIntegralLimit = _dt.getNumericValueU32(pos_integral_limit.Value).ToString();
                    _sPositionIntegralLimitSynched = _dt.getNumericValueU32(pos_integral_limit.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralLimit = "0";
                    _sPositionIntegralLimitSynched = "0";
                }

                if (vel_proportional_gain != null)
                {
                    VelocityProportionalGain = _dt.getNumericValueU32(vel_proportional_gain.Value).ToString();
                    _sVelocityProportionalGainSynched = _dt.getNumericValueU32(vel_proportional_gain.SyncValue).ToString();
                }
                else
                {
                    VelocityProportionalGain = "0";
                    _sVelocityProportionalGainSynched = "0";
                }

                if (vel_integral_gain != null)
                {
                    VelocityIntegralGain = _dt.getNumericValueU32(vel_integral_gain.Value).ToString();
                    _sVelocityIntegralGainSynched = _dt.getNumericValueU32(vel_integral_gain.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralGain = "0";
                    _sVelocityIntegralGainSynched = "0";
                }

                if (vel_derivative_gain != null)
                {
                    VelocityDerivativeGain = _dt.getNumericValueU32(vel_derivative_gain.Value).ToString();
                    _sVelocityDerivativeGainSynched = _dt.getNumericValueU32(vel_derivative_gain.SyncValue).ToString();
                }
                else
                {
                    VelocityDerivativeGain = "0";
                    _sVelocityDerivativeGainSynched = "0";
                }

                if (vel_integral_aw != null)
                {
                    VelocityIntegralAWGain = _dt.getNumericValueU32(vel_integral_aw.Value).ToString();
                    _sVelocityIntegralAWGainSynched = _dt.getNumericValueU32(vel_integral_aw.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralAWGain = "0";
                    _sVelocityIntegralAWGainSynched = "0";
                }

                if (acceleration_ff != null)
                {
                    VelocityAccelerationFFGain = _dt.getNumericValueU32(acceleration_ff.Value).ToString();
                    _sVelocityAccelerationFFGainSynched = _dt.getNumericValueU32(acceleration_ff.SyncValue).ToString();
                }
                else
                {
                    VelocityAccelerationFFGain = "0";
                    _sVelocityAccelerationFFGainSynched = "0";
                }

                if (vel_integral_limit != null)
                {
                    VelocityIntegralLimit = _dt.getNumericValueU32(vel_integral_limit.Value).ToString();
                    _sVelocityIntegralLimitSynched = _dt.getNumericValueU32(vel_integral_limit.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralLimit = "0";
                    _sVelocityIntegralLimitSynched = "0";
                }

                if (cutoff_freq != null)
                {
                    // The cut-off frequency is decoded as 16 bits, unlike the 32-bit position and
                    // velocity gains above.
                    VelocityCutOffFrequency = _dt.getNumericValueU16(cutoff_freq.Value).ToString();
                    _sVelocityCutOffFrequencySynched = _dt.getNumericValueU16(cutoff_freq.SyncValue).ToString();
                }
                else
                {
                    VelocityCutOffFrequency = "0";
                    _sVelocityCutOffFrequencySynched = "0";
                }

                if (enable_filter != null)
                {
                    // Any nonzero byte counts as enabled. For example, a value of 2 sets both the
                    // property and its synched flag to true.
                    byte enable = _dt.getNumericValueU8(enable_filter.Value);

                    if (enable == 0)
                    {
                        VelocityFilterEnabled = false;
                        _bVelocityFilterEnabledSynched = false;
                    }
                    else
                    {
                        VelocityFilterEnabled = true;
                        _bVelocityFilterEnabledSynched = true;
                    }
                }
                else
                {
                    VelocityFilterEnabled = false;
                    _bVelocityFilterEnabledSynched = false;
                }

                if (tq_proportional_loop != null)
                {
                    // Current loop gains are decoded as 16 bits and the scaling below as 8 bits.
                    // Only the objects from the first current-loop index are shown; those fetched
                    // into the fields ending in 2 are not read here.
                    TorqueProportionalGain = _dt.getNumericValueU16(tq_proportional_loop.Value).ToString();
                    _sTorqueProportionalGainSynched = _dt.getNumericValueU16(tq_proportional_loop.SyncValue).ToString();
                }
                else
                {
                    TorqueProportionalGain = "0";
                    _sTorqueProportionalGainSynched = "0";
                }

                if (tq_integral_loop != null)
                {
                    TorqueIntegralGain = _dt.getNumericValueU16(tq_integral_loop.Value).ToString();
                    _sTorqueIntegralGainSynched = _dt.getNumericValueU16(tq_integral_loop.SyncValue).ToString();
                }
                else
                {
                    TorqueIntegralGain = "0";
                    _sTorqueIntegralGainSynched = "0";
                }

                if (constant_scaling != null)
                {
                    TorqueConstantScaling = _dt.getNumericValueU8(constant_scaling.Value).ToString();
                    _sTorqueConstantScalingSynched = _dt.getNumericValueU8(constant_scaling.SyncValue).ToString();
                }
                else
                {
                    TorqueConstantScaling = "0";
                    _sTorqueConstantScalingSynched = "0";
                }

            }
            catch (Exception)
            {
                // Any failure while reading, including a decode error, is replaced by this generic
                // exception. The original exception type and message are dropped, and properties
                // already assigned keep their new values.
                throw new Exception("Error in initLoopValues");
            }

        }
        #endregion
    }
}

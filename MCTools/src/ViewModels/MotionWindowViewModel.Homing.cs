/*
 * Reads the drive's homing objects, shows them in user units, writes edited values back with
 * confirmed writes, and runs a homing move on a BackgroundWorker. initHomingValues fills the
 * properties from the device and keeps the object instances in fields; setUserHomingValues later
 * edits and writes those same instances, so it depends on the read having run first. The chosen
 * method label drives setHomingImageAndFieldVisibility, and those visibilities decide which
 * method-specific fields are written. HomingWorkerDoWork writes the settings, starts the move,
 * then polls the position about every 50 ms until a completion flag is set or the run is
 * cancelled. HomingWorkerWorkCompleted stops the status-word polling worker and restores the idle
 * button layout.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using MCTools.Models;
using MCManager.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCManager.Views;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        private void WorkerTrajectoryCalcWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// Removes the oldest points, always taking index 0, from the first two channels.
        /// Dispatcher.Invoke runs this synchronously on the UI thread, so the caller waits until
        /// the removal is done. It needs _channels to hold at least two entries.
        /// </summary>
        private void RemovePreviousChartPoints(int numberOfPointsToRemoveFromChannel1, int numberOfPointsToRemoveFromChannel2)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                (Action)(() =>
                                                {
                                                    for (int i = 0; i < numberOfPointsToRemoveFromChannel1; i++)
                                                    {
                                                        // The count guard turns an oversized request into a
                                                        // partial one: asking for 10 points on a channel
                                                        // with 3 removes those 3, and the remaining passes
                                                        // do nothing instead of throwing.
                                                        if (_channels[0].ChartPoints.Count > 0)
                                                            _channels[0].ChartPoints.RemoveAt(0);
                                                    }

                                                    for (int i = 0; i < (numberOfPointsToRemoveFromChannel2); i++)
                                                    {
                                                        if (_channels[1].ChartPoints.Count > 0)
                                                            _channels[1].ChartPoints.RemoveAt(0);
                                                    }
                                                }));
        }

        /// <summary>
        /// Reads each homing object, converts it from native units to user units when _units is
        /// present, and assigns the matching view model property. An object that comes back null
        /// leaves its property as it was. The first exception from a read, parse or conversion
        /// skips every later step, including setting Initialized, and is reported to the user
        /// rather than rethrown.
        /// </summary>
        private void initHomingValues()
        {
            try
            {
                //Get models for read data
                _homing = _myMC.ConfigHelper.HomingSettings;
                _motor = _myMC.ConfigHelper.MotorSettings;
                _units = _myMC.ConfigHelper.UnitsSettings;

                // Called here, before any of the NativeToUser conversions in this method.
                _myMC.UnitsConverter.calculateResolution();

                //Read objects from device
                _homing_method = _myMC.getObjectByIndex("0x6098", "0x00");
                // These fields hold the instances that setUserHomingValues later changes and
                // writes. If one comes back null, the matching write there throws and is reported
                // as a failed settings write.
                _homing_acceleration = _myMC.getObjectByIndex("0x609a", "0x00");
                _home_offset = _myMC.getObjectByIndex("0x607c", "0x00");
                // The timeout and the torque limit come from the same object index (0x2102) and
                // differ only by subindex. The switch-search and index-search speeds share 0x6099
                // in the same way.
                _homing_timeout = _myMC.getObjectByIndex("0x2102", COMMUTATION_SENSOR_SUBINDEX);
                _torque_limit = _myMC.getObjectByIndex("0x2102", "0x02");
                _motor_rated_torque = _myMC.getObjectByIndex("0x6076", "0x00");
                _speed_switch_search = _myMC.getObjectByIndex("0x6099", COMMUTATION_SENSOR_SUBINDEX);
                _speed_index_search = _myMC.getObjectByIndex("0x6099", "0x02");

                //Set model properties with the values read from the device
                if (_homing_method != null)
                {
                    // The method is read as a signed 8-bit value because the supported codes
                    // include -8 to -1. A code with no label, such as 0 or 7, makes
                    // getHomingMethodFromValue throw, which lands in the catch below and leaves
                    // every later value unread.
                    SByte method = _dt.getNumericValue8(_homing_method.Value);
                    HomingMethod = getHomingMethodFromValue(method);
                }

                if (_homing_acceleration != null)
                {
                    uint acceleration = _dt.getNumericValueU32(_homing_acceleration.Value);
                    // With no units settings the raw native value is shown unchanged. For example,
                    // a device acceleration of 1000 is displayed as 1000.
                    if (_units != null)
                    {
                        HomingAcceleration = _myMC.UnitsConverter.accelerationNativeToUser(acceleration, AccelerationUnits);
                    }
                    else
                        HomingAcceleration = acceleration;
                }

                if (_home_offset != null)
                {
                    int offset = _dt.getNumericValue32(_home_offset.Value);
                    if (_units != null)
                    {
                        HomingOffset = _myMC.UnitsConverter.positionNativeToUser(offset, PositionUnits);
                    }
                    else
                        HomingOffset = offset;
                }

                if (_homing_timeout != null)
                {
                    // The timeout gets no unit conversion. It is shown as the decimal text of the
                    // raw 16-bit value, and setUserHomingValues parses that text back with
                    // getNumericValueU16.
                    UInt16 timeout = _dt.getNumericValueU16(_homing_timeout.Value);
                    HomingTimeout = timeout.ToString();
                }

                if (_torque_limit != null)
                {
                    UInt16 torque_limit = _dt.getNumericValueU16(_torque_limit.Value);
                    // The 16-bit raw value is widened to double so the torque conversion can
                    // return a fractional user value. TorqueLimit is a string, so it shows the
                    // double's default ToString text.
                    double torque = (double) torque_limit;
                    if (_units != null)
                    {
                        torque = _myMC.UnitsConverter.torqueNativeToUser(torque, TorqueUnits);
                    }
                    TorqueLimit = torque.ToString();
                }

                if (_speed_switch_search != null)
                {
                    uint speedSwitchSearch = _dt.getNumericValueU32(_speed_switch_search.Value);
                    if (_units != null)
                    {
                        SpeedSwitchSearch = _myMC.UnitsConverter.velocityNativeToUser(speedSwitchSearch, VelocityUnits);
                    }
                    else
                        SpeedSwitchSearch = speedSwitchSearch;
                }

                if (_speed_index_search != null)
                {
                    uint speedIndexSearch = _dt.getNumericValueU32(_speed_index_search.Value);
                    if (_units != null)
                    {
                        SpeedIndexSearch = _myMC.UnitsConverter.velocityNativeToUser(speedIndexSearch, VelocityUnits);
                    }
                    else
                        SpeedIndexSearch = speedIndexSearch;
                }

                //Confirm that the data have been loaded
                _myMC.ConfigHelper.HomingSettings.Initialized = true;
                // Initialized is reached only when every read and conversion above has succeeded.
                OnPropertyChanged("HomingSettings");
            }
            catch (System.Exception)
            {
                // The failure is shown to the user and not rethrown, so the caller carries on with
                // whatever properties had been set before the exception.
                ShowError("Error found", "Unable to get Homing values");
            }
        }

        /// <summary>
        /// Converts each user value back to native units and sends it with a confirmed write, in a
        /// fixed order: method, acceleration, offset, timeout, then the three method-specific
        /// fields. The first failure stops the sequence. Objects written before it keep their new
        /// values on the device; later ones keep their old values. Every failure, including a null
        /// object field, comes out as one exception with a fixed message.
        /// </summary>
        private void setUserHomingValues()
        {
            try
            {
                //Set values and send to the device
                _homing_method.Value = getValueFromHomingMethod(_homing.HomingMethod).ToString();
                // The label in _homing.HomingMethod is turned back into its code and stored as
                // text on _homing_method. HomingWorkerDoWork later parses that same stored text to
                // test for code 35.
                MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(_homing_method);
                // A rejected write becomes an exception so that every failure leaves through the
                // single catch at the end of this method.
                if (res.ErrorFound)
                    throw new System.Exception();

                double value = _homing.HomingAcceleration;
                if (_units != null)
                {
                    var val = _myMC.UnitsConverter.accelerationUserToNative(value, AccelerationUnits);
                    // The converted value is rounded to whole native units and then passed through
                    // checkBoundaries with the object's DataType. Math.Round with no mode rounds
                    // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    value = _dt.checkBoundaries(Math.Round(val), _homing_acceleration.DataType);
                }
                else
                    value = Math.Round(value);

                _homing_acceleration.Value = value.ToString();
                res = _myMC.writeMCObjectToNetworkConfirmed(_homing_acceleration);
                if (res.ErrorFound)
                    throw new System.Exception();

                double offset = _homing.HomingOffset;
                if (_units != null)
                {
                    var off = _myMC.UnitsConverter.positionUserToNative(offset, PositionUnits);
                    // The offset keeps its sign and is only rounded, for example -12.6 becomes
                    // -13.
                    offset = Math.Round(off);
                }
                else
                    offset = Math.Round(offset);

                _home_offset.Value = offset.ToString();
                res = _myMC.writeMCObjectToNetworkConfirmed(_home_offset);
                if (res.ErrorFound)
                    throw new System.Exception();

                // The timeout text is parsed straight back to 16 bits. No unit conversion applies,
                // which matches how initHomingValues displayed it.
                UInt16 timeoutU16 = _dt.getNumericValueU16(_homing.HomingTimeout);
                _homing_timeout.Value = timeoutU16.ToString();
                res = _myMC.writeMCObjectToNetworkConfirmed(_homing_timeout);
                if (res.ErrorFound)
                    throw new System.Exception();

                // Fields collapsed by setHomingImageAndFieldVisibility are skipped here, so the
                // device keeps whatever value it already held for them. For "[17] Negative limit
                // switch", only the switch-search speed of these three is written.
                if (TorqueLimitVisibility.CompareTo(Visibility.Visible) == 0)
                {
                    // TorqueLimit is held as text, so it is parsed to a double before the
                    // user-to-native conversion.
                    var torque = _dt.getNumericValueDouble(_homing.TorqueLimit);
                    if (_units != null)
                    {
                        var value2 = _myMC.UnitsConverter.torqueUserToNative(torque, TorqueUnits);
                        _torque_limit.Value = _dt.checkBoundaries(Math.Round(value2), _torque_limit.DataType).ToString();
                    }
                    else
                        _torque_limit.Value = Math.Round(torque).ToString();

                    res = _myMC.writeMCObjectToNetworkConfirmed(_torque_limit);
                    if (res.ErrorFound)
                        throw new System.Exception();
                }

                // For "[33] Negative index pulse", "[34] Positive index pulse" and "[35] Current
                // position" this block is skipped.
                if (SpeedSwitchSearchVisibility.CompareTo(Visibility.Visible) == 0)
                {
                    var sw_search = _homing.SpeedSwitchSearch;
                    if (_units != null)
                    {
                        var value2 = _myMC.UnitsConverter.velocityUserToNative(sw_search, VelocityUnits);
                        sw_search = _dt.checkBoundaries(Math.Round(value2), _speed_switch_search.DataType);
                    }
                    else
                        sw_search = Math.Round(sw_search);

                    _speed_switch_search.Value = sw_search.ToString();
                    res = _myMC.writeMCObjectToNetworkConfirmed(_speed_switch_search);
                    if (res.ErrorFound)
                        throw new System.Exception();
                }

                // Skipped for -4, -3, 17 to 22 and 35, whose layouts collapse the index-search
                // field.
                if (SpeedIndexSearchVisibility.CompareTo(Visibility.Visible) == 0)
                {
                    var index_search = _homing.SpeedIndexSearch;
                    if (_units != null)
                    {
                        var value2 = _myMC.UnitsConverter.velocityUserToNative(index_search, VelocityUnits);
                        index_search = _dt.checkBoundaries(Math.Round(value2), _speed_index_search.DataType);
                    }
                    else
                        index_search = Math.Round(index_search);

                    _speed_index_search.Value = index_search.ToString();
                    res = _myMC.writeMCObjectToNetworkConfirmed(_speed_index_search);
                    if (res.ErrorFound)
                        throw new System.Exception();
                }
            }
            catch (System.Exception)
            {
                // The inner exception's message is dropped. The error dialog in HomingWorkerDoWork
                // shows only this fixed text.
                throw new System.Exception("Unable to set user Homing Values");
            }
        }

        /// <summary>
        /// Maps a device code to the label used as the homing method value. Every label, including
        /// its bracketed prefix, must match the cases in getValueFromHomingMethod and
        /// setHomingImageAndFieldVisibility character for character, because all three switch on
        /// the same strings. Any code not listed throws.
        /// </summary>
        private string getHomingMethodFromValue(SByte value)
        {
            SByte temp = value;
            switch (temp)
            {
                case -8:
                    return "[-8] Positive following error";
                case -7:
                    return "[-7] Negative following error";
                case -6:
                    return "[-6] Negative following error and index pulse";
                case -5:
                    return "[-5] Negative following error and index pulse";
                case -4:
                    return "[-4] Positive mechanical limit";
                case -3:
                    return "[-3] Negative mechanical limit";
                case -2:
                    return "[-2] Positive mechanical limit and index pulse";
                case -1:
                    return "[-1] Negative mechanical limit and index pulse";
                case 1:
                    return "[1] Negative limit switch and index pulse";
                case 2:
                    return "[2] Positive limit switch and index pulse";
                case 3:
                    return "[3] Positive home switch and index pulse";
                case 4:
                    return "[4] Positive home switch and index pulse";
                case 5:
                    return "[5] Negative home switch and index pulse";
                case 6:
                    return "[6] Negative home switch and index pulse";
                case 17:
                    return "[17] Negative limit switch";
                case 18:
                    return "[18] Positive limit switch";
                case 19:
                    return "[19] Positive home switch";
                case 20:
                    return "[20] Positive home switch";
                case 21:
                    return "[21] Negative home switch";
                case 22:
                    return "[22] Negative home switch";
                case 33:
                    return "[33] Negative index pulse";
                case 34:
                    return "[34] Positive index pulse";
                case 35:
                    return "[35] Current position";
                default:
                    throw new System.Exception("HomingSettingsViewModel.getHomingMethodFromValue: Homing method not supported->" + value.ToString());
            }
        }

        /// <summary>
        /// This is the exact reverse of getHomingMethodFromValue, using a case-sensitive string
        /// match. For example, "[20] Positive home switch" returns 20. Any other text, null
        /// included, falls to the default and throws.
        /// </summary>
        private SByte getValueFromHomingMethod(string homing)
        {
            string temp = homing;
            switch (temp)
            {
                case "[-8] Positive following error":
                    return -8;
                case "[-7] Negative following error":
                    return -7;
                case "[-6] Negative following error and index pulse":
                    return -6;
                case "[-5] Negative following error and index pulse":
                    return -5;
                case "[-4] Positive mechanical limit":
                    return -4;
                case "[-3] Negative mechanical limit":
                    return -3;
                case "[-2] Positive mechanical limit and index pulse":
                    return -2;
                case "[-1] Negative mechanical limit and index pulse":
                    return -1;
                case "[1] Negative limit switch and index pulse":
                    return 1;
                case "[2] Positive limit switch and index pulse":
                    return 2;
                case "[3] Positive home switch and index pulse":
                    return 3;
                case "[4] Positive home switch and index pulse":
                    return 4;
                case "[5] Negative home switch and index pulse":
                    return 5;
                case "[6] Negative home switch and index pulse":
                    return 6;
                case "[17] Negative limit switch":
                    return 17;
                case "[18] Positive limit switch":
                    return 18;
                case "[19] Positive home switch":
                    return 19;
                case "[20] Positive home switch":
                    return 20;
                case "[21] Negative home switch":
                    return 21;
                case "[22] Negative home switch":
                    return 22;
                case "[33] Negative index pulse":
                    return 33;
                case "[34] Positive index pulse":
                    return 34;
                case "[35] Current position":
                    return 35;
                default:
                    throw new System.Exception("HomingSettingsViewModel.getHomingMethodFromValue: Homing method not supported->" + homing);
            }
        }

        /// <summary>
        /// Chooses the picture path and decides which method-specific fields are visible for the
        /// chosen label. The picture path follows the pattern
        /// "../Resources/homing_&lt;code&gt;.png". These visibilities are read again by
        /// setUserHomingValues to decide which of torque limit, switch-search speed and
        /// index-search speed get written.
        /// </summary>
        private void setHomingImageAndFieldVisibility(string homing_method)
        {
            string temp = homing_method;
            switch (temp)
            {
                case "[-8] Positive following error":
                    HomingImage = "../Resources/homing_-8.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[-7] Negative following error":
                    HomingImage = "../Resources/homing_-7.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[-6] Negative following error and index pulse":
                    HomingImage = "../Resources/homing_-6.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[-5] Negative following error and index pulse":
                    HomingImage = "../Resources/homing_-5.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[-4] Positive mechanical limit":
                    HomingImage = "../Resources/homing_-4.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[-3] Negative mechanical limit":
                    HomingImage = "../Resources/homing_-3.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[-2] Positive mechanical limit and index pulse":
                    HomingImage = "../Resources/homing_-2.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[-1] Negative mechanical limit and index pulse":
                    HomingImage = "../Resources/homing_-1.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[1] Negative limit switch and index pulse":
                    HomingImage = "../Resources/homing_1.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[2] Positive limit switch and index pulse":
                    HomingImage = "../Resources/homing_2.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Visible;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[3] Positive home switch and index pulse":
                    HomingImage = "../Resources/homing_3.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[4] Positive home switch and index pulse":
                    HomingImage = "../Resources/homing_4.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[5] Negative home switch and index pulse":
                    HomingImage = "../Resources/homing_5.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[6] Negative home switch and index pulse":
                    HomingImage = "../Resources/homing_6.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[17] Negative limit switch":
                    HomingImage = "../Resources/homing_17.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[18] Positive limit switch":
                    HomingImage = "../Resources/homing_18.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[19] Positive home switch":
                    HomingImage = "../Resources/homing_19.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[20] Positive home switch":
                    HomingImage = "../Resources/homing_20.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[21] Negative home switch":
                    HomingImage = "../Resources/homing_21.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[22] Negative home switch":
                    HomingImage = "../Resources/homing_22.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Visible;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                case "[33] Negative index pulse":
                    HomingImage = "../Resources/homing_33.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Collapsed;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                case "[34] Positive index pulse":
                    HomingImage = "../Resources/homing_34.png";
                    MethodSpecificVisibility = Visibility.Visible;
                    SpeedSwitchSearchVisibility = Visibility.Collapsed;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Visible;
                    break;
                // Code 35 collapses every method-specific field, so only the method, acceleration,
                // offset and timeout are written for it.
                case "[35] Current position":
                    HomingImage = "../Resources/homing_35.png";
                    MethodSpecificVisibility = Visibility.Collapsed;
                    SpeedSwitchSearchVisibility = Visibility.Collapsed;
                    TorqueLimitVisibility = Visibility.Collapsed;
                    SpeedIndexSearchVisibility = Visibility.Collapsed;
                    break;
                // An unknown label changes nothing, so the image and visibilities from the
                // previously chosen method stay in place.
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the idle layout: start and go-home enabled, stop disabled, and cyclic enabled only
        /// when IsBackAndForward is set. HomingWorkerWorkCompleted calls this after every homing
        /// run, however that run ended.
        /// </summary>
        private void initButtonsHoming()
        {
            StartMotionEnabled = true;
            if (IsBackAndForward)
                CyclicEnabled = true;
            else
                CyclicEnabled = false;
            StopMotionEnabled = false;
            GoHomeButtonEnabled = true;
        }

        /// <summary>
        /// Sets the layout while homing runs, the reverse of initButtonsHoming: only Stop stays
        /// enabled.
        /// </summary>
        private void inProgressButtonsHoming()
        {
            StartMotionEnabled = false;
            CyclicEnabled = false;
            StopMotionEnabled = true;
            GoHomeButtonEnabled = false;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It writes the settings, starts the homing move,
        /// polls the position until a completion flag is set or the run is cancelled, then changes
        /// the state machine and shows a final position. Property updates go through
        /// Dispatcher.Invoke because this is not the UI thread. Any exception outside the per-tick
        /// try ends the run and shows its message in an error dialog.
        /// </summary>
        private void HomingWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The worker is used only to check CancellationPending.
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // The object at 0x6064 is fetched once here. Afterwards it is refreshed with
                // readMCObjectFromNetwork on every tick and once more after the loop.
                MCObject actualPosition = _myMC.getObjectByIndex("0x6064", "0x0");
                int temp_pos = _dt.getNumericValue32(actualPosition.Value);
                double position_user = 0;

                // Settings are written before anything else. A failed write throws past the start
                // sequence, so no motion is started, and the dialog shows "Unable to set user
                // Homing Values".
                setUserHomingValues();                                                    

                // This confirmed write of "0" to 0x2430 must succeed before any mode or state
                // change; a rejection aborts the run here.
                MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed("0x2430", "0x0", "0");
                if (result.ErrorFound)
                    throw new Exception();

                // _homing_method.Value is the text stored by setUserHomingValues. For code 35
                // ("[35] Current position") the mode write and the OperationEnabled transition
                // here are skipped.
                if (_dt.getNumericValue8(_homing_method.Value) != bCHomeOnCurrentPosition)
                {
                    result = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "6");
                    if (result.ErrorFound)
                        throw new Exception();
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);
                }

                // UseMacros chooses between running macro "0x3c" and writing object 0x6040
                // directly.
                if (UseMacros)
                {
                    runMacro("0x3c");
                }
                else
                {
                    result = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "6");
                    if (result.ErrorFound)
                        throw new Exception();

                    // Bit 0x0010 is first cleared and then set in two separate writes, so the
                    // device sees that bit go from 0 to 1. Example: value 0x000F gives "0xF" and
                    // then "0x1F"; value 0x001F gives "0xF" and then "0x1F".
                    MCObject cw = _myMC.getObjectByIndex("0x6040", "0x0");
                    UInt16 value;

                    value = _dt.getNumericValueU16(cw.Value);
                    cw.Value = "0x" + ((UInt16)(value & 0xFFEF)).ToString("X");
                    _myMC.writeMCObjectToNetwork(cw);

                    // Parses cw.Value again after the clearing write and sets bit 0x0010 on the
                    // result.
                    value = _dt.getNumericValueU16(cw.Value);
                    cw.Value = "0x" + ((UInt16)(value | 0x0010)).ToString("X");
                    _myMC.writeMCObjectToNetwork(cw);
                }

                MCManager.Models.Timer timer = new MCManager.Models.Timer();
                // prev_time marks the start of the current 50 ms tick. The loop resets it after
                // each tick that does work.
                long prev_time = timer.getTick();
                timer.getTick();
                bool trajectory_complete = false;
                // Apart from an exception outside the per-tick try, the loop ends only when a
                // completion flag is set or cancellation is requested.
                while (!trajectory_complete)
                {
                    // Cancellation is checked on every pass, including the short sleeping ones, so
                    // a CancelAsync is seen within about one tick. e.Cancel records the
                    // cancellation, and control still falls through to the state change and final
                    // read below.
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }

                    long current_time = timer.getTick();
                    double dt = timer.getEllapsedMilliseconds(prev_time, current_time);
                    // Work happens only once more than 50 ms have passed since the last tick.
                    // Shorter passes sleep in the else branch.
                    if (dt > 50)
                    {
                        try
                        {
                            // Any of the three flags ends the loop, but the position below is
                            // still read and shown in this same tick before the loop condition is
                            // checked again. The loop only reads these flags.
                            if (_targetReached)
                            {
                                trajectory_complete = true;
                            }
                            if (_homingAttained)
                            {
                                trajectory_complete = true;
                            }
                            if (_homingError)
                            {
                                trajectory_complete = true;
                            }

                            // Any exception from the read, the conversion or the UI update is
                            // ignored for this tick. prev_time still advances, so the next attempt
                            // comes about 50 ms later.
                            actualPosition = _myMC.readMCObjectFromNetwork(actualPosition);
                            temp_pos = _dt.getNumericValue32(actualPosition.Value);
                            position_user = temp_pos;
                            if (_units != null)
                                position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                            //Update position value
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                    (Action)(() =>
                                                                    {
                                                                        // Shown with two decimals, for example 12.3456
                                                                        // becomes 12.35.
                                                                        ActualPosition = Math.Round(position_user, 2);
                                                                    }));
                        }
                        catch (Exception)
                        {

                        }

                        //Update to the current time
                        prev_time = timer.getTick();
                    }
                    else
                    {
                        // Sleeps only the rest of the tick. For example, dt = 20.4 truncates to 20
                        // and sleeps 30 ms. When dt is exactly 50 the difference is 0, and
                        // Math.Max raises it to 1, so Sleep(0) is never called. dt is at most 50
                        // here, so the unsigned subtraction cannot wrap.
                        uint TimeRemain = (uint)((uint)50 - (uint)dt);
                        Thread.Sleep((int)Math.Max(1, TimeRemain));
                    }
                }

                // Runs after both normal completion and cancellation. A drive already in Fault is
                // left in that state.
                if (_myMC.getCurrentState() != COMMNETAPI.EStateMachineStatusManaged.Fault)
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

                // This final read is outside the per-tick try, so a failure here goes to the outer
                // catch and shows the error dialog.
                actualPosition = _myMC.readMCObjectFromNetwork(actualPosition);
                temp_pos = _dt.getNumericValue32(actualPosition.Value);
                position_user = temp_pos;
                if (_units != null)
                    position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);
                //Last update position value
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                        (Action)(() =>
                                                        {
                                                            ActualPosition = Math.Round(position_user, 2);
                                                        }));
            }
            catch (Exception ex)
            {
                // When the connection is lost, the failure is dropped without a dialog. Invoke
                // blocks until the modal dialog closes, so the worker, and therefore
                // HomingWorkerWorkCompleted, waits for the user.
                if (!_myMC.ConnectionLost)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            // The dialog is owned by Window and opens centred over it.
                            var alert = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                            alert.Owner = Window;
                            alert.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            alert.ShowDialog();
                        }));
                }
            }
        }

        /// <summary>
        /// Runs once HomingWorkerDoWork returns, whether it completed, was cancelled or failed.
        /// CancelAsync only requests that the status-word polling worker stop and does not wait for
        /// it. The watchdog is then disabled and the idle button layout restored.
        /// </summary>
        private void HomingWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation)
            {
                _bWorkerCANopenStatuswordPolling.CancelAsync();
            }

            _myMC.DisableWatchDog();
            initButtonsHoming();
        }
    }
}

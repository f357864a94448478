/*
 * Moves servo loop gains between the view model and the drive, and sets the motion screen's
 * starting state. refreshLoopValues reads each loop object with a confirmed network read. It
 * stores the result in a bindable string property and in a private ...Synched string that holds
 * the drive's stored value. setUserLoopValues sends the bound strings back with confirmed writes,
 * takes each ...Synched field from the reply and raises the matching ...Color property.
 * initAllValues loads motor and unit settings, converts the current position, velocity and torque
 * into the selected units, then calls initLoopValues and LoadMotionConfiguration. All three share
 * the MC object fields, and they use _myMC and _dt without null checks.
 */
using System;
using System.Windows;
using MCManager.Models;
using MCManager.Models.Enums;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        #region Private Functions

        /// <summary>
        /// Fills every loop property and its Synched copy one object at a time, in a fixed order:
        /// position, velocity, cut-off and filter, then torque. A null object reference sets both
        /// strings to "0" (false for the filter flag), so the screen never keeps a value from an
        /// earlier drive for that slot. The conversion width follows the object: 32-bit unsigned
        /// for position and velocity gains, 16-bit for the cut-off and torque gains, and 8-bit for
        /// torque constant scaling.
        /// </summary>
        private void refreshLoopValues()
        {
            // Any failed read raises a bare Exception, and the catch below replaces it with a
            // message naming this method. Properties assigned before the failure keep their new
            // values, and the rest keep whatever they held before.
            try
            {
                if (pos_proportional_gain != null)
                {
                    // A confirmed read returns result.Object with both Value, which the user sees,
                    // and SyncValue, which is kept in the Synched field; ErrorFound aborts the
                    // whole refresh.
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_proportional_gain);
                    if (result.ErrorFound) throw new Exception();
                    
                    // Value and SyncValue go through the same unsigned 32-bit conversion and
                    // ToString, so the shown string and the stored copy share one format.
                    PositionProportionalGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionProportionalGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    // 0.ToString() gives "0", so the shown value and the stored copy match for a
                    // gain whose object is absent.
                    PositionProportionalGain = 0.ToString();
                    _sPositionProportionalGainSynched = 0.ToString();
                }
                    
                
                if (pos_integral_gain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_integral_gain);
                    if (result.ErrorFound) throw new Exception();
                    
                    PositionIntegralGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionIntegralGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralGain = 0.ToString();
                    _sPositionIntegralGainSynched = 0.ToString();
                }

                if (pos_derivative_gain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_derivative_gain);
                    if (result.ErrorFound) throw new Exception();

                    PositionDerivativeGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionDerivativeGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionDerivativeGain = 0.ToString();
                    _sPositionDerivativeGainSynched = 0.ToString();
                }

                if (pos_integral_aw != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_integral_aw);
                    if (result.ErrorFound) throw new Exception();

                    PositionIntegralAWGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionIntegralAWGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralAWGain = 0.ToString();
                    _sPositionIntegralAWGainSynched = 0.ToString();
                }

                if (pos_velocity_ff != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_velocity_ff);
                    if (result.ErrorFound) throw new Exception();

                    PositionVelocityFFGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionVelocityFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionVelocityFFGain = 0.ToString();
                    _sPositionVelocityFFGainSynched = 0.ToString();
                }

                if (pos_acceleration_ff != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_acceleration_ff);
                    if (result.ErrorFound) throw new Exception();

                    PositionAccelerationFFGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionAccelerationFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionAccelerationFFGain = 0.ToString();
                    _sPositionAccelerationFFGainSynched = 0.ToString();
                }

                if (pos_integral_limit != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(pos_integral_limit);
                    if (result.ErrorFound) throw new Exception();

                    PositionIntegralLimit = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sPositionIntegralLimitSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    PositionIntegralLimit = 0.ToString();
                    _sPositionIntegralLimitSynched = 0.ToString();
                }

                // The velocity-loop gains follow the same read pattern as the position block, with
                // the same 32-bit unsigned conversion.
                if (vel_proportional_gain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(vel_proportional_gain);
                    if (result.ErrorFound) throw new Exception();

                    VelocityProportionalGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityProportionalGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityProportionalGain = 0.ToString();
                    _sVelocityProportionalGainSynched = 0.ToString();
                }

                if (vel_integral_gain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(vel_integral_gain);
                    if (result.ErrorFound) throw new Exception();

                    VelocityIntegralGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityIntegralGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralGain = 0.ToString();
                    _sVelocityIntegralGainSynched = 0.ToString();
                }

                if (vel_derivative_gain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(vel_derivative_gain);
                    if (result.ErrorFound) throw new Exception();

                    VelocityDerivativeGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityDerivativeGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityDerivativeGain = 0.ToString();
                    _sVelocityDerivativeGainSynched = 0.ToString();
                }

                if (vel_integral_aw != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(vel_integral_aw);
                    if (result.ErrorFound) throw new Exception();

                    VelocityIntegralAWGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityIntegralAWGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralAWGain = 0.ToString();
                    _sVelocityIntegralAWGainSynched = 0.ToString();
                }

                // The field acceleration_ff, which has no vel_ prefix, feeds
                // VelocityAccelerationFFGain; pos_acceleration_ff above is a separate object.
                if (acceleration_ff != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(acceleration_ff);
                    if (result.ErrorFound) throw new Exception();

                    VelocityAccelerationFFGain = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityAccelerationFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityAccelerationFFGain = 0.ToString();
                    _sVelocityAccelerationFFGainSynched = 0.ToString();
                }

                if (vel_integral_limit != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(vel_integral_limit);
                    if (result.ErrorFound) throw new Exception();

                    VelocityIntegralLimit = _dt.getNumericValueU32(result.Object.Value).ToString();
                    _sVelocityIntegralLimitSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityIntegralLimit = 0.ToString();
                    _sVelocityIntegralLimitSynched = 0.ToString();
                }

                // The cut-off frequency is read from the drive like the gains above, but converted
                // as a 16-bit unsigned value.
                if (cutoff_freq != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(cutoff_freq);
                    if (result.ErrorFound) throw new Exception();

                    VelocityCutOffFrequency = _dt.getNumericValueU16(result.Object.Value).ToString();
                    _sVelocityCutOffFrequencySynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                }
                else
                {
                    VelocityCutOffFrequency = 0.ToString();
                    _sVelocityCutOffFrequencySynched = 0.ToString();
                }
                
                // The filter flag has no Synched copy; only its current value is read.
                if (enable_filter != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(enable_filter);
                    if (result.ErrorFound) throw new Exception();

                    // Any nonzero byte counts as enabled: 0 gives false, while 1 or 3 both give
                    // true.
                    byte val = _dt.getNumericValueU8(result.Object.Value);
                    if (val == 0)
                        VelocityFilterEnabled = false;
                    else
                        VelocityFilterEnabled = true;
                }
                else
                {
                    // A missing filter object reads as disabled.
                    VelocityFilterEnabled = false;
                }
                
                // Torque gains are read as 16-bit unsigned values, narrower than the position and
                // velocity gains.
                if (tq_proportional_loop != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(tq_proportional_loop);
                    if (result.ErrorFound) throw new Exception();

                    TorqueProportionalGain = _dt.getNumericValueU16(result.Object.Value).ToString();
                    _sTorqueProportionalGainSynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                }
                else
                {
                    // With no torque object both strings become "0", as in the other
                    // missing-object cases.
                    TorqueProportionalGain = 0.ToString();
                    _sTorqueProportionalGainSynched = 0.ToString();
                }

                if (tq_integral_loop != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(tq_integral_loop);
                    if (result.ErrorFound) throw new Exception();

                    TorqueIntegralGain = _dt.getNumericValueU16(result.Object.Value).ToString();
                    _sTorqueIntegralGainSynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                }
                else
                {
                    TorqueIntegralGain = 0.ToString();
                    _sTorqueIntegralGainSynched = 0.ToString();
                }

                // Torque constant scaling is the only loop value converted as an 8-bit unsigned
                // value.
                if (constant_scaling != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(constant_scaling);
                    if (result.ErrorFound) throw new Exception();

                    TorqueConstantScaling = _dt.getNumericValueU8(result.Object.Value).ToString();
                    _sTorqueConstantScalingSynched = _dt.getNumericValueU8(result.Object.SyncValue).ToString();
                }
                else
                {
                    TorqueConstantScaling = 0.ToString();
                    _sTorqueConstantScalingSynched = 0.ToString();
                }
            }
            catch (Exception )
            {
                // The original exception and any message from the read layer are dropped; callers
                // see only this fixed text.
                throw new Exception("Error in refreshLoopValues");
            }
        }

        /// <summary>
        /// Writes the user's edited strings back to the drive, but only for the loops that apply.
        /// Position gains are written when the position panel is visible or the mode is Inertia,
        /// and velocity gains when the velocity panel is visible. Cut-off and filter are written in
        /// Position, Velocity or Inertia mode, and torque gains in Torque or Current mode. Writes
        /// run in that order and stop at the first error, so earlier writes stay on the drive.
        /// After each successful write the Synched copy comes from the drive's reply, not from the
        /// user's text.
        /// </summary>
        private void setUserLoopValues()
        {
            try
            {
                // Inertia mode writes the position gains even when the position panel is hidden;
                // for example, MotionMode Inertia with IsLoopsPosition Collapsed still enters this
                // block.
                if (IsLoopsPosition == Visibility.Visible || MotionMode == MotionModes.Inertia)
                {
                    if (pos_proportional_gain != null)
                    {
                        // The user's string is parsed with the 32-bit unsigned conversion and
                        // formatted again before it becomes the object's Value, so the write
                        // carries the re-formatted number and not the raw text.
                        pos_proportional_gain.Value = _dt.getNumericValueU32(PositionProportionalGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_proportional_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            // Synched is refreshed from the reply's SyncValue, then the Color
                            // property is raised so bound views read it again now that the stored
                            // copy has changed.
                            _sPositionProportionalGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionProportionalGainColor");
                        }
                    }

                    if (pos_integral_gain != null)
                    {
                        pos_integral_gain.Value = _dt.getNumericValueU32(PositionIntegralGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_integral_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionIntegralGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionIntegralGainColor");
                        }
                    }

                    if (pos_derivative_gain != null)
                    {
                        pos_derivative_gain.Value = _dt.getNumericValueU32(PositionDerivativeGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_derivative_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionDerivativeGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionDerivativeGainColor");
                        }
                    }

                    if (pos_integral_aw != null)
                    {
                        pos_integral_aw.Value = _dt.getNumericValueU32(PositionIntegralAWGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_integral_aw);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionIntegralAWGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionIntegralAWGainColor");
                        }
                    }

                    if (pos_velocity_ff != null)
                    {
                        pos_velocity_ff.Value = _dt.getNumericValueU32(PositionVelocityFFGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_velocity_ff);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionVelocityFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionVelocityFFGainColor");
                        }
                    }

                    if (pos_acceleration_ff != null)
                    {
                        pos_acceleration_ff.Value = _dt.getNumericValueU32(PositionAccelerationFFGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_acceleration_ff);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionAccelerationFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionAccelerationFFGainColor");
                        }
                    }

                    if (pos_integral_limit != null)
                    {
                        pos_integral_limit.Value = _dt.getNumericValueU32(PositionIntegralLimit).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(pos_integral_limit);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sPositionIntegralLimitSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("PositionIntegralLimitColor");
                        }
                    }

                }

                // Velocity gains depend only on panel visibility; unlike the position block, no
                // motion mode forces them to be written.
                if (IsLoopsVelocity == Visibility.Visible)
                {
                    if (vel_proportional_gain != null)
                    {
                        vel_proportional_gain.Value = _dt.getNumericValueU32(VelocityProportionalGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(vel_proportional_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityProportionalGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityProportionalGainColor");
                        }
                    }

                    if (vel_integral_gain != null)
                    {
                        vel_integral_gain.Value = _dt.getNumericValueU32(VelocityIntegralGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(vel_integral_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityIntegralGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityIntegralGainColor");
                        }
                    }

                    if (vel_derivative_gain != null)
                    {
                        vel_derivative_gain.Value = _dt.getNumericValueU32(VelocityDerivativeGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(vel_derivative_gain);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityDerivativeGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityDerivativeGainColor");
                        }
                    }

                    if (vel_integral_aw != null)
                    {
                        vel_integral_aw.Value = _dt.getNumericValueU32(VelocityIntegralAWGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(vel_integral_aw);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityIntegralAWGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityIntegralAWGainColor");
                        }
                    }

                    if (acceleration_ff != null)
                    {
                        acceleration_ff.Value = _dt.getNumericValueU32(VelocityAccelerationFFGain).ToString();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(acceleration_ff);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityAccelerationFFGainSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityAccelerationFFGainColor");
                        }
                    }

                    if (vel_integral_limit != null)
                    {
                        vel_integral_limit.Value = _dt.getNumericValueU32(VelocityIntegralLimit).ToString();

                        // The integral limit is the last velocity write, so a failure here leaves
                        // the other velocity gains already written to the drive.
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(vel_integral_limit);
                        if (result.ErrorFound) throw new Exception();
                        else
                        {
                            _sVelocityIntegralLimitSynched = _dt.getNumericValueU32(result.Object.SyncValue).ToString();
                            OnPropertyChanged("VelocityIntegralLimitColor");
                        }
                    }
                }

                // This switch reads the _eMotionMode field directly, while the blocks around it
                // test the MotionMode property; modes not listed, such as Torque, skip the cut-off
                // and filter writes.
                switch (_eMotionMode)
                {
                    case MotionModes.Position:
                    case MotionModes.Velocity:
                    case MotionModes.Inertia:
                        if (cutoff_freq != null)
                        {
                            // The cut-off frequency is normalized as a 16-bit unsigned value
                            // before the write.
                            cutoff_freq.Value = _dt.getNumericValueU16(VelocityCutOffFrequency).ToString();
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(cutoff_freq);
                            if (result.ErrorFound) throw new Exception();
                            else
                            {
                                _sVelocityCutOffFrequencySynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                                OnPropertyChanged("VelocityCutOffFrequencyColor");
                            }
                        }

                        if (enable_filter != null)
                        {
                            // The flag goes out as a hex string, "0x1" for enabled and "0x0" for
                            // disabled; no Synched field is updated and no Color property is
                            // raised after this write.
                            if (VelocityFilterEnabled)
                                enable_filter.Value = "0x1";
                            else
                                enable_filter.Value = "0x0";
                            
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(enable_filter);
                            if (result.ErrorFound) throw new Exception();
                        }
                        break;
                }

                // Torque and Current modes both write the torque loop; every other mode leaves it
                // untouched.
                if (MotionMode == MotionModes.Torque || MotionMode == MotionModes.Current)
                {
                        if (tq_proportional_loop != null)
                        {
                            tq_proportional_loop.Value = _dt.getNumericValueU16(TorqueProportionalGain).ToString();
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(tq_proportional_loop);
                            if (result.ErrorFound) throw new Exception();
                            else
                            {
                                _sTorqueProportionalGainSynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                                OnPropertyChanged("TorqueProportionalGainColor");
                            }

                            // Once the primary object is written, the same Value string is copied
                            // to tq_proportional_loop2 and written as well. That reply is only
                            // checked for errors, and no Synched value is kept for it. If this
                            // second write fails, the primary value is already on the drive.
                            tq_proportional_loop2.Value = tq_proportional_loop.Value;
                            result = _myMC.writeMCObjectToNetworkConfirmed(tq_proportional_loop2);
                            if (result.ErrorFound) throw new Exception();
                        }

                        if (tq_integral_loop != null)
                        {
                            tq_integral_loop.Value = _dt.getNumericValueU16(TorqueIntegralGain).ToString();
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(tq_integral_loop);
                            if (result.ErrorFound) throw new Exception();
                            else
                            {
                                _sTorqueIntegralGainSynched = _dt.getNumericValueU16(result.Object.SyncValue).ToString();
                                OnPropertyChanged("TorqueIntegralGainColor");
                            }

                            // The integral gain is mirrored into tq_integral_loop2 in the same
                            // way; a failure here leaves tq_integral_loop already written.
                            tq_integral_loop2.Value = tq_integral_loop.Value;
                            result = _myMC.writeMCObjectToNetworkConfirmed(tq_integral_loop2);
                            if (result.ErrorFound) throw new Exception();
                        }

                        if (constant_scaling != null)
                        {
                            // Scaling is normalized as an 8-bit unsigned value before writing.
                            constant_scaling.Value = _dt.getNumericValueU8(TorqueConstantScaling).ToString();

                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(constant_scaling);
                            if (result.ErrorFound) throw new Exception();
                            else
                            {
                                _sTorqueConstantScalingSynched = _dt.getNumericValueU8(result.Object.SyncValue).ToString();
                                OnPropertyChanged("TorqueConstantScalingColor");
                            }

                            // The scaling is mirrored into constant_scaling2 only after the
                            // primary write has succeeded.
                            constant_scaling2.Value = constant_scaling.Value;
                            result = _myMC.writeMCObjectToNetworkConfirmed(constant_scaling2);
                            if (result.ErrorFound) throw new Exception();
                        }
                }
            }
            catch (Exception)
            {
                // As in refreshLoopValues, the original exception is replaced by fixed text, so
                // the caller cannot tell which object failed.
                throw new Exception("Error in setUserLoopValues");
            }
        }

        /// <summary>
        /// Settings are fetched and the unit resolution is recalculated before the unit label
        /// properties are raised and before any value is converted. Unlike the two methods above,
        /// this method reports failures through ShowError and does not rethrow them.
        /// </summary>
        private void initAllValues()
        {
            try
            {
                _motor = _myMC.ConfigHelper.MotorSettings;
                _units = _myMC.ConfigHelper.UnitsSettings;
                // calculateResolution runs after _motor and _units are refreshed and before any of
                // the conversions below.
                _myMC.UnitsConverter.calculateResolution();

                OnPropertyChanged("PositionUnits");
                OnPropertyChanged("VelocityUnits");
                OnPropertyChanged("AccelerationUnits");
                OnPropertyChanged("TorqueUnits");
                OnPropertyChanged("TorqueSlopeUnits");

                createOscillationModeList();
                initMotionValues();

                // The targets are zeroed after initMotionValues, so any target that method sets is
                // overwritten with 0.
                TargetPosition = 0;
                TargetVelocity = 0;
                TargetTorque = 0;

                // Actual readings come from the Value of the object returned by getObjectByIndex,
                // not from a confirmed network read. A missing object leaves ActualPosition
                // unchanged.
                actual_position = _myMC.getObjectByIndex("0x6064", "0x0");
                if (actual_position != null)
                {
                    // Position is read as a signed 32-bit value, so negative positions keep their
                    // sign; without unit settings the raw count is shown.
                    int val = _dt.getNumericValue32(actual_position.Value);

                    if (_units != null)
                    {
                        ActualPosition = _myMC.UnitsConverter.positionNativeToUser(val, PositionUnits);
                    }
                    else
                    {
                        ActualPosition = val;
                    }
                }

                // Velocity follows the same pattern but is stored as a string; for example, a raw
                // 1000 with no unit settings shows as "1000".
                actual_velocity = _myMC.getObjectByIndex("0x606c", "0x0");
                if (actual_velocity != null)
                {
                    int val = _dt.getNumericValue32(actual_velocity.Value);

                    if (_units != null)
                    {
                        double valRpm = _myMC.UnitsConverter.velocityNativeToUser(val, VelocityUnits);
                        ActualVelocity = valRpm.ToString();
                    }
                    else
                    {
                        ActualVelocity = val.ToString();
                    }
                }

                mcObj_actualTorque = _myMC.getObjectByIndex("0x6077", "0x0");
                if (mcObj_actualTorque != null)
                {
                    // Torque is a signed 16-bit reading widened to double before conversion; for
                    // example, -250 becomes -250.0 and is passed to torqueNativeToUser. Without
                    // unit settings the integer form is shown instead.
                    Int16 val = _dt.getNumericValue16(mcObj_actualTorque.Value);
                    Double temp = val;

                    if (_units != null)
                    {
                        temp = _myMC.UnitsConverter.torqueNativeToUser(temp, TorqueUnits);
                        ActualTorque = temp.ToString();
                    }
                    else
                    {
                        ActualTorque = val.ToString();
                    }
                }

                // Loop values and the saved motion configuration load only after the actual
                // readings, and an exception anywhere above skips both.
                initLoopValues();

                LoadMotionConfiguration();

                // These flags are set only here, after every earlier step has finished without an
                // exception.
                UseFeedbackForCommutate = true;
                StartMotionEnabled = true;
                OnPropertyChanged("IsTargetFrequencyEnabled");
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of propagating, so the caller carries on as
                // if initialization had returned normally.
                ShowError("Error found", "initMotionValues" + ex.Message);
            }
        }
        #endregion
    }
}

/*
 * Loads the drive's motion settings into the screen's bound properties, writes edited settings and
 * test-motion macro options back, and checks for unsaved edits when the window closes.
 * initMotionValues looks up each object by index and subindex, reads it with a confirmed read,
 * converts it to user units when _units is set, and stores the displayed text in a matching backup
 * string. setUserMotionValues reverses that path for the current MotionMode only, then writes the
 * macro flags. On close, RestoreValues uses MotionValuesHasChanged and CreateRestoreValues, which
 * compare the same backup and synched strings against the live properties, to decide whether to
 * show the review dialog.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using MCTools.Views;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using MCManager;
using System.Windows.Controls;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Fills every motion property and its backup string from the drive. All reads share one
        /// try block, so the first failed read skips the remaining reads and the limit setup, and
        /// the catch reports the error while the connection is up. Those later properties and
        /// backups keep whatever values they had before.
        /// </summary>
        private void initMotionValues()
        {
            try
            {
                // These lookups only fetch the object handles and do not read from the network. A
                // null handle sends the matching branch below to its fallback, which sets both the
                // value and its backup to 0 so the field does not count as changed.
                mcObj_profileVelocity = _myMC.getObjectByIndex("0x6081", "0x0");
                mcObj_profileAcceleration = _myMC.getObjectByIndex("0x6083", "0x0");
                mcObj_profileDeceleration = _myMC.getObjectByIndex("0x6084", "0x0");
                mcObj_torqueSlope = _myMC.getObjectByIndex("0x6087", "0x0");
                mcObj_oscillationAmplitude = _myMC.getObjectByIndex("0x2436", "0x02");
                mcObj_oscillationFrequency = _myMC.getObjectByIndex("0x2436", "0x03");
                mcObj_targetVoltage = _myMC.getObjectByIndex("0x2d00", COMMUTATION_SENSOR_SUBINDEX);
                mcObj_targetFrequency = _myMC.getObjectByIndex("0x2d00", "0x02");

                // One result variable is reused for every read. Each read checks ErrorFound before
                // the value is used, so a failed read never feeds stale data into the next
                // property.
                MCManager.Models.MCObjectIOResult readRes;
                if (mcObj_profileVelocity != null)
                {
                    // The confirmed read fails through ErrorFound rather than returning null. The
                    // throw with no message is only there to leave the block at once.
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_profileVelocity);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    // The raw value is unsigned 32-bit. It is converted only when a units setup
                    // exists; otherwise the native count is shown as is.
                    UInt32 tmp = _dt.getNumericValueU32(readRes.Object.Value);
                    if (_units != null)
                    {
                        ProfileVelocity = _myMC.UnitsConverter.velocityNativeToUser(tmp, VelocityUnits); //Controller native velocity to user unit
                    }
                    else
                    {
                        ProfileVelocity = tmp;
                    }
                    // The backup is taken after conversion, so it holds the same text that
                    // ProfileVelocity.ToString() gives later. MotionValuesHasChanged compares
                    // those strings, so a backup taken before conversion would always look
                    // changed.
                    sProfileVelocityBackup = ProfileVelocity.ToString();
                }
                else
                {
                    // With no object the field shows 0, and the backup "0" matches 0.ToString(),
                    // so closing the window does not report it.
                    ProfileVelocity = 0;
                    sProfileVelocityBackup = "0";
                }
                if (mcObj_profileAcceleration != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_profileAcceleration);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    UInt32 tmp = _dt.getNumericValueU32(readRes.Object.Value);
                    if (_units != null)
                    {
                        // Acceleration and deceleration (below) both use AccelerationUnits and the
                        // same native-to-user conversion.
                        ProfileAcceleration = _myMC.UnitsConverter.accelerationNativeToUser(tmp, AccelerationUnits); //Controller native acceleration to user unit
                    }
                    else
                    {
                        ProfileAcceleration = tmp;
                    }
                    sProfileAccelerationBackup = ProfileAcceleration.ToString();
                }
                else
                {
                    ProfileAcceleration = 0;
                    sProfileAccelerationBackup = "0";
                }
                if (mcObj_profileDeceleration != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_profileDeceleration);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    UInt32 tmp = _dt.getNumericValueU32(readRes.Object.Value);
                    if (_units != null)
                    {
                        ProfileDeceleration = _myMC.UnitsConverter.accelerationNativeToUser(tmp, AccelerationUnits); //Controller native acceleration to user unit
                    }
                    else
                    {
                        ProfileDeceleration = tmp;
                    }
                    sProfileDecelerationBackup = ProfileDeceleration.ToString();
                }
                else
                {
                    ProfileDeceleration = 0;
                    sProfileDecelerationBackup = "0";
                }
                if (mcObj_torqueSlope != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_torqueSlope);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    // Torque slope is converted as a double and then rounded, so the screen and
                    // its backup always hold a whole number. For example, a conversion result of
                    // 99.6 shows as 100.
                    UInt32 tmp = _dt.getNumericValueU32(readRes.Object.Value);
                    double tmpd = (double)tmp;
                    if (_units != null)
                    {
                        // When _units is null, tmpd keeps the native value, and the rounding below
                        // changes nothing because it is already whole.
                        tmpd = _myMC.UnitsConverter.torqueNativeToUser(tmpd, TorqueUnits);
                    }
                    TorqueSlope = Math.Round(tmpd);
                    sTorqueSlopeBackup = TorqueSlope.ToString();
                }
                else
                {
                    TorqueSlope = 0;
                    sTorqueSlopeBackup = "0";
                }
                if (mcObj_oscillationAmplitude != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_oscillationAmplitude);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    // The amplitude is an unsigned 16-bit value read into a double. The position
                    // conversion is applied because the amplitude is edited in PositionUnits.
                    UInt16 tmpInt16 = _dt.getNumericValueU16(readRes.Object.Value);
                    double tmpd = tmpInt16;
                    if (_units != null)
                    {
                        OscillationAmplitude = _myMC.UnitsConverter.positionNativeToUser(tmpd, PositionUnits);
                    }
                    else
                    {
                        OscillationAmplitude = tmpd;
                    }
                    sOscillationAmplitudeBackup = OscillationAmplitude.ToString();
                }
                else
                {
                    OscillationAmplitude = 0;
                    sOscillationAmplitudeBackup = "0";
                }
                if (mcObj_oscillationFrequency != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_oscillationFrequency);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    // The frequency is read as an unsigned 8-bit value with no unit conversion.
                    // setUserMotionValues writes it back the same way, with no conversion.
                    OscillationFrequency = _dt.getNumericValueU8(readRes.Object.Value);
                    sOscillationFrequencyBackup = OscillationFrequency.ToString();
                }
                else
                {
                    OscillationFrequency = 0;
                    // OscillationFrequency is 0 here, so its ToString gives "0", the same backup
                    // the other fallbacks write directly.
                    sOscillationFrequencyBackup = OscillationFrequency.ToString();
                }
                if (mcObj_targetVoltage != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_targetVoltage);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    // The target voltage is read as a signed 16-bit value and the target frequency
                    // below as unsigned 16-bit. Neither goes through the units converter, and
                    // CreateRestoreValues labels them with fixed unit strings.
                    TargetVoltage = _dt.getNumericValue16(readRes.Object.Value);
                    sTargetVoltageBackup = TargetVoltage.ToString();
                }
                else
                {
                    TargetVoltage = 0;
                    sTargetVoltageBackup = "0";
                }
                if (mcObj_targetFrequency != null)
                {
                    readRes = _myMC.readMCObjectFromNetworkConfirmed(mcObj_targetFrequency);
                    if (readRes.ErrorFound)
                        throw new Exception();
                    TargetFrequency = _dt.getNumericValueU16(readRes.Object.Value);
                    sTargetFrequencyBackup = TargetFrequency.ToString();
                }
                else
                {
                    TargetFrequency = 0;
                    sTargetFrequencyBackup = "0";
                }

                // Limits Table filling

                _MaxSpeedObject = _myMC.getObjectByIndex("0x6080", "0x00");
                // The limit objects are only looked up here, and none of them is read from the
                // network in this method.
                _MaxProfVelocityObject = _myMC.getObjectByIndex("0x607f", "0x00");
                _MaxAccelerationObject = _myMC.getObjectByIndex("0x60c5", "0x00");
                _MaxDecelerationObject = _myMC.getObjectByIndex("0x60c6", "0x00");
                _MinPositionObject = _myMC.getObjectByIndex("0x607d", COMMUTATION_SENSOR_SUBINDEX);
                _MaxPositionObject = _myMC.getObjectByIndex("0x607d", "0x02");

                // The numeric limits are reset to 0 on every load, so no limit from an earlier
                // session carries over.
                _dMaxVelocityLimit = 0;
                _dMaxAccelerationLimit = 0;
                _dMaxDecelerationLimit = 0;
                _dMaxPositionLimit = 0;
                _dMinPositionLimit = 0;
            }
            catch (Exception)
            {
                // Tell the user that the loaded values are incomplete while the connection is up.
                if (_myMC.ConnectionLost == false)
                {
                    MCManager.Views.UserInteractionWindow i = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, "Error found", "Error in initMotionValues");
                    i.Owner = Window;
                    i.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    i.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Writes the edited values for the active MotionMode, then its macro flags, in that order.
        /// Each write goes out as soon as it is reached, so a failure partway leaves the earlier
        /// writes on the drive. Every exception is replaced by one generic message, which drops the
        /// original text.
        /// </summary>
        private void setUserMotionValues()
        {
            try
            {
                // A mode with no case here writes nothing, and the macro flag switch below has no
                // case for it either.
                switch (MotionMode)
                {
                    case MCManager.Models.Enums.MotionModes.Position:

                        // Set the different parameters if found
                        if (_units != null)
                        {
                            // The user value is converted to native, rounded and then bounded by
                            // the object's data type. For example, a conversion result of 1234.6
                            // is sent as "1235". Math.Round uses banker's rounding, so 2.5 becomes
                            // 2.
                            double value1 = _myMC.UnitsConverter.velocityUserToNative(ProfileVelocity, VelocityUnits); // from user to native
                            // The velocity, acceleration and deceleration objects are used without
                            // a null check. If initMotionValues found none, the exception ends in
                            // the generic error below.
                            value1 = _dt.checkBoundaries(Math.Round(value1), mcObj_profileVelocity.DataType); // check limit
                            mcObj_profileVelocity.Value = value1.ToString(); // set the value in the object
                        }
                        else
                        {
                            // With no units setup, the value is only rounded. Without
                            // checkBoundaries, a value outside the object's range is passed to the
                            // write unchanged.
                            mcObj_profileVelocity.Value = Math.Round(ProfileVelocity).ToString(); // no conversion here, just tell the object which value to set
                        }
                        // Each value is written straight after its Value is set, because the write
                        // sends the object as it stands at that moment.
                        _myMC.writeMCObjectToNetwork(mcObj_profileVelocity); //Profile Velocity

                        if (_units != null)
                        {
                            double value2 = _myMC.UnitsConverter.accelerationUserToNative(ProfileAcceleration, AccelerationUnits); // from user to native
                            mcObj_profileAcceleration.Value = _dt.checkBoundaries(Math.Round(value2), mcObj_profileAcceleration.DataType).ToString(); // check limit  // set the value in the object
                        }
                        else
                        {
                            mcObj_profileAcceleration.Value = Math.Round(ProfileAcceleration).ToString(); // no conversion here, just tell the object which value to set
                        }
                        _myMC.writeMCObjectToNetwork(mcObj_profileAcceleration); //Profile Acceleration

                        if (_units != null)
                        {
                            double value3 = _myMC.UnitsConverter.accelerationUserToNative(ProfileDeceleration, AccelerationUnits); // from user to native
                            mcObj_profileDeceleration.Value = _dt.checkBoundaries(Math.Round(value3), mcObj_profileDeceleration.DataType).ToString(); // check limit  // set the value in the object
                        }
                        else
                        {
                            mcObj_profileDeceleration.Value = Math.Round(ProfileDeceleration).ToString(); // no conversion here, just tell the object which value to set
                        }
                        _myMC.writeMCObjectToNetwork(mcObj_profileDeceleration); //Profile Deceleration


                        /* Set custom values if enabled */
                        if (UseMacros)
                        {
                            // The relative or absolute choice goes to subindex 0x50 as "0x1" or
                            // "0x0", before the position values that depend on it.
                            if (_isRelativePosition)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x50", "0x1");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x50", "0x0");

                            // This starting value is replaced in both branches below. It only sets
                            // the type and a default before the branch runs.
                            double custInitPos = InitialPosition;
                            if (IsCurrentPosInitial)
                            {
                                // This uses the plain read, not the confirmed one. A null result
                                // leaves ActualPosition at its last value, which is then used as
                                // the initial position.
                                MCManager.Models.MCObject currentPositionObj = _myMC.readMCObjectFromNetwork("0x6064", "0x0");
                                if (currentPositionObj != null)
                                {
                                    int value = _dt.getNumericValue32(currentPositionObj.Value);
                                    if (_units != null)
                                    {
                                        // ActualPosition is updated as it is read, so the screen
                                        // also shows the position that the macro will start from.
                                        ActualPosition = _myMC.UnitsConverter.positionNativeToUser(value, PositionUnits); //Controller native position to user unit
                                    }
                                    else
                                    {
                                        ActualPosition = value;
                                    }
                                }
                                // The value goes native to user and back to native, with rounding
                                // at the end. For example, native 1000 shown as 2.5 returns to
                                // about 1000 after rounding, but a conversion that loses precision
                                // can move it by one count.
                                custInitPos = ActualPosition;

                                if (_units != null)
                                {
                                    custInitPos = _myMC.UnitsConverter.positionUserToNative(custInitPos, PositionUnits);
                                    // Positions are bounded as INTEGER32 instead of by an object's
                                    // own data type, because these macro subindices are written by
                                    // index with no object handle.
                                    custInitPos = _dt.checkBoundaries(Math.Round(custInitPos), MCManager.Models.DataTypeValue.INTEGER32);
                                }
                            }
                            else
                            {
                                custInitPos = InitialPosition;

                                if (_units != null)
                                {
                                    custInitPos = _myMC.UnitsConverter.positionUserToNative(InitialPosition, PositionUnits);
                                    custInitPos = _dt.checkBoundaries(Math.Round(custInitPos), MCManager.Models.DataTypeValue.INTEGER32);
                                }
                            }


                            // The initial position goes to subindex 0x55. Math.Round does nothing
                            // when units are set, but it rounds the raw user value when they are
                            // not.
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x55", Math.Round(custInitPos).ToString());

                            // The target position follows the same conversion and bounding and
                            // goes to subindex 0x56. It is written in every case, whether or not
                            // the current position is used as the start.
                            double custTargetPos = TargetPosition;
                            if (_units != null)
                            {
                                custTargetPos = _myMC.UnitsConverter.positionUserToNative(TargetPosition, PositionUnits);
                                custTargetPos = _dt.checkBoundaries(Math.Round(custTargetPos), MCManager.Models.DataTypeValue.INTEGER32);
                            }
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x56", Math.Round(custTargetPos).ToString());
                        }
                        break;

                    // Velocity mode writes only the ramps. ProfileVelocity is not sent here, and
                    // the macro's own target velocity takes its place.
                    case MCManager.Models.Enums.MotionModes.Velocity:

                        if (_units != null)
                        {
                            double value = _myMC.UnitsConverter.accelerationUserToNative(ProfileAcceleration, AccelerationUnits); // from user to native
                            mcObj_profileAcceleration.Value = _dt.checkBoundaries(Math.Round(value), mcObj_profileAcceleration.DataType).ToString(); // check limit  // set the value in the object
                        }
                        else
                        {
                            mcObj_profileAcceleration.Value = Math.Round(ProfileAcceleration).ToString(); // no conversion here, just tell the object which value to set
                        }
                        _myMC.writeMCObjectToNetwork(mcObj_profileAcceleration); //Profile Acceleration

                        if (_units != null)
                        {
                            double value = _myMC.UnitsConverter.accelerationUserToNative(ProfileDeceleration, AccelerationUnits); // from user to native
                            mcObj_profileDeceleration.Value = _dt.checkBoundaries(Math.Round(value), mcObj_profileDeceleration.DataType).ToString(); // check limit  // set the value in the object
                        }
                        else
                        {
                            mcObj_profileDeceleration.Value = Math.Round(ProfileDeceleration).ToString(); // no conversion here, just tell the object which value to set
                        }
                        _myMC.writeMCObjectToNetwork(mcObj_profileDeceleration); //Profile Deceleration

                        /* Set custom values if enabled */
                        if (UseMacros)
                        {
                            // The target velocity goes to subindex 0x57 and is bounded as
                            // INTEGER32 only when units are set. The raw path just rounds the
                            // value.
                            double value = TargetVelocity;
                            if (_units != null)
                            {
                                value = _myMC.UnitsConverter.velocityUserToNative(TargetVelocity, VelocityUnits);
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x57", _dt.checkBoundaries(Math.Round(value), MCManager.Models.DataTypeValue.INTEGER32).ToString());
                            }
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x57", Math.Round(value).ToString());
                        }
                        break;

                    // Both torque modes share this branch, so they write the same slope and macro
                    // values.
                    case MCManager.Models.Enums.MotionModes.Current:
                    case MCManager.Models.Enums.MotionModes.Torque:

                        double tmpD = TorqueSlope;

                        // nativeSlope starts at 0 only so the variable is assigned. Both branches
                        // below overwrite it before it is used.
                        double nativeSlope = 0;

                        if (_units != null)
                        {
                            nativeSlope = _myMC.UnitsConverter.torqueUserToNative(tmpD, TorqueUnits);
                            // The slope uses the torque object's own data type for bounding,
                            // unlike the macro torque below.
                            mcObj_torqueSlope.Value = _dt.checkBoundaries(Math.Round(nativeSlope), mcObj_torqueSlope.DataType).ToString();
                        }
                        else
                        {
                            nativeSlope = tmpD;
                            mcObj_torqueSlope.Value = Math.Round(nativeSlope).ToString();
                        }
                        _myMC.writeMCObjectToNetwork(mcObj_torqueSlope);

                        /* Set custom values if enabled */
                        if (UseMacros)
                        {
                            // The target torque goes to subindex 0x58, bounded as INTEGER16 when
                            // units are set. That is a narrower range than the INTEGER32 used for
                            // macro positions and velocity.
                            double value = TargetTorque;
                            if (_units != null)
                            {
                                value = _myMC.UnitsConverter.torqueUserToNative(value, TorqueUnits);
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x58", _dt.checkBoundaries(Math.Round(value), MCManager.Models.DataTypeValue.INTEGER16).ToString());
                            }
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x58", Math.Round(value).ToString());
                        }
                        break;

                    case MCManager.Models.Enums.MotionModes.Oscillation:
                        // Here each object is null-checked, so a drive without oscillation objects
                        // still reaches the macro writes below.
                        if (mcObj_oscillationAmplitude != null)
                        {
                            double value = OscillationAmplitude;
                            if (_units != null)
                            {
                                value = _myMC.UnitsConverter.positionUserToNative(value, PositionUnits);
                                // The amplitude is bounded by its object's data type after
                                // conversion and rounding, matching how it was read as unsigned
                                // 16-bit.
                                value = _dt.checkBoundaries(Math.Round(value), mcObj_oscillationAmplitude.DataType);
                                mcObj_oscillationAmplitude.Value = value.ToString();

                            }
                            else
                            {
                                mcObj_oscillationAmplitude.Value = Math.Round(value).ToString();
                            }
                            _myMC.writeMCObjectToNetwork(mcObj_oscillationAmplitude);
                        }

                        if (mcObj_oscillationFrequency != null)
                        {
                            // The frequency is written as its plain string, the reverse of its
                            // 8-bit read, with no conversion or bounding.
                            mcObj_oscillationFrequency.Value = OscillationFrequency.ToString();
                            _myMC.writeMCObjectToNetwork(mcObj_oscillationFrequency);
                        }

                        if (UseMacros)
                        {
                            double value;
                            // This uses the same choice between current and custom initial
                            // position as profile position mode, written to the same subindex
                            // 0x55. Oscillation mode writes no target position.
                            if (IsCurrentPosInitial)
                            {
                                // As in profile position mode, a null read keeps the previous
                                // ActualPosition as the start value.
                                MCManager.Models.MCObject currentPositionObj = _myMC.readMCObjectFromNetwork("0x6064", "0x0");
                                if (currentPositionObj != null)
                                {
                                    int tmp = _dt.getNumericValue32(currentPositionObj.Value);
                                    if (_units != null)
                                    {
                                        ActualPosition = _myMC.UnitsConverter.positionNativeToUser(tmp, PositionUnits); //Controller native position to user unit
                                    }
                                    else
                                    {
                                        ActualPosition = tmp;
                                    }
                                }
                                value = ActualPosition;
                                if (_units != null)
                                {
                                    value = _myMC.UnitsConverter.positionUserToNative(value, PositionUnits); //User unit to Controller native position 
                                    value = _dt.checkBoundaries(Math.Round(value), MCManager.Models.DataTypeValue.INTEGER32);
                                }
                            }
                            else
                            {
                                value = InitialPosition;
                                if (_units != null)
                                {
                                    value = _myMC.UnitsConverter.positionUserToNative(InitialPosition, PositionUnits); //User unit to Controller native position 
                                    value = _dt.checkBoundaries(Math.Round(value), MCManager.Models.DataTypeValue.INTEGER32);
                                }
                            }
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x55", Math.Round(value).ToString());
                        }
                        break;
                }

                #region "Macros flags"
                // The flags are written only when UseMacros is set, after the mode values above.
                // Turning macros off therefore leaves the drive's earlier flag values in place.
                if (UseMacros)
                {
                    switch (MotionMode)
                    {
                        case MCManager.Models.Enums.MotionModes.Position:
                        case MCManager.Models.Enums.MotionModes.Velocity:
                        case MCManager.Models.Enums.MotionModes.Current:
                        case MCManager.Models.Enums.MotionModes.Torque:
                            // Each checkbox becomes "0x1" or "0x0" on its own subindex: 0x4e, 0x51
                            // and 0x52.
                            if (IsCustomPosInitial)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x4e", "0x1");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x4e", "0x0");

                            if (IsBackAndForward)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x51", "0x1");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x51", "0x0");

                            if (IsCyclic)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x52", "0x1");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x52", "0x0");

                            // This flag is inverted: WaitTargetReached true writes "0x0" and false
                            // writes "0x1".
                            if (WaitTargetReached)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x59", "0x0");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x59", "0x1");

                            // The timing values are sent as their ToString text with no unit
                            // conversion or bounding.
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x4f", TargetTime.ToString());
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x53", SleepGoBack.ToString());
                            _myMC.writeMCObjectToNetwork("0x2c00", "0x54", SleepCycles.ToString());
                            break;
                        // Oscillation sets only the initial position flag. The back-and-forth,
                        // cyclic, wait and timing subindices keep whatever the drive already
                        // holds.
                        case MCManager.Models.Enums.MotionModes.Oscillation:
                            if (IsCustomPosInitial)
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x4e", "0x1");
                            else
                                _myMC.writeMCObjectToNetwork("0x2c00", "0x4e", "0x0");
                            break;
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                // The original exception and its message are dropped here. Callers only see this
                // text.
                throw new Exception("Error in setUserMotionValues");
            }
        }

        /// <summary>
        /// Runs before the window closes. It returns false only when the user cancels in the review
        /// dialog, and true otherwise, including when nothing changed or an error occurred.
        /// </summary>
        private bool RestoreValues()
        {
            try
            {
                // With no changes, no dialog opens and the method goes straight to returning true.
                if (MotionValuesHasChanged())
                {

                    // The flag is cleared first, so a true left from an earlier prompt cannot
                    // cancel this close. Only a value set while the dialog is open decides the
                    // result.
                    bCancelClose = false;

                    // The list is built before the dialog and stored in _restoreValues, so it
                    // holds only the rows whose values differ.
                    _restoreValues = CreateRestoreValues();

                    //Apply / Cancel command
                    MCTools.Models.RestoreValuesReview parameter = new MCTools.Models.RestoreValuesReview(_restoreValues, ApplyRestoreValuesCommand, CancelRestoreValuesCommand);

                    //Open popup and wait for a choice/Action
                    _regionManager.Regions["MainRegion"].Context = parameter;
                    // The dialog is owned by this window and centered on it. It cannot be resized.
                    MCTools.Views.RestoreMotionValuesWindow restoreWindow = new MCTools.Views.RestoreMotionValuesWindow();
                    restoreWindow.Header = "Motion Values Review";
                    restoreWindow.Owner = Window;
                    restoreWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    restoreWindow.ResizeMode = ResizeMode.NoResize;

                    // ShowDialog blocks until the dialog closes, so bCancelClose is read only
                    // after the user has acted.
                    restoreWindow.ShowDialog();

                    // Apply and discard both fall through to return true. Only cancel stops the
                    // close.
                    if (bCancelClose == true) // Cancel clicked
                        return false;
                }
            }
            catch (Exception e)
            {
                // An error message is shown only while the connection is up. After a lost
                // connection the close continues silently.
                if (_myMC.ConnectionLost == false)
                {
                    MCManager.Views.UserInteractionWindow i = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, "Error found", e.Message);
                    i.Owner = Window;
                    i.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    i.ShowDialog();
                }
            }
            // Reached both after a choice other than cancel and after any exception, so errors
            // never block closing.
            return true;
        }

        /// <summary>
        /// Builds one row per setting, each with its label, saved text, current text, units and an
        /// in-sync flag, and then keeps only the rows that are out of sync. The in-sync test must
        /// match MotionValuesHasChanged field by field, or the dialog may open with an empty list
        /// or leave a change unlisted.
        /// </summary>
        private ObservableCollection<MCTools.Models.ValueInfo> CreateRestoreValues()
        {
            ObservableCollection<MCTools.Models.ValueInfo> selRValues = new ObservableCollection<MCTools.Models.ValueInfo>();
            // The sync test compares strings: the backup "1000" against a current ProfileVelocity
            // of 1200, whose text is "1200", marks the row as changed and keeps it.
            selRValues.Add(new MCTools.Models.ValueInfo(sCProfileVelocity, sProfileVelocityBackup, ProfileVelocity.ToString(), VelocityUnits, sProfileVelocityBackup == ProfileVelocity.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCProfileAcceleration, sProfileAccelerationBackup, ProfileAcceleration.ToString(), AccelerationUnits, sProfileAccelerationBackup == ProfileAcceleration.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCProfileDeceleration, sProfileDecelerationBackup, ProfileDeceleration.ToString(), AccelerationUnits, sProfileDecelerationBackup == ProfileDeceleration.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTorqueSlope, sTorqueSlopeBackup, TorqueSlope.ToString(), TorqueSlopeUnits, sTorqueSlopeBackup == TorqueSlope.ToString()));
            // These units are fixed strings rather than the user unit properties, because these
            // values are shown as they were read.
            selRValues.Add(new MCTools.Models.ValueInfo(sCOscillationAmplitude, sOscillationAmplitudeBackup, OscillationAmplitude.ToString(), "c", sOscillationAmplitudeBackup == OscillationAmplitude.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCOscillationFrequency, sOscillationFrequencyBackup, OscillationFrequency.ToString(), "Hz", sOscillationFrequencyBackup == OscillationFrequency.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTargetVoltage, sTargetVoltageBackup, TargetVoltage.ToString(), "Dc bus / 32767", sTargetVoltageBackup == TargetVoltage.ToString()));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTargetFrequency, sTargetFrequencyBackup, TargetFrequency.ToString(), "mHz", sTargetFrequencyBackup == TargetFrequency.ToString()));
            // The gain values are already strings, so they are compared directly with their
            // synched copies, and any difference in text counts as a change.
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionProportionalGain, _sPositionProportionalGainSynched, PositionProportionalGain, "-", _sPositionProportionalGainSynched == PositionProportionalGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionIntegralGain, _sPositionIntegralGainSynched, PositionIntegralGain, "-", _sPositionIntegralGainSynched == PositionIntegralGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionDerivativeGain, _sPositionDerivativeGainSynched, PositionDerivativeGain, "-", _sPositionDerivativeGainSynched == PositionDerivativeGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionIntegralAWGain, _sPositionIntegralAWGainSynched, PositionIntegralAWGain, "-", _sPositionIntegralAWGainSynched == PositionIntegralAWGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionVelocityFFGain, _sPositionVelocityFFGainSynched, PositionVelocityFFGain, "-", _sPositionVelocityFFGainSynched == PositionVelocityFFGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionAccelerationFFGain, _sPositionAccelerationFFGainSynched, PositionAccelerationFFGain, "-", _sPositionAccelerationFFGainSynched == PositionAccelerationFFGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCPositionIntegralLimit, _sPositionIntegralLimitSynched, PositionIntegralLimit, "-", _sPositionIntegralLimitSynched == PositionIntegralLimit));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityProportionalGain, _sVelocityProportionalGainSynched, VelocityProportionalGain, "-", _sVelocityProportionalGainSynched == VelocityProportionalGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityIntegralGain, _sVelocityIntegralGainSynched, VelocityIntegralGain, "-", _sVelocityIntegralGainSynched == VelocityIntegralGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityDerivativeGain, _sVelocityDerivativeGainSynched, VelocityDerivativeGain, "-", _sVelocityDerivativeGainSynched == VelocityDerivativeGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityIntegralAWGain, _sVelocityIntegralAWGainSynched, VelocityIntegralAWGain, "-", _sVelocityIntegralAWGainSynched == VelocityIntegralAWGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityAccelerationFFGain, _sVelocityAccelerationFFGainSynched, VelocityAccelerationFFGain, "", _sVelocityAccelerationFFGainSynched == VelocityAccelerationFFGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityIntegralLimit, _sVelocityIntegralLimitSynched, VelocityIntegralLimit, "-", _sVelocityIntegralLimitSynched == VelocityIntegralLimit));
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityCutOffFrequency, _sVelocityCutOffFrequencySynched, VelocityCutOffFrequency, "-", _sVelocityCutOffFrequencySynched == VelocityCutOffFrequency));
            // This boolean is compared as a bool but shown as its ToString text, "True" or
            // "False".
            selRValues.Add(new MCTools.Models.ValueInfo(sCVelocityFilterEnabled, _bVelocityFilterEnabledSynched.ToString(), VelocityFilterEnabled.ToString(), "", _bVelocityFilterEnabledSynched == VelocityFilterEnabled));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTorqueProportionalGain, _sTorqueProportionalGainSynched, TorqueProportionalGain, "-", _sTorqueProportionalGainSynched == TorqueProportionalGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTorqueIntegralGain, _sTorqueIntegralGainSynched, TorqueIntegralGain, "-", _sTorqueIntegralGainSynched == TorqueIntegralGain));
            selRValues.Add(new MCTools.Models.ValueInfo(sCTorqueConstantScaling, _sTorqueConstantScalingSynched, TorqueConstantScaling, "-", _sTorqueConstantScalingSynched == TorqueConstantScaling));

            // Only rows with IsSync false are kept. If every setting matches, this returns an
            // empty collection.
            ObservableCollection<MCTools.Models.ValueInfo> selRValuesValid = new ObservableCollection<Models.ValueInfo>();
            foreach (MCTools.Models.ValueInfo value in selRValues)
            {
                if (value.IsSync == false)
                    selRValuesValid.Add(value);
            }


            selRValues = selRValuesValid;

            return selRValues;
        }

        /// <summary>
        /// Returns true if any setting differs from its backup or synched copy. It checks the same
        /// fields as CreateRestoreValues, in a different order, and any new setting must be added
        /// to both.
        /// </summary>
        private bool MotionValuesHasChanged()
        {
            // Each nested if continues only on equality, so the false result is reached only when
            // every comparison matches. The first mismatch falls through to return true.
            if (ProfileVelocity.ToString() == sProfileVelocityBackup)
                if (ProfileAcceleration.ToString() == sProfileAccelerationBackup)
                    if (ProfileDeceleration.ToString() == sProfileDecelerationBackup)
                        if (TorqueSlope.ToString() == sTorqueSlopeBackup)
                            if (sOscillationAmplitudeBackup == OscillationAmplitude.ToString())
                                if (sOscillationFrequencyBackup == OscillationFrequency.ToString())
                                    if (sTargetVoltageBackup == TargetVoltage.ToString())
                                        if (sTargetFrequencyBackup == TargetFrequency.ToString())
                                            if (_sPositionAccelerationFFGainSynched == PositionAccelerationFFGain)
                                                if (_sPositionVelocityFFGainSynched == PositionVelocityFFGain)
                                                    if (_sPositionProportionalGainSynched == PositionProportionalGain)
                                                        if (_sPositionDerivativeGainSynched == PositionDerivativeGain)
                                                            if (_sPositionIntegralGainSynched == PositionIntegralGain)
                                                                if (_sPositionIntegralAWGainSynched == PositionIntegralAWGain)
                                                                    if (_sPositionIntegralLimitSynched == PositionIntegralLimit)
                                                                        if (_sVelocityAccelerationFFGainSynched == VelocityAccelerationFFGain)
                                                                            if (_sVelocityProportionalGainSynched == VelocityProportionalGain)
                                                                                if (_sVelocityDerivativeGainSynched == VelocityDerivativeGain)
                                                                                    if (_sVelocityIntegralGainSynched == VelocityIntegralGain)
                                                                                        if (_sVelocityIntegralAWGainSynched == VelocityIntegralAWGain)
                                                                                            if (_sVelocityIntegralLimitSynched == VelocityIntegralLimit)
                                                                                                if (_sVelocityCutOffFrequencySynched == VelocityCutOffFrequency)
                                                                                                    if (_bVelocityFilterEnabledSynched == VelocityFilterEnabled)
                                                                                                        if (_sTorqueProportionalGainSynched == TorqueProportionalGain)
                                                                                                            if (_sTorqueIntegralGainSynched == TorqueIntegralGain)
                                                                                                                if (_sTorqueConstantScalingSynched == TorqueConstantScaling)
                                                                                                                    return false;
            // Any single difference ends here. For example, a TorqueSlope of 101 against the
            // backup "100" returns true.
            return true;
        }
    }
}

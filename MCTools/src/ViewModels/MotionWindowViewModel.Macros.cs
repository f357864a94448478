/*
 * Runs the motion test against the controller held in _myMC. One set of helpers reads and rewrites
 * macro "0x3c" and a block of registers through confirmed network object writes, and three
 * BackgroundWorker handlers call them off the UI thread. The download worker backs up the current
 * macro once, then clears the macro slot and writes the instruction list for the chosen
 * MotionModes value; the restore worker writes the saved backup back. The motion worker sets the
 * mode and the state machine and writes a setpoint. It then polls the measured value on a timer,
 * passes it to bound properties through the dispatcher, and issues new setpoints for
 * back-and-forth or cyclic runs. State shared across these steps is kept in fields such as
 * _macroBackup, bMackupDone, bErrorFound and _targetReached, and every UI change made from a
 * worker goes through Application.Current.Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.ComponentModel;
using Telerik.Windows.Controls.GridView;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels;
using MCTools.Models;
using System.Windows.Threading;
using COMMNETAPI;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        #region Private Methods

        /// <summary>
        /// Shows or collapses the input panels, the measured-value fields and the loop
        /// configuration for one mode. Every branch sets all thirteen visibility properties, so
        /// nothing from a previously selected mode stays visible. A mode value not listed throws
        /// instead of leaving the panels half set.
        /// </summary>
        private void setFieldsVisibility(MotionModes motionMode)
        {
            switch (motionMode)
            {
                case MotionModes.Position:
                    this.IsPosition = System.Windows.Visibility.Visible;
                    this.IsVelocity = System.Windows.Visibility.Collapsed;
                    this.IsTorque = System.Windows.Visibility.Collapsed;
                    this.IsHoming = System.Windows.Visibility.Collapsed;
                    this.IsOscillation = System.Windows.Visibility.Collapsed;
                    this.IsOpenLoop = System.Windows.Visibility.Collapsed;
                    this.IsLoopsPosition = System.Windows.Visibility.Visible;
                    this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;

                    this.StatusTableVisible = System.Windows.Visibility.Visible;
                    this.ActualPositionVisible = System.Windows.Visibility.Visible;
                    this.ActualVelocityVisible = System.Windows.Visibility.Collapsed;
                    this.ActualTorqueVisible = System.Windows.Visibility.Collapsed;

                    this.LoopConfigVisible = System.Windows.Visibility.Visible;
                    break;

                case MotionModes.Velocity:
                    this.IsPosition = System.Windows.Visibility.Collapsed;
                    this.IsVelocity = System.Windows.Visibility.Visible;
                    this.IsTorque = System.Windows.Visibility.Collapsed;
                    this.IsHoming = System.Windows.Visibility.Collapsed;
                    this.IsOscillation = System.Windows.Visibility.Collapsed;
                    this.IsOpenLoop = System.Windows.Visibility.Collapsed;

                    // In velocity mode the loops panel depends on _bIsLoopsPosition instead of
                    // being fixed: the position loops panel shows when that field is true and the
                    // velocity loops panel otherwise, so exactly one of the two is visible.
                    if (_bIsLoopsPosition)
                    {
                        this.IsLoopsPosition = System.Windows.Visibility.Visible;
                        this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        this.IsLoopsPosition = System.Windows.Visibility.Collapsed;
                        this.IsLoopsVelocity = System.Windows.Visibility.Visible;
                    }

                    this.StatusTableVisible = System.Windows.Visibility.Visible;
                    this.ActualPositionVisible = System.Windows.Visibility.Collapsed;
                    this.ActualVelocityVisible = System.Windows.Visibility.Visible;
                    this.ActualTorqueVisible = System.Windows.Visibility.Collapsed;

                    this.LoopConfigVisible = System.Windows.Visibility.Visible;
                    break;

                // Torque and Current share one layout, which shows the measured torque field.
                case MotionModes.Torque:
                case MotionModes.Current:
                    this.IsPosition = System.Windows.Visibility.Collapsed;
                    this.IsVelocity = System.Windows.Visibility.Collapsed;
                    this.IsTorque = System.Windows.Visibility.Visible;
                    this.IsHoming = System.Windows.Visibility.Collapsed;
                    this.IsOscillation = System.Windows.Visibility.Collapsed;
                    this.IsOpenLoop = System.Windows.Visibility.Collapsed;
                    this.IsLoopsPosition = System.Windows.Visibility.Collapsed;
                    this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;

                    this.StatusTableVisible = System.Windows.Visibility.Visible;
                    this.ActualPositionVisible = System.Windows.Visibility.Collapsed;
                    this.ActualVelocityVisible = System.Windows.Visibility.Collapsed;
                    this.ActualTorqueVisible = System.Windows.Visibility.Visible;

                    this.LoopConfigVisible = System.Windows.Visibility.Visible;
                    break;

                // Homing shows the measured position but collapses the loop configuration, unlike
                // Position, Velocity, Torque and Oscillation.
                case MotionModes.Homing:
                    this.IsPosition = System.Windows.Visibility.Collapsed;
                    this.IsVelocity = System.Windows.Visibility.Collapsed;
                    this.IsTorque = System.Windows.Visibility.Collapsed;
                    this.IsHoming = System.Windows.Visibility.Visible;
                    this.IsOscillation = System.Windows.Visibility.Collapsed;
                    this.IsOpenLoop = System.Windows.Visibility.Collapsed;
                    this.IsLoopsPosition = System.Windows.Visibility.Collapsed;
                    this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;

                    this.StatusTableVisible = System.Windows.Visibility.Visible;
                    this.ActualPositionVisible = System.Windows.Visibility.Visible;
                    this.ActualVelocityVisible = System.Windows.Visibility.Collapsed;
                    this.ActualTorqueVisible = System.Windows.Visibility.Collapsed;

                    this.LoopConfigVisible = System.Windows.Visibility.Collapsed;
                    break;

                case MotionModes.Oscillation:
                    this.IsPosition = System.Windows.Visibility.Collapsed;
                    this.IsVelocity = System.Windows.Visibility.Collapsed;
                    this.IsTorque = System.Windows.Visibility.Collapsed;
                    this.IsHoming = System.Windows.Visibility.Collapsed;
                    this.IsOscillation = System.Windows.Visibility.Visible;
                    this.IsOpenLoop = System.Windows.Visibility.Collapsed;
                    this.IsLoopsPosition = System.Windows.Visibility.Collapsed;
                    this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;

                    this.StatusTableVisible = System.Windows.Visibility.Visible;
                    this.ActualPositionVisible = System.Windows.Visibility.Visible;
                    this.ActualVelocityVisible = System.Windows.Visibility.Collapsed;
                    this.ActualTorqueVisible = System.Windows.Visibility.Collapsed;

                    this.LoopConfigVisible = System.Windows.Visibility.Visible;
                    break;

                // Open loop is the only mode that collapses the status table and every
                // measured-value field as well as the loop configuration.
                case MotionModes.OpenLoop:
                    this.IsPosition = System.Windows.Visibility.Collapsed;
                    this.IsVelocity = System.Windows.Visibility.Collapsed;
                    this.IsTorque = System.Windows.Visibility.Collapsed;
                    this.IsHoming = System.Windows.Visibility.Collapsed;
                    this.IsOscillation = System.Windows.Visibility.Collapsed;
                    this.IsOpenLoop = System.Windows.Visibility.Visible;
                    this.IsLoopsPosition = System.Windows.Visibility.Collapsed;
                    this.IsLoopsVelocity = System.Windows.Visibility.Collapsed;

                    this.StatusTableVisible = System.Windows.Visibility.Collapsed;
                    this.ActualPositionVisible = System.Windows.Visibility.Collapsed;
                    this.ActualVelocityVisible = System.Windows.Visibility.Collapsed;
                    this.ActualTorqueVisible = System.Windows.Visibility.Collapsed;

                    this.LoopConfigVisible = System.Windows.Visibility.Collapsed;
                    break;

                default:
                    throw new Exception("MotionViewModel.setFieldsVisibility: Error in motion mode: " + motionMode);
            }
        }

        /// <summary>
        /// Saves the instruction list of the given macro and eleven registers into _macroBackup.
        /// Every step is a confirmed read or write. Any failure, including ErrorFound on a result,
        /// comes out as one exception with a generic message, so the caller cannot tell which step
        /// failed. The backup field is replaced only after every read has succeeded, so a failed
        /// backup leaves any earlier _macroBackup as it was.
        /// </summary>
        private void backupCurrentMacro(String macro_number)
        {
            try
            {
                String index_save = "0x2c05";
                EmclMacro macro = new EmclMacro();

                #region Save to eeprom the instructions written

                Boolean ErrorFound;

                // The macro number is written first and recorded as the first instruction, so
                // writing the saved list back repeats this write before the per-line writes.
                MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(index_save, COMMUTATION_SENSOR_SUBINDEX, macro_number);
                ErrorFound = result.ErrorFound;
                if (ErrorFound) { throw new Exception(); }
                macro.Instructions.Add(new MacroInstruction(index_save, COMMUTATION_SENSOR_SUBINDEX, macro_number));

                // For each of 128 positions, the index i is written to subindex 0x02 and the value
                // is then read from subindex 0x03. Both the index write and the value read are
                // recorded as instructions, so the saved list alternates index and value and can
                // be written back with plain writes. Example: i = 10 writes "0xA" and records it,
                // then records whatever 0x03 returned.
                for (int i = 0; i < 128; i++)
                {
                    result = _myMC.writeMCObjectToNetworkConfirmed(index_save, "0x02", "0x" + i.ToString("X"));
                    ErrorFound = result.ErrorFound;
                    if (ErrorFound) { throw new Exception(); }
                    macro.Instructions.Add(new MacroInstruction(index_save, "0x02", "0x" + i.ToString("X")));

                    result = _myMC.readMCObjectFromNetworkConfirmed(index_save, "0x03");
                    ErrorFound = result.ErrorFound;
                    if (ErrorFound) { throw new Exception(); }
                    macro.Instructions.Add(new MacroInstruction(index_save, "0x03", result.Object.Value));
                }

                #endregion

                #region Save to eeprom the NRegisters written
                // Subindices 79 to 89 of 0x2c00 (keys "0x4F" to "0x59", eleven in all) are read
                // and kept by their subindex string. Each i gives a distinct hex string, so no key
                // is overwritten.
                String NregRange = "0x2c00";
                Dictionary<String, String> registers = new Dictionary<string, string>();

                for (int i = 79; i < 90; i++)
                {
                    result = _myMC.readMCObjectFromNetworkConfirmed(NregRange, "0x" + i.ToString("X"));
                    ErrorFound = result.ErrorFound;
                    if (ErrorFound) { throw new Exception(); }
                    registers["0x" + i.ToString("X")] = result.Object.Value;
                }

                #endregion

                // The backup object is built on the dispatcher thread. Invoke is synchronous, so
                // _macroBackup is already set when this method returns to the worker.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    this._macroBackup = new MotionMacroBackup();
                    this._macroBackup.Macro = macro;
                    this._macroBackup.Registers = registers;
                }));
            }
            catch (Exception)
            {
                // The original exception and its message are dropped; the caller sees only this
                // text.
                throw new Exception("Unable to backup current macro");
            }
        }

        /// <summary>
        /// Writes the macro number to 0x2c04 subindex 0x04 with confirmation. Either a failed
        /// confirmation or an exception from the call becomes "Unable to clear macro".
        /// </summary>
        private void clearMacro(String macro_number)
        {
            try
            {
                MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", macro_number);
                if (result.ErrorFound) { throw new Exception(); }
            }
            catch (Exception)
            {
                throw new Exception("Unable to clear macro");
            }
        }

        /// <summary>
        /// Clears macro "0x3c", then writes the saved instructions and registers back with
        /// confirmed writes. _macroBackup must already have been set by backupCurrentMacro.
        /// Otherwise the access below throws, and that is reported as "Unable to restore backup
        /// macro" like any other failure.
        /// </summary>
        private void restoreBackupMacro(String macro_number)
        {
            try
            {
                // The clear must be confirmed before any instruction is written; if it fails,
                // nothing is written back.
                EmclMacro macro = this._macroBackup.Macro;
                this.clearMacro("0x3c");

                MCObjectIOResult result;

                foreach (MacroInstruction instruction in macro.Instructions)
                {
                    // Writing stops at the first instruction whose value equals this literal. That
                    // instruction and all after it are skipped, while the register restore below
                    // still runs.
                    if (instruction.Value == "0xFFFFFFF1FFFFFFFF") break;
                    result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                    if (result.ErrorFound) { throw new Exception(); }
                }
                {
                    // Registers are written back after the instructions, each to 0x2c00 under its
                    // saved subindex, in the order the dictionary enumerates them. The first
                    // failed confirmation stops the rest.
                    String NregRange = "0x2c00";
                    foreach (KeyValuePair<string, string> pair in this._macroBackup.Registers)
                    {
                        result = _myMC.writeMCObjectToNetworkConfirmed(NregRange, pair.Key, pair.Value);
                        if (result.ErrorFound) { throw new Exception(); }
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Unable to restore backup macro");
            }
        }

        /// <summary>
        /// Starts the macro by writing its number to 0x2c04 subindex 0x07. The result of the write
        /// is not checked, so only an exception from the call becomes "Unable to run macro".
        /// </summary>
        private void runMacro(String macro_number)
        {
            try
            {
                _myMC.writeMCObjectToNetwork("0x2c04", "0x07", macro_number);
            }
            catch (Exception)
            {
                throw new Exception("Unable to run macro");
            }
        }

        /// <summary>
        /// Writes zero to subindices 1 to 12 of 0x2c08 with confirmation, then writes the macro
        /// number to 0x2c02 subindex 0x03 without confirmation. The confirmed results are not
        /// checked, so only a thrown exception ends the sequence early.
        /// </summary>
        private void stopMacroExecution(String macro_number)
        {
            try
            {
                Int32 limit = 12;
                for (int i = 1; i <= limit; i++)
                {
                    // The subindex string is "0x0" followed by hex digits, so i = 9 gives "0x09"
                    // and i = 12 gives "0x0C".
                    _myMC.writeMCObjectToNetworkConfirmed("0x2c08", "0x0" + i.ToString("X"), "0x0");
                }
                _myMC.writeMCObjectToNetwork("0x2c02", "0x03", macro_number);
            }
            catch (Exception)
            {
                throw new Exception("Unable to stop macro");
            }
        }

        #region WORKER THREAD - DOWNLOAD MACRO

        /// <summary>
        /// Runs on the download BackgroundWorker, with the MotionModes value as its argument. The
        /// first run backs up macro "0x3c"; every run then clears that macro and writes the
        /// instruction list for the mode. Errors set bErrorFound and, when the connection is up and
        /// the window has started, show a modal message. The catch blocks do not rethrow.
        /// </summary>
        private void MacroDownloadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // The backup runs only while bMackupDone is false.
            if (!bMackupDone)
            {
                try
                {
                    this.backupCurrentMacro("0x3c");
                }
                catch (Exception ex)
                {
                    // A failed backup is reported but does not stop the download below.
                    bErrorFound = true;
                    if (!_myMC.ConnectionLost && bWindowStarted)
                    {
                        // Invoke blocks this worker until the user closes the dialog, because
                        // ShowDialog runs on the dispatcher thread inside the invoked delegate.
                        Application.Current.Dispatcher.Invoke(
                            DispatcherPriority.Normal, 
                            (Action)(() => 
                            { 
                                var w = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, "Error found", ex.Message);
                                w.Owner = this.Window;
                                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                w.ShowDialog(); 
                            })
                        );
                    }
                }

                // The flag is set whether or not the backup succeeded, so while it stays set a
                // failed backup is not tried again on later downloads.
                bMackupDone = true;
                vmDownload.Message = "Initializing Motion";
            }

            try
            {
                // e.Argument must be a boxed MotionModes. Any other type makes the cast throw, and
                // that is reported through the catch below.
                MotionModes motion = (MotionModes)e.Argument;

                // Each listed mode clears macro "0x3c" and writes that mode's macro from
                // _motionMacros one instruction at a time. The first failed confirmation stops the
                // download with a mode-specific message and leaves the macro partly written.
                // Values not listed write nothing.
                switch (motion)
                {
                    case MotionModes.Position:
                        this.clearMacro("0x3c");

                        EmclMacro position = _motionMacros.PositionMacro;

                        foreach (MacroInstruction instruction in position.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound) { throw new Exception("Error downloading Position Motion macro"); }
                        }
                        break;

                    case MotionModes.Velocity:
                        this.clearMacro("0x3c");

                        EmclMacro velocity = _motionMacros.VelocityMacro;

                        foreach (MacroInstruction instruction in velocity.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound) { throw new Exception("Error downloading Velocity Motion macro"); }
                        }
                        break;

                    // Torque and Current both download the TorqueMacro.
                    case MotionModes.Torque:
                    case MotionModes.Current:
                        this.clearMacro("0x3c");

                        EmclMacro torque = _motionMacros.TorqueMacro;

                        foreach (MacroInstruction instruction in torque.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound) { throw new Exception("Error downloading Torque Motion macro"); }
                        }
                        break;

                    case MotionModes.Homing:
                        this.clearMacro("0x3c");

                        EmclMacro homing = _motionMacros.HomingMacro;

                        foreach (MacroInstruction instruction in homing.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound) { throw new Exception("Error downloading Homing macro"); }
                        }
                        break;

                    case MotionModes.Oscillation:
                        this.clearMacro("0x3c");

                        EmclMacro oscillation = _motionMacros.OscillationMacro;

                        foreach (MacroInstruction instruction in oscillation.Instructions)
                        {
                            MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (result.ErrorFound) { throw new Exception("Error downloading Oscillation macro"); }
                        }
                        break;

                    // Open loop downloads no macro; it only waits 200 ms before the worker
                    // completes.
                    case MotionModes.OpenLoop:
                        System.Threading.Thread.Sleep(200);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This is the same reporting path as a failed backup: set the flag, then show a
                // modal message only when the connection is up and the window has started.
                bErrorFound = true;
                if (!_myMC.ConnectionLost && bWindowStarted)
                {
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal, 
                        (Action)(() => {
                            var w = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, "Error found", ex.Message);
                            w.Owner = this.Window;
                            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            w.ShowDialog(); 
                        })
                    );
                }                
            }
        }

        /// <summary>
        /// Closes the download busy view when the worker ends, whether it finished normally or
        /// failed. The null check covers a completion when no busy view exists.
        /// </summary>
        private void MacroDownloadWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (vmDownload != null)
            {
                vmDownload.IsBusy = false;
                vmDownload.OnClose(null);
            }
        }

        #endregion

        #region WORKER THREAD - RESTORE BACKUP

        /// <summary>
        /// Restores the backup on a worker thread. Any failure sets bErrorFound and, when the
        /// connection is up and the window has started, shows a modal message.
        /// </summary>
        private void MacroRestoreBackupWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.restoreBackupMacro("0x3c");
            }
            catch (Exception ex)
            {
                bErrorFound = true;
                if (!_myMC.ConnectionLost && bWindowStarted)
                {
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (Action)(() => {
                            var w = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, "Error found", ex.Message);
                            w.Owner = this.Window;
                            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            w.ShowDialog();
                        })
                    );
                }
            }
        }

        /// <summary>
        /// Ends the restore busy state and closes its view once the worker returns.
        /// </summary>
        private void MacroRestoreBackupWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (vmRestoreBackup != null)
            {
                vmRestoreBackup.IsBusy = false;
                vmRestoreBackup.OnClose(null);
            }
        }

        #endregion

        #region WORKER THREAD - MOTION 

        /// <summary>
        /// Runs one motion test on the motion worker. It converts the user setpoint to native
        /// units, writes zero to 0x2430, writes the mode to 0x6060, moves the state machine to
        /// operation enabled and writes the first setpoint. It then polls at the configured period
        /// and shows the measured value. Each time _targetReached is set, it issues the next leg or
        /// leaves the loop. Finally it goes back to switched on unless the drive reports fault. An
        /// exception outside the per-poll try ends the run with an alert.
        /// </summary>
        private void WorkerMotionDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                #region CONFIGURATION

                // The resolution is recalculated before any unit conversion below in this run.
                _myMC.UnitsConverter.calculateResolution();

                MCObject actualPositionObject = _myMC.getObjectByIndex("0x6064", "0x0");
                MCObject actualVelocityObject = _myMC.getObjectByIndex("0x606c", "0x0");
                MCObject torqueObject = _myMC.getObjectByIndex("0x6077", "0x0");

                // Despite its name, actualVelocity holds the native setpoint for whichever mode is
                // active: target position, speed or torque. actualPosition holds the measured
                // start position in position mode and 0 otherwise. Later setpoint writes and
                // back-and-forth legs reuse these two values.
                Double actualPosition = 0;
                Double actualVelocity = 0;
                switch (_eMotionMode)
                {
                    case MotionModes.Position:
                        actualPositionObject = _myMC.readMCObjectFromNetwork(actualPositionObject);
                        actualPosition = _dt.getNumericValue32(actualPositionObject.Value);

                        // The conversion to native units and the boundary check happen only when
                        // _units is set; otherwise the entered number is used as a native value.
                        Double targetPositionValue = _dt.getNumericValueDouble(this.TargetPosition.ToString());
                        if (_units != null)
                        {
                            targetPositionValue = _myMC.UnitsConverter.positionUserToNative(targetPositionValue, this.PositionUnits);
                            targetPositionValue = _dt.checkBoundaries(targetPositionValue, DataTypeValue.INTEGER32);
                        }
                        // Example: a measured start of 1000 and a target of 500 give a setpoint of
                        // 1500 when relative and 500 when absolute. The result is rounded to a
                        // whole number before it is written.
                        if (this.IsRelativePosition) { actualVelocity = actualPosition + targetPositionValue; }
                        else { actualVelocity = targetPositionValue; }
                        actualVelocity = Math.Round(actualVelocity);
                        break;

                    case MotionModes.Velocity:
                        actualPosition = 0.0;
                        // The speed is converted and checked against the 32-bit integer type, the
                        // same as position; actualPosition stays 0 for this mode.
                        Double targetSpeed = _dt.getNumericValueDouble(this.TargetVelocity.ToString());
                        if (_units != null)
                        {
                            targetSpeed = _myMC.UnitsConverter.velocityUserToNative(targetSpeed, this.VelocityUnits);
                            targetSpeed = _dt.checkBoundaries(targetSpeed, DataTypeValue.INTEGER32);
                        }
                        actualVelocity = targetSpeed;
                        actualVelocity = Math.Round(actualVelocity);
                        break;

                    case MotionModes.Torque:
                    case MotionModes.Current:
                        actualPosition = 0;
                        Double torque = _dt.getNumericValueDouble(this.TargetTorque.ToString());
                        if (_units != null)
                        {
                            torque = _myMC.UnitsConverter.torqueUserToNative(torque, this.TorqueUnits);
                            // Torque is checked against the 16-bit integer type, matching the
                            // 16-bit decoding of 0x6077 below.
                            torque = _dt.checkBoundaries(torque, DataTypeValue.INTEGER16);
                        }
                        actualVelocity = torque;
                        actualVelocity = Math.Round(actualVelocity);
                        break;
                }

                // Starting values are decoded from the cached objects. Only position was read from
                // the device above; the displays are refreshed from fresh reads inside the loop.
                Int32 position = _dt.getNumericValue32(actualPositionObject.Value);
                Int32 velocity = _dt.getNumericValue32(actualVelocityObject.Value);
                Int16 _torque = _dt.getNumericValue16(torqueObject.Value);

                double position_user = 0;
                double velocity_user = 0;
                double torque_user = 0;

                // These flags are cleared before the first setpoint, so a value left over from an
                // earlier run cannot trigger a leg at once.
                this._targetReached = false;
                this._setpointAck = false;
                this._followingError = false;
                this._speed = false;

                #endregion

                #region PC COMMANDED

                // next_move allows exactly one return leg in non-cyclic back-and-forth runs.
                // cyclic_next alternates between the return leg and the outward leg in cyclic
                // runs.
                Boolean next_move = true;
                Boolean cyclic_next = true;

                #region Preset position to 0

                // 0x2430 is written with zero without confirmation. The start position used for
                // position moves was already read above, before this write.
                MCObject position_value = _myMC.getObjectByIndex("0x2430", "0x0");
                position_value.Value = "0x0";
                _myMC.writeMCObjectToNetwork(position_value);

                #endregion

                #region Configure motion mode
                // The value written to 0x6060 is 1 for Position, 3 for Velocity and 4 for Torque
                // or Current. For any other mode the object is written back with the value it
                // already held.
                MCObject opmode_value = _myMC.getObjectByIndex("0x6060", "0x0");
                switch (_eMotionMode)
                {
                    case MotionModes.Position:
                        opmode_value.Value = (1).ToString();
                        break;
                    case MotionModes.Velocity:
                        opmode_value.Value = (3).ToString();
                        break;
                    case MotionModes.Torque:
                    case MotionModes.Current:
                        opmode_value.Value = (4).ToString();
                        break;
                }
                _myMC.writeMCObjectToNetwork(opmode_value);
                #endregion

                // The state machine is enabled after the mode is set and before any setpoint or
                // control word is written.
                this._myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                
                MCObject controlWord = _myMC.getObjectByIndex("0x6040", "0x0");
                MCObject targetPosition = _myMC.getObjectByIndex("0x607a", "0x0");
                MCObject targetVelocity = _myMC.getObjectByIndex("0x60ff", "0x0");
                MCObject targetTorqueCurrent = _myMC.getObjectByIndex("0x6071", "0x0");

                switch (_eMotionMode)
                {
                    // Position uses two control word writes: 15 after the target is written, then
                    // 63. The pause between them applies only when the node is not a CAN node.
                    case MotionModes.Position:
                        #region Set Move Position
                        targetPosition.Value = actualVelocity.ToString();
                        _myMC.writeMCObjectToNetwork(targetPosition);
                        UInt16 move_position = 15;
                        // 15 formats as "0xF", and 63 below formats as "0x3F".
                        controlWord.Value = "0x" + move_position.ToString("X");
                        _myMC.writeMCObjectToNetwork(controlWord);
                        if (!_isCANNode) { System.Threading.Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME); }
                        #endregion

                        #region Enable Absolute Position Move
                        move_position = 63;
                        controlWord.Value = "0x" + move_position.ToString("X");
                        _myMC.writeMCObjectToNetwork(controlWord);
                        #endregion
                        break;

                    // Velocity writes only the speed setpoint; no control word is written for this
                    // mode.
                    case MotionModes.Velocity:
                        #region Set Move Speed
                        targetVelocity.Value = actualVelocity.ToString();
                        _myMC.writeMCObjectToNetwork(targetVelocity);
                        if (!_isCANNode) { System.Threading.Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME); }
                        #endregion
                        break;

                    case MotionModes.Torque:
                    case MotionModes.Current:
                        #region Set torque or current
                        // Here the value is set, the pause is taken, and only then is the torque
                        // or current setpoint sent.
                        targetTorqueCurrent.Value = actualVelocity.ToString();
                        if (!_isCANNode) { System.Threading.Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME); }
                        _myMC.writeMCObjectToNetwork(targetTorqueCurrent);
                        #endregion
                        break;
                }

                // The polling period comes from the "MotionPollingTime" configuration value. A
                // value that is not a number throws in Convert, which ends the run through the
                // outer catch before any polling.
                UInt32 pollingTimeInMilliseconds = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MotionPollingTime"));

                MCManager.Models.Timer myTimer = new MCManager.Models.Timer();
                // Two tick marks are kept: nTickStart paces every poll, and nTick5HzStart limits
                // how often the velocity display is read.
                var nTickStart = myTimer.getTick();
                var nTick5HzStart = myTimer.getTick();

                while (true)
                {
                    // Cancellation is checked on every pass, before timing, so a cancel request
                    // ends the loop within one sleep or one poll. e.Cancel marks the result as
                    // cancelled, and the state machine step after the loop still runs.
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        break;
                    }

                    var nTickEnd = myTimer.getTick();
                    double nElapsedMs = myTimer.getEllapsedMilliseconds(nTickStart, nTickEnd);

                    // A poll runs only once more than pollingTimeInMilliseconds has passed since
                    // the previous poll ended.
                    if (nElapsedMs > pollingTimeInMilliseconds)
                    {
                        #region GET INPUTS

                        // Any exception during a poll is swallowed, so one failed read or write
                        // does not end the run. The tick is still reset, and the next poll waits a
                        // full period.
                        try
                        {
                            if (_eMotionMode == MotionModes.Position)
                            {
                                actualPositionObject = _myMC.readMCObjectFromNetwork(actualPositionObject);
                                position = _dt.getNumericValue32(actualPositionObject.Value);

                                position_user = position;
                                if (_units != null)
                                {
                                    position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);
                                }
                                // Invoke makes the worker wait until the bound property is set;
                                // the value shown is rounded to two decimals.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => { ActualPosition = Math.Round(position_user, 2); }));
                            }
                            else if (_eMotionMode == MotionModes.Velocity)
                            {

                                var nTick5HzEnd = myTimer.getTick();
                                double n5HzElapsedMs = myTimer.getEllapsedMilliseconds(nTick5HzStart, nTick5HzEnd);

                                // Velocity is read at most once every 500 ms, even with a shorter
                                // polling period. With a 100 ms period, only about one poll in
                                // five or six reads 0x606c.
                                if (n5HzElapsedMs > 500)
                                {

                                    actualVelocityObject = _myMC.readMCObjectFromNetwork(actualVelocityObject);
                                    velocity = _dt.getNumericValue32(actualVelocityObject.Value);

                                    velocity_user = velocity;
                                    if (_units != null)
                                    {
                                        velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);
                                    }
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => { ActualVelocity = Math.Round(velocity_user, 2).ToString(); }));
                                    nTick5HzStart = myTimer.getTick();
                                }
                            }
                            else if (_eMotionMode == MotionModes.Torque || _eMotionMode == MotionModes.Current)
                            {
                                // Torque is read from 0x6077 on every poll and decoded as a 16-bit
                                // value before conversion.
                                torqueObject = _myMC.readMCObjectFromNetwork(torqueObject);
                                _torque = _dt.getNumericValue16(torqueObject.Value);
                                torque_user = _torque;

                                if (_units != null)
                                {
                                    torque_user = _myMC.UnitsConverter.torqueNativeToUser(torque_user, TorqueUnits);
                                }

                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => { ActualTorque = Math.Round(torque_user, 2).ToString(); }));
                            }

                            #endregion

                            #region SET OUTPUTS

                            // Position: when the target is reached, the flag is cleared and 15 is
                            // written to the control word. Without back-and-forth the loop ends
                            // there. A non-cyclic run makes one return to actualPosition and ends
                            // at the next target reached. A cyclic run alternates between the
                            // start and the setpoint until it is cancelled.
                            if (_eMotionMode == MotionModes.Position)
                            {
                                if (this._targetReached)
                                {
                                    this._targetReached = false;

                                    UInt16 _move_position;            
                                    _move_position = 15;
                                    controlWord.Value = "0x" + _move_position.ToString("X");
                                    _myMC.writeMCObjectToNetwork(controlWord);
                                    if (!_isCANNode) { System.Threading.Thread.Sleep(ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME); }
                                    if (this.IsBackAndForward)
                                    {
                                        if (this.IsCyclic)
                                        {
                                            if (cyclic_next)
                                            {
                                                // Cyclic example: with a start of 0 and a setpoint
                                                // of 1500, the first arrival waits SleepGoBack and
                                                // sends 0, the next waits SleepCycles and sends
                                                // 1500, and so on.
                                                System.Threading.Thread.Sleep(this.SleepGoBack);
                                                targetPosition.Value = actualPosition.ToString();
                                                cyclic_next = false;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(this.SleepCycles);
                                                targetPosition.Value = actualVelocity.ToString();
                                                cyclic_next = true;
                                            }
                                            // The new target is written first and then 63, the
                                            // same value that started the first move.
                                            _myMC.writeMCObjectToNetwork(targetPosition);

                                            _move_position = 63;
                                            controlWord.Value = "0x" + _move_position.ToString("X");
                                            _myMC.writeMCObjectToNetwork(controlWord);
                                        }
                                        else
                                        {
                                            if (next_move)
                                            {
                                                next_move = false;
                                                System.Threading.Thread.Sleep(this.SleepGoBack);
                                                targetPosition.Value = actualPosition.ToString();
                                                _myMC.writeMCObjectToNetwork(targetPosition);

                                                _move_position = 63;
                                                controlWord.Value = "0x" + _move_position.ToString("X");
                                                _myMC.writeMCObjectToNetwork(controlWord);
                                            }
                                            else
                                            {
                                                // The single return leg has already been sent, so
                                                // this arrival ends the run.
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (_eMotionMode == MotionModes.Velocity)
                            {
                                // Velocity: each time _targetReached is set, the flag is cleared
                                // and the next leg is chosen. Unlike position, no control word is
                                // written here, only the speed setpoint.
                                if (this._targetReached)
                                {
                                    this._targetReached = false;

                                    if (this.IsBackAndForward)
                                    {
                                        if (this.IsCyclic)
                                        {
                                            if (cyclic_next)
                                            {
                                                System.Threading.Thread.Sleep(this.SleepGoBack);
                                                // The return leg uses the negated setpoint, so 2000
                                                // becomes -2000; the next cyclic leg sends 2000
                                                // again after SleepCycles.
                                                targetVelocity.Value = ((-1) * actualVelocity).ToString();
                                                cyclic_next = false;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(this.SleepCycles);
                                                targetVelocity.Value = actualVelocity.ToString();
                                                cyclic_next = true;
                                            }
                                            _myMC.writeMCObjectToNetwork(targetVelocity);
                                        }
                                        else
                                        {
                                            if (next_move)
                                            {
                                                next_move = false;
                                                System.Threading.Thread.Sleep(this.SleepGoBack);
                                                targetVelocity.Value = ((-1) * actualVelocity).ToString();
                                                _myMC.writeMCObjectToNetwork(targetVelocity);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (_eMotionMode == MotionModes.Torque || _eMotionMode == MotionModes.Current)
                            {
                                // Torque and current legs follow the velocity pattern of negating
                                // the setpoint, but with no sleep between legs.
                                if (_targetReached)
                                {
                                    _targetReached = false;

                                    #region Enable Torque Current
                                    if (this.IsBackAndForward)
                                    {
                                        if (this.IsCyclic)
                                        {
                                            if (cyclic_next)
                                            {
                                                // The return leg negates the torque or current
                                                // setpoint, so 300 becomes -300.
                                                targetTorqueCurrent.Value = ((-1) * actualVelocity).ToString();
                                                cyclic_next = false;
                                            }
                                            else
                                            {
                                                targetTorqueCurrent.Value = actualVelocity.ToString();
                                                cyclic_next = true;
                                            }
                                            _myMC.writeMCObjectToNetwork(targetTorqueCurrent);
                                        }
                                        else
                                        {
                                            if (next_move)
                                            {
                                                next_move = false;
                                                targetTorqueCurrent.Value = ((-1) * actualVelocity).ToString();
                                                _myMC.writeMCObjectToNetwork(targetTorqueCurrent);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                            }

                            #endregion
                        }
                        catch (Exception)
                        {
                        }

                        // The period is measured from the end of the poll, so the time the poll
                        // itself takes adds to the gap between polls.
                        nTickStart = myTimer.getTick();
                    }
                    else
                    {
                        // Between polls the worker sleeps 50 ms minus the elapsed time, and at
                        // least 1 ms; for example, 20 ms elapsed gives 30 ms. The subtraction is
                        // unsigned, so past 50 ms (possible with a longer polling period) it
                        // wraps. The cast to Int32 then turns it negative and Math.Max gives 1 ms:
                        // 60 ms becomes 4294967286, then -10, then 1.
                        UInt32 sleepTimeInMilliseconds = 50u - (UInt32)nElapsedMs;
                        System.Threading.Thread.Sleep(Math.Max(1, (Int32)sleepTimeInMilliseconds));
                    }
                }

                #endregion

                #region Back to switched on

                // After the loop ends by break or cancel, the state machine goes back to switched
                // on, but the state is left alone if the drive reports fault.
                if (_myMC.getCurrentState() != EStateMachineStatusManaged.Fault)
                {
                    this._myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from setup, the first setpoint writes or the final state change is
                // shown as a RadWindow alert owned by Window. In that case the state machine step
                // after the loop does not run.
                Application.Current.Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    (Action)(() => {
                        RadWindow.Alert(new DialogParameters()
                        {
                            Header = "Error found",
                            Content = ex.Message,
                            Owner = Window
                        });
                    })
                );
            }
        }

        #endregion

        #endregion
    }
}

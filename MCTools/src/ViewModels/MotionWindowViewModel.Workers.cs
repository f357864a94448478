/*
 * Drives a motion controller from background workers and keeps the window's bound properties
 * current. The homing worker saves the watchdog and operation-mode values, then disables the
 * watchdog. It switches to position mode, enables operation, and writes a zero target and two
 * control words. It then polls actual position until cancelled or until _targetReached is set, and
 * writes the saved values back. A separate worker re-reads the status word until the homing
 * completion handler cancels it. The open-loop worker writes mode, voltage and frequency
 * setpoints, enables operation, then ramps voltage and refreshes the applied-voltage readout until
 * cancelled. Worker threads reach the UI only through the application dispatcher.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using MCManager.Views;
using MCTools.Models;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        #region Go Home Worker Methods
        /// <summary>
        /// Runs on the BackgroundWorker thread, and sender must be that worker because its
        /// CancellationPending is read without a null check. Every failure ends in one error
        /// dialog. The finally block always requests switch-on-disabled, even after a cancelled or
        /// failed run.
        /// </summary>
        private void GoHomeWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            try
            {
                // Resolution is recalculated before any position is converted. The flags are
                // cleared so that a _targetReached left true from an earlier run does not end this
                // loop on its first read.
                _myMC.UnitsConverter.calculateResolution();
                _targetReached = false;
                _homingAttained = false;
                _homingError = false;

                // Prepare read object
                var myActualPositionObject = _myMC.getObjectByIndex("0x6064", "0x0");

                // Raw position as read from the controller; position_user holds the same value
                // after conversion to the user's position units.
                var actualPositionInt = 0;

                double position_user = 0;

                // Disable Watch Dog
                MCObject watchDogObj;
                watchDogObj = _myMC.getObjectByIndex("0x2430", "0x0"); // WatchDog Object
                // The current watchdog value is kept so that it can be written back once the
                // polling loop has finished.
                var currentWatchDogValue = watchDogObj.Value;
                watchDogObj.Value = "0x0";
                _myMC.writeMCObjectToNetwork(watchDogObj);

                // Set Operation mode To Position
                MCObject modesObj;
                modesObj = _myMC.getObjectByIndex("0x6060", "0x0"); // Modes of Operation Object
                // Same save-and-restore as the watchdog: the prior mode is written back after
                // homing finishes.
                var currentModeValue = modesObj.Value;
                modesObj.Value = "1"; // Mode Position
                _myMC.writeMCObjectToNetwork(modesObj);

                // Objet Control Word
                var objCtrlWord = _myMC.getObjectByIndex("0x6040", "0x0");

                var objDest = _myMC.getObjectByIndex("0x607a", "0x0");

                // Set Controller in Operation Enable -- As Position Mode
                _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                // The destination object is written with 0 before either control word goes out.
                double pos = 0;
                objDest.Value = pos.ToString(); // Move our Object to zero position
                _myMC.writeMCObjectToNetwork(objDest);

                // Send Activation Bit
                ushort cmd;
                // Control words are sent as hex text, so 0xF becomes "0xF" and 0x3F becomes
                // "0x3F". The second value adds bits 4 and 5 to the first.
                cmd = 0xF;
                objCtrlWord.Value = "0x" + cmd.ToString("X");
                _myMC.writeMCObjectToNetwork(objCtrlWord);

                // Send Homing Bit
                cmd = 0x3F;
                objCtrlWord.Value = "0x" + cmd.ToString("X");
                _myMC.writeMCObjectToNetwork(objCtrlWord);

                var timerObj = new MCManager.Models.Timer();

                // tickI marks the start of the current polling interval and is reset after each
                // read attempt, so reads happen about once per OPEN_LOOP_POLLING_ms.
                var tickI = timerObj.getTick();
                // The loop ends only on cancellation, which sets e.Cancel, or when _targetReached
                // is found true after a successful position read.
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    var tickF = timerObj.getTick();
                    var ellapsedTime = timerObj.getEllapsedMilliseconds(tickI, tickF);

                    if (ellapsedTime > OPEN_LOOP_POLLING_ms)
                    {
                        try
                        {

                            // Read failures inside the loop are swallowed, so a failed read skips
                            // one update instead of ending homing. tickI is still reset
                            // afterwards.
                            myActualPositionObject = _myMC.readMCObjectFromNetwork(myActualPositionObject);

                            // The value is parsed as a 32-bit number and converted only when
                            // _units is set; otherwise the raw value is shown.
                            actualPositionInt = _dt.getNumericValue32(myActualPositionObject.Value);
                            position_user = actualPositionInt;

                            // converts position_user in our current position user unit
                            if (_units != null) // in theory, there's always a _units object
                                position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                            // ActualPosition is set through the dispatcher because this code runs
                            // on the worker thread. It is rounded to two decimals, e.g. 12.3456
                            // shows as 12.35.
                            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                ActualPosition = Math.Round(position_user, 2);
                            }
                            ));

                            if (_targetReached) break;
                        }
                        catch (Exception)
                        { }
                        tickI = timerObj.getTick();
                    }
                    else
                    {
                        // Between reads the thread sleeps for the rest of a 50 ms window, and
                        // never less than 1 ms. For example, 20 ms elapsed gives a 30 ms sleep.
                        var sleepTime = 50u - (uint)ellapsedTime;
                        Thread.Sleep(Math.Max(1, (int)sleepTime));
                    }
                }

                // The drive is disabled after the loop unless it is in fault, so a fault state is
                // left untouched.
                if (_myMC.getCurrentState() != EStateMachineStatusManaged.Fault)
                {
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                }

                // One last read after the loop makes the displayed position match where the axis
                // stopped, including after a cancel.
                myActualPositionObject = _myMC.readMCObjectFromNetwork(myActualPositionObject);

                actualPositionInt = _dt.getNumericValue32(myActualPositionObject.Value);
                position_user = actualPositionInt;

                // converts position_user in our current position user unit
                if (_units != null) // in theory, there's always a _units object
                    position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ActualPosition = Math.Round(position_user, 2);
                }
                ));

                // Restore wath dog
                watchDogObj.Value = currentWatchDogValue;
                // The saved watchdog and mode values are written back only after the drive has
                // been asked to disable.
                _myMC.writeMCObjectToNetwork(watchDogObj);

                // Restore Operation mode
                modesObj.Value = currentModeValue;
                _myMC.writeMCObjectToNetwork(modesObj);
            }
            catch (Exception ex)
            {
                // No dialog appears once ConnectionLost is set. Otherwise the dialog is built on
                // the UI thread through the dispatcher, with the window as owner.
                if (_myMC.ConnectionLost == false)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               UserInteractionWindow uiw = new UserInteractionWindow(
                                   UserWindowType.Error, "Error found", ex.Message);
                               uiw.Owner = Window;
                               uiw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                               uiw.ShowDialog();
                           }
                       ));
                }
            }
            finally
            {
                try
                {
                    // This disable request runs on every exit path, including cancellation and the
                    // exception path, and it does not check for a fault state first.
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                }
                catch (Exception ex)
                {
                    if (_myMC.ConnectionLost == false)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                               new Action(() =>
                               {
                                   UserInteractionWindow uiw = new UserInteractionWindow(
                                       UserWindowType.Error, "Error found", ex.Message);
                                   uiw.Owner = Window;
                                   uiw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                   uiw.ShowDialog();
                               }
                           ));
                    }
                }
            }
        }
        /// <summary>
        /// Runs however homing ended. It stops the status-word poller, disables the watchdog
        /// through the controller and resets the homing buttons.
        /// </summary>
        private void GoHomeWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // CancelAsync is called only when the poller supports cancellation, because
            // BackgroundWorker throws InvalidOperationException otherwise.
            if (_bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation)
                _bWorkerCANopenStatuswordPolling.CancelAsync();

            _myMC.DisableWatchDog();

            initButtonsHoming();
        }
        #endregion

        #region Polling CANopen Statusword
        /// <summary>
        /// Read Statusword object from controller via CANopen
        /// </summary>
        private void WorkerCANopenStatuswordPollingDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // Returns at once when getObjectByIndex finds no status-word object. Otherwise it
            // reads the object every CAN_OPEN_STATUSWORD_REQUEST_TIME until cancelled.
            MCObject SWObject = _myMC.getObjectByIndex(STATUSWORD_REGISTER_INDEX, "0x00");
            if (SWObject != null)
            {
                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // The value returned by the read is not used here.
                    _myMC.readMCObjectFromNetwork(SWObject);
                    Thread.Sleep(CAN_OPEN_STATUSWORD_REQUEST_TIME);
                }
            }
        }
        /// <summary>
        /// Empty: the poller needs no cleanup after it stops.
        /// </summary>
        private void WorkerCANopenStatuswordPollingWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region WorkerOpenLoop
        /// <summary>
        /// Any failed setup step throws and goes straight to the error dialog, before the drive is
        /// enabled. The loop below exits only on cancellation, which is why e.Cancel is set after
        /// it.
        /// </summary>
        private void WorkerOpenLoopDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            try
            {
                // User motion values are applied before the first write. The watchdog write must
                // be confirmed, and an error result stops the run before the mode changes.
                setUserMotionValues();

                MCObjectIOResult mcObjIO_Result;

                // Disable Watch Dog
                mcObjIO_Result = _myMC.writeMCObjectToNetworkConfirmed("0x2430", "0x0", "0");
                if (mcObjIO_Result.ErrorFound)
                {
                    throw new Exception();
                }

                // Set Open Loop
                string openLoopString = "-2";
                // Mode "-2" is written when _useOpenLoopVector is set, and "-1" otherwise.
                if (!_useOpenLoopVector)
                {
                    openLoopString = "-1";
                }

                mcObjIO_Result = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", openLoopString);
                if (mcObjIO_Result.ErrorFound)
                {
                    throw new Exception();
                }

                // Set Setpoint Voltage Value
                if (mcObj_targetVoltage != null)
                {
                    // Setpoints are sent as the decimal text of TargetVoltage and TargetFrequency.
                    // A missing setpoint object stops the run.
                    mcObj_targetVoltage.Value = TargetVoltage.ToString();
                    mcObjIO_Result = _myMC.writeMCObjectToNetworkConfirmed(mcObj_targetVoltage);
                    if (mcObjIO_Result.ErrorFound)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }

                // Set Desired Frequency Value
                if (mcObj_targetFrequency != null)
                {
                    mcObj_targetFrequency.Value = TargetFrequency.ToString();
                    mcObjIO_Result = _myMC.writeMCObjectToNetworkConfirmed(mcObj_targetFrequency);
                }
                else
                {
                    throw new Exception();
                }

                // The applied-voltage object is read once before the loop, so the readout
                // calculation has a value even before the first periodic read.
                var mcObj_actualVoltage = _myMC.getObjectByIndex("0x6079", "0x0");
                if (mcObj_actualVoltage != null)
                {
                    // Starting with 0 so user can see at start that a value is applied
                    mcObj_actualVoltage = _myMC.readMCObjectFromNetwork(mcObj_actualVoltage);
                    
                    RealAppliedVoltageValue = 0;
                    OnPropertyChanged("RealAppliedVoltageValue");
                }
                else
                {
                    throw new Exception();
                }

                if (mcObjIO_Result.ErrorFound)
                {
                    throw new Exception();
                }

                // Set Controller in Operation Enable
                _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                // The ramp starts from the voltage already written during setup, so a pass changes
                // nothing unless TargetVoltage has been edited since.
                var currentTargetVoltage = TargetVoltage;
                var currentTargetFrequency = TargetFrequency;
                // cont counts down once per pass, and the bus read fires on the pass where cont
                // was 0 before the decrement. With a maximum of N the read happens every N+1
                // passes; for N = 4 that is passes 5, 10, 15.
                byte cont = BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE;
                var busVoltageReadRequired = false;
                // Each pass has its own try, so a failed read or write skips that pass without
                // stopping the loop. Every pass ends with a sleep of OPEN_LOOP_POLLING_ms.
                while (worker.CancellationPending == false)
                {
                    try
                    {
                        busVoltageReadRequired = false;

                        // If new Voltage Value has been introduced
                        if (currentTargetVoltage != TargetVoltage)
                        {
                            // Update currentTargetVoltage with a 1Volt change steps
                            if (currentTargetVoltage > TargetVoltage)
                            {
                                // Voltage moves toward TargetVoltage by at most 1000 per pass and
                                // stops exactly on it. Going from 0 to 2500 writes 1000, 2000,
                                // 2500, and Math.Max does the same on the way down.
                                currentTargetVoltage = (short)Math.Max(currentTargetVoltage - 1000, TargetVoltage);
                            }
                            else
                            {
                                currentTargetVoltage = (short)Math.Min(currentTargetVoltage + 1000, TargetVoltage);
                            }

                            mcObj_targetVoltage.Value = currentTargetVoltage.ToString();
                            _myMC.writeMCObjectToNetwork(mcObj_targetVoltage);

                            busVoltageReadRequired = true;
                        }

                        // If New Frequency Value has been introduced
                        if (currentTargetFrequency != TargetFrequency)
                        {
                            // Frequency is written as entered, with no ramp.
                            mcObj_targetFrequency.Value = TargetFrequency.ToString();
                            _myMC.writeMCObjectToNetwork(mcObj_targetFrequency);
                        }

                        // DC Bus should be read every X cicles of command value change to prevent oscillations
                        if (cont-- == 0)
                        {
                            cont = BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE;

                            mcObj_actualVoltage = _myMC.readMCObjectFromNetwork(mcObj_actualVoltage);
                            busVoltageReadRequired = true;
                        }

                        if (busVoltageReadRequired)
                        {
                            // The readout is |read value × currentTargetVoltage| / 32767000,
                            // rounded to 2 decimals. For example, 16384 with a voltage of 10000
                            // gives about 5.00015, shown as 5.0. After a ramp step it is
                            // recomputed from the last read value.
                            RealAppliedVoltageValue = Math.Abs(Math.Round(((double)_dt.getNumericValueU32(mcObj_actualVoltage.Value) * currentTargetVoltage) / 32767000.0, 2));
                            OnPropertyChanged("RealAppliedVoltageValue");

                            busVoltageReadRequired = false;
                        }
                    }
                    catch
                    {
                    }

                    Thread.Sleep(OPEN_LOOP_POLLING_ms);
                }

                e.Cancel = true;
            }
            catch (Exception ex)
            {
                if (_myMC.ConnectionLost == false)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               UserInteractionWindow uiw = new UserInteractionWindow(
                                   UserWindowType.Error, "Error found", ex.Message);
                               uiw.Owner = Window;
                               uiw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                               uiw.ShowDialog();
                           }
                       ));
                }
            }
        }
        /// <summary>
        /// Cleanup runs on the UI thread and only when open loop was started. It disables the drive
        /// unless it is in fault and disables the watchdog. Errors go to ShowError, and the flags
        /// and values are still reset afterwards.
        /// </summary>
        private void WorkerOpenLoopWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (bOpenLoopStarted == true)
                    {
                        try
                        {
                            if (_myMC.getCurrentState() != EStateMachineStatusManaged.Fault)
                            {
                                _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                            }
                            _myMC.DisableWatchDog();
                        }
                        catch (Exception ex)
                        {
                            ShowError("Error found", ex.Message);
                        }

                        bOpenLoopStarted = false;

                        StartMotionEnabled = true;

                        // Zeroing TargetVoltage makes the next run's first voltage setpoint 0
                        // unless the user enters another value.
                        TargetVoltage = 0;
                        RealAppliedVoltageValue = 0;
                        OnPropertyChanged("RealAppliedVoltageValue");
                    }
                }
            ));
        }
        #endregion

        /// <summary>
        /// Swaps between the default and open-loop sizes only when the window is exactly at the
        /// other mode's size, so a window resized by the user is left alone. For example, switching
        /// to OpenLoop at default size grows the window to the open-loop size. When
        /// _bModeChangedFromComand is set, one call is skipped and the flag is cleared.
        /// </summary>
        private void resizeWindowByMode(MotionModes sMode)
        {
            if(Window != null)
            {
                if (_bModeChangedFromComand == true)
                {
                    _bModeChangedFromComand = false;
                }
                else
                {
                    switch(sMode)
                    {
                        case MotionModes.OpenLoop:
                            if(Window.Width == dCDefaultWindowWidth && Window.Height == dCDefaultWindowHeight)
                            {
                                Window.Width = dCOpenLoopWindowWidth;
                                Window.Height = dCOpenLoopWindowHeight;
                            }
                            break;
                        default:
                            if(Window.Width == dCOpenLoopWindowWidth && Window.Height == dCOpenLoopWindowHeight)
                            {
                                Window.Width = dCDefaultWindowWidth;
                                Window.Height = dCDefaultWindowHeight;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Must be called on the UI thread because it creates and shows a modal window. Nothing is
        /// shown once ConnectionLost is set.
        /// </summary>
        private void ShowError(string sHeader, string sMessage)
        {
            if (_myMC.ConnectionLost == false)
            {
                UserInteractionWindow uiw = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                uiw.Owner = Window;
                uiw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                uiw.ShowDialog();
            }
        }
    }
}

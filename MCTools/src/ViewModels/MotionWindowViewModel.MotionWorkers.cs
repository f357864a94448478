/*
 * Runs a drive motion test on a background worker and keeps the trajectory chart of the motion
 * window. The DoWork handler recalculates resolutions, loads the move values and writes the
 * operating mode that matches _eMotionMode. It then enables the drive, starts macro 0x3c and polls
 * one actual value until cancelled, passing each reading to the UI thread. After cancellation it
 * requests SWITCHED_ON and takes a final reading, and the completion handler then cancels the
 * statusword polling worker, disables the watchdog and re-enables the start button. The chart
 * helpers need createTrajectoryChannels to run first, because they all use _channels.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MCManager.Views;
using MCManager.Models;
using MCManager.Models.Enums;
using COMMNETAPI;
using MCTools.Views;
using MCTools.Models;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs on the worker thread, so every bound property is set through
        /// Application.Current.Dispatcher.Invoke, which waits until the UI thread has applied it.
        /// The polling loop can only end through a cancellation request. Any failure before the
        /// loop, such as a failed confirmed write, goes to the outer catch and skips the idle step
        /// and the final reading.
        /// </summary>
        private void WorkerMotionWithMacrosDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            try
            {
                // Set axis resolutions again before start MOTION WITH MCL_PREC MACROS
                _myMC.UnitsConverter.calculateResolution();

                // Set all the motion values of the current move set
                setUserMotionValues();

                // These object handles are kept and passed back to readMCObjectFromNetwork in the
                // loop, and the refreshed object it returns replaces them.
                MCObject position = _myMC.getObjectByIndex("0x6064", "0x0");
                MCObject velocity = _myMC.getObjectByIndex("0x606c", "0x0");
                MCObject torque = _myMC.getObjectByIndex("0x6077", "0x0");

                // Decodes the values these objects hold at this point: position and velocity as
                // 32-bit, torque as 16-bit to match the short type.
                int actual_position = _dt.getNumericValue32(position.Value);
                int actual_velocity = _dt.getNumericValue32(velocity.Value);
                short actual_torque = _dt.getNumericValue16(torque.Value);

                // Polling variables
                double position_user = 0, velocity_user = 0, torque_user = 0;

                // If the result reports ErrorFound, the run stops here, before any mode is written
                // or the drive is enabled. The bare exception goes to the outer catch, which shows
                // its default message.
                var res4 = _myMC.writeMCObjectToNetworkConfirmed("0x2430", "0x0", "0");
                if (res4.ErrorFound == true)
                {
                    throw new Exception();
                }

                // The mode value is written before the drive is enabled and before the macro
                // starts. For example, PROFILE_VELOCITY writes 3 and both torque modes write 4,
                // while both position modes and any other mode fall through to 1.
                switch (_eMotionMode)
                {
                    case MotionModes.Velocity:
                        {
                            res4 = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "3");
                            break;
                        }
                    case MotionModes.Torque:
                    case MotionModes.CyclicSyncTorque:
                        {
                            res4 = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "4");
                            break;
                        }
                    case MotionModes.InterpolatedPosition:
                    case MotionModes.Position:
                    default:
                        {
                            res4 = _myMC.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "1");
                            break;
                        }
                }

                if (res4.ErrorFound == true)
                {
                    throw new Exception();
                }

                // The order is mode write, then enable, then macro start.
                _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                runMacro("0x3c");
                // Set only after the macro has been started, and cleared only when the loop sees a
                // cancellation request.
                bMovementStarted = true;

                // Minimum gap between polls, read from configuration. Because an idle pass sleeps
                // 200 ms, the real cadence is at least about 200 ms. With a setting of 100, the
                // first check sees 0 ms elapsed and sleeps, the next sees about 200 ms and polls,
                // then last_ms is reset and the cycle repeats.
                uint UPDATE_INTERVAL_MS = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MotionPollingTime"));
                // An extra gate that applies only to velocity reads, on top of the poll interval.
                // With the 200 ms cadence, the checks at about 200 and 400 ms fail and the one
                // near 600 ms reads, so velocity refreshes roughly every 600 ms.
                double velocity_loop_millisecond = 500;

                // Both stamps start from the same tick, so the first poll and the first velocity
                // read are measured from the start of motion.
                Timer timer = new Timer();
                long last_ms = timer.getTick();
                long velocity_loop_last_ms = timer.getTick();
                long now_ms;
                double ms_elapsed;
                double ms_elapsed_vel;

                while (true)
                {
                    // Stops the macro first, then sets e.Cancel so the completion handler sees a
                    // cancelled run. The break is the only exit from the loop.
                    if (worker.CancellationPending == true)
                    {
                        stopMacroExecution("0x3c");
                        e.Cancel = true;
                        bMovementStarted = false;
                        break;
                    }
                    else
                    {
                        now_ms = timer.getTick();
                        ms_elapsed = timer.getEllapsedMilliseconds(last_ms, now_ms);
                        // The test is strictly greater, so an elapsed time equal to the interval
                        // still waits one more sleep.
                        if (ms_elapsed > UPDATE_INTERVAL_MS)
                        {
                            // A failed read is swallowed so that it doesn't end the test. last_ms
                            // is still reset below, so the next attempt waits a full interval.
                            try
                            {
                                // Only the value for the active mode is read: position for the two
                                // position modes, velocity for profile velocity, torque for the
                                // torque modes. Any other mode reads nothing and keeps looping
                                // until cancelled.
                                if (_eMotionMode == MotionModes.InterpolatedPosition || _eMotionMode == MotionModes.Position)
                                {
                                    position = _myMC.readMCObjectFromNetwork(position);
                                    actual_position = _dt.getNumericValue32(position.Value);
                                    position_user = actual_position;

                                    // When _units is null, the raw drive value is shown without
                                    // conversion.
                                    if (null != _units)
                                    {
                                        position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);
                                    }

                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(() =>
                                        {
                                            // Rounded to two decimals, so 12.3456 becomes 12.35.
                                            // Position is stored as a number, while velocity and
                                            // torque below are stored as strings.
                                            this.ActualPosition = Math.Round(position_user, 2);
                                        }));
                                }
                                else if (_eMotionMode == MotionModes.Velocity)
                                {
                                    // Read velocity every 500 milliseconds stated by ETG
                                    now_ms = timer.getTick();
                                    ms_elapsed_vel = timer.getEllapsedMilliseconds(velocity_loop_last_ms, now_ms);
                                    if (ms_elapsed_vel > velocity_loop_millisecond)
                                    {
                                        
                                        velocity = _myMC.readMCObjectFromNetwork(velocity);
                                        actual_velocity = _dt.getNumericValue32(velocity.Value);
                                        velocity_user = actual_velocity;

                                        if (null != _units)
                                        {
                                            velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);
                                        }

                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            new Action(() =>
                                            {
                                                this.ActualVelocity = Math.Round(velocity_user, 2).ToString();
                                            }));

                                        // Reset to a fresh tick after the read rather than to
                                        // now_ms, so the time spent reading and dispatching counts
                                        // toward the next 500 ms gap.
                                        velocity_loop_last_ms = timer.getTick();
                                    }
                                }
                                else if (_eMotionMode == MotionModes.Torque || _eMotionMode == MotionModes.CyclicSyncTorque)
                                {
                                    torque = _myMC.readMCObjectFromNetwork(torque);
                                    actual_torque = _dt.getNumericValue16(torque.Value);
                                    torque_user = actual_torque;

                                    if (null != _units)
                                    {
                                        torque_user = _myMC.UnitsConverter.torqueNativeToUser(torque_user, TorqueUnits);
                                    }

                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(() =>
                                        {
                                            this.ActualTorque = Math.Round(torque_user, 2).ToString();
                                        }));
                                }
                            }
                            catch (Exception)
                            {
                                // Do Nothing, state polling will take care of it
                            }

                            // Reset after the poll work, so the interval runs from the end of one
                            // poll to the next check.
                            last_ms = timer.getTick();

                        }
                        else
                        {
                            // Fixed sleep between checks, so a cancellation request is noticed
                            // within about 200 ms plus any read already in progress.
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                // Put inverter in idle state
                if (_myMC.getCurrentState() != EStateMachineStatusManaged.NotReadyToSwitchOn)
                {
                    // Reached only after cancellation. A drive in NOT_READY_TO_SWITCH_ON is left
                    // as it is, and any other state is asked to move to SWITCHED_ON, out of
                    // OPERATION_ENABLED.
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                }

                // Take last valid value and set in output variable
                try
                {
                    
                    // Takes one last reading after the idle request, with the same mode branching
                    // as the loop, so the window shows the value at stop.
                    if (_eMotionMode == MotionModes.InterpolatedPosition || _eMotionMode == MotionModes.Position)
                    {
                        position = _myMC.readMCObjectFromNetwork(position);
                        actual_position = _dt.getNumericValue32(position.Value);
                        position_user = actual_position;

                        if (null != _units)
                        {
                            position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                this.ActualPosition = Math.Round(position_user, 2);
                            }));
                    }
                    else if (_eMotionMode == MotionModes.Velocity)
                    {
                        // Read velocity every 500 milliseconds stated by ETG
                        now_ms = timer.getTick();
                        ms_elapsed_vel = timer.getEllapsedMilliseconds(velocity_loop_last_ms, now_ms);
                        // The 500 ms gate still applies here. If less than 500 ms has passed since
                        // the last velocity read, no final read is made and the displayed velocity
                        // stays as it was.
                        if (ms_elapsed_vel > velocity_loop_millisecond)
                        {
                            velocity = _myMC.readMCObjectFromNetwork(velocity);
                            actual_velocity = _dt.getNumericValue32(velocity.Value);
                            velocity_user = actual_velocity;

                            if (null != _units)
                            {
                                velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);
                            }

                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                new Action(() =>
                                {
                                    this.ActualVelocity = Math.Round(velocity_user, 2).ToString();
                                }));

                            velocity_loop_last_ms = timer.getTick();
                        }
                    }
                    else if (_eMotionMode == MotionModes.Torque || _eMotionMode == MotionModes.CyclicSyncTorque)
                    {
                        torque = _myMC.readMCObjectFromNetwork(torque);
                        actual_torque = _dt.getNumericValue16(torque.Value);
                        torque_user = actual_torque;

                        if (null != _units)
                        {
                            torque_user = _myMC.UnitsConverter.torqueNativeToUser(torque_user, TorqueUnits);
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                this.ActualTorque = Math.Round(torque_user, 2).ToString();
                            }));
                    }
                   
                }
                catch (Exception)
                {
                    // Do Nothing, state polling will take care of it
                }
            }
            catch (Exception ex)
            {
                // The dialog is skipped when the connection was lost. Invoke waits for the UI
                // thread and ShowDialog blocks until the box is closed, so the worker doesn't
                // complete until the user closes it.
                if (_myMC.ConnectionLost == false)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        var messageWindow = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                        messageWindow.Owner = this.Window;
                        messageWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        messageWindow.ShowDialog();
                    }));
                }
                return;
            }
        }

        /// <summary>
        /// Cleanup for the other motion worker, with the same steps as
        /// WorkerMotionWithMacrosWorkCompleted. CancelAsync only requests a stop and throws if the
        /// worker doesn't support cancellation, which is why the flag is checked first.
        /// </summary>
        private void WorkerMotionWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation.
                _bWorkerCANopenStatuswordPolling.CancelAsync();
            }

            // The watchdog is disabled on the UI thread, and setting StartMotionEnabled back to
            // true lets the user start another run.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    _myMC.DisableWatchDog();

                    StartMotionEnabled = true;
                }));
        }

        /// <summary>
        /// Runs whether the motion worker was cancelled or failed. e is not inspected, so the
        /// cleanup is the same in every case.
        /// </summary>
        private void WorkerMotionWithMacrosWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // End polling
            if (_bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation.
                _bWorkerCANopenStatuswordPolling.CancelAsync();
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    _myMC.DisableWatchDog();

                    StartMotionEnabled = true;
                }));
        }

        /// <summary>
        /// Resets the chart for the current mode by clearing every channel's points and setting
        /// visibility and axes. It needs _channels, so createTrajectoryChannels must run before it.
        /// </summary>
        private void InitTrajectoryChart()
        {
            clearTrajectoryChannels();
            switch (_eMotionMode)
            {
                // Only the interpolated mode shows velocity. It goes on the secondary axis so its
                // scale is separate from position.
                case MotionModes.InterpolatedPosition:
                    {
                        _channelPosition.IsVisible = true;
                        _channelVelocity.IsVisible = true;
                        _channelVelocity.ChannelAxis = _trajectoryAxis.SecondaryAxis;
                        break;
                    }
                // These modes show position alone. Velocity is hidden and moved back to the
                // primary axis.
                case MotionModes.Position:
                case MotionModes.Velocity:
                case MotionModes.Torque:
                case MotionModes.CyclicSyncTorque:
                    {
                        _channelPosition.IsVisible = true;
                        _channelVelocity.IsVisible = false;
                        _channelVelocity.ChannelAxis = _trajectoryAxis.PrimaryAxis;
                        break;
                    }
                // Unlisted modes hide both channels.
                default:
                    {
                        _channelPosition.IsVisible = false;
                        _channelVelocity.IsVisible = false;
                        _channelVelocity.ChannelAxis = _trajectoryAxis.PrimaryAxis;
                        break;
                    }
            }
            // Raised after the switch so bindings re-read the legends, visibility and channel list
            // only once the channels are updated.
            OnPropertyChanged("Channel1Legend");
            OnPropertyChanged("Channel2Legend");
            OnPropertyChanged("Channel2Visibility");
            OnPropertyChanged("Channels");
        }

        #region Chart helper methods

        /// <summary>
        /// The order of adding matters: position is index 0 and velocity is index 1, which are the
        /// indices addPointToTrajectoryChart takes.
        /// </summary>
        private void createTrajectoryChannels()
        {
            _channels = new ObservableCollection<TrajectoryChannel>();

            _channelPosition = new TrajectoryChannel("Position", true,
                _trajectoryAxis.PrimaryAxis, new SolidColorBrush(Colors.YellowGreen));

            _channels.Add(_channelPosition);

            _channelVelocity = new TrajectoryChannel("Velocity", true,
                _trajectoryAxis.SecondaryAxis, new SolidColorBrush(Colors.CornflowerBlue));

            _channels.Add(_channelVelocity);

            // Seeds each channel with a point at (0,0), so neither starts empty.
            addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
            addPointToTrajectoryChart(1, new TrajectoryChartPoint(0, 0));
        }


        private void clearTrajectoryChannels()
        {
            foreach (TrajectoryChannel channel in _channels)
            {
                channel.clearPoints();
            }
        }

        /// <summary>
        /// channel_num is a position in _channels, where 0 is position and 1 is velocity. ElementAt
        /// throws ArgumentOutOfRangeException for any index outside the collection.
        /// </summary>
        private void addPointToTrajectoryChart(int channel_num, TrajectoryChartPoint point)
        {
            _channels.ElementAt(channel_num).ChartPoints.Add(point);
        }

        #endregion
    }
}

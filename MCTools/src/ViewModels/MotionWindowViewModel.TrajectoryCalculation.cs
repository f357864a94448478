/*
 * Computes, on a background worker thread, the preview trajectory for the selected motion mode and
 * pushes its points into the chart channels through the WPF dispatcher. It records how many points
 * channels 0 and 1 hold before anything is added. It then takes one branch: a sampled trapezoidal
 * or triangular positioning profile, a linear velocity ramp, a linear torque ramp, or one sine
 * period for oscillation. Values are converted from user units to drive-native units for the maths
 * and back to user units for plotting. Start values and limits are read from the drive's object
 * dictionary over the network. Every exit, including a caught exception, ends in
 * RemovePreviousChartPoints with the recorded counts.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MCTools.Views;
using MCTools.Models;
using MCManager.Models;
using MCManager.Models.Enums;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Telerik.Windows.Controls.ChartView;
using Microsoft.Practices.ServiceLocation;
using TelerikChart = Telerik.Windows.Controls.ChartView;

#endregion

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Has the DoWork signature of a BackgroundWorker, so every change to chart collections or
        /// bound properties goes through Dispatcher.Invoke. That call blocks until the UI thread
        /// has applied the change. Later steps that read the channels back, such as the
        /// back-and-forth code, rely on that blocking order.
        /// </summary>
        private void WorkerTrajectoryCalcDoWork(Object sender, DoWorkEventArgs e)
        {
            // Counts taken before this run adds anything. They are passed to
            // RemovePreviousChartPoints on every exit. The back-and-forth code also uses
            // num_points_p as the index of the first point this run added, so the older points
            // must still be in place until the very end.
            int num_points_p = _channels[0].ChartPoints.Count;
            int num_points_v = _channels[1].ChartPoints.Count;

            try
            {
                // Runs before any UnitsConverter conversion in this method.
                _myMC.UnitsConverter.calculateResolution();

                // Positioning plots position on channel 0 and velocity on channel 1 by stepping a
                // constant-acceleration model through time.
                if (MotionMode == MotionModes.Position)
                {
                    // Variables
                    double dAcceleration, dDeceleration, dMaxVelocity, dTargetPosition;
                    double dDeltaPosCalc, deltaPos;
                    double dAccelerationArea, dDecelerationArea, dMaxVelocityArea;
                    bool bMaxVelocityGood, bTriangularProfile;
                    double dNewMaxVelocity;
                    double dTotalTime, dT2Time;
                    double dDeltaTime, dNumPoints;
                    double dNumDecimals;
                    bool bDimensionalTimes;
                    double dCurrentTime, dPrevPos, dPrevVelo, dPrevAccel;
                    bool bCalculateTPoints, bCalculateT3;
                    double TimeT1, TimeT2, TimeT1Velocity, TimeT2Velocity;
                    double current_pos_drive;
                    double target_user_pos;
                    double position_user;
                    double velocity_user;
                    MCObject mcObj;

                    // Validations
                    dMaxVelocity = ProfileVelocity;
                    // Every UserToNative conversion here is skipped when _units is null, so the
                    // entered values are then used as native values directly.
                    if (_units != null)
                        dMaxVelocity = _myMC.UnitsConverter.velocityUserToNative(dMaxVelocity, VelocityUnits);

                    dAcceleration = ProfileAcceleration;
                    if (_units != null)
                        dAcceleration = _myMC.UnitsConverter.accelerationUserToNative(dAcceleration, AccelerationUnits);

                    dDeceleration = ProfileDeceleration;
                    if (_units != null)
                        dDeceleration = _myMC.UnitsConverter.accelerationUserToNative(dDeceleration, AccelerationUnits);

                    // Deceleration is carried as a signed acceleration, negative meaning slowing
                    // in the direction of travel. The sign flip for negative moves and the
                    // triangular peak-velocity formula below both depend on this.
                    dDeceleration *= -1;

                    dTargetPosition = TargetPosition;
                    if (_units != null)
                        dTargetPosition = _myMC.UnitsConverter.positionUserToNative(dTargetPosition, PositionUnits);

                    // A zero velocity gives zero ramp times, and a zero acceleration or
                    // deceleration gives infinite ones. Either way the chart gets a single (0, 0)
                    // point on each channel and the method ends early.
                    if (dMaxVelocity == 0 || dAcceleration == 0 || dDeceleration == 0)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // Getting current position Drive
                    current_pos_drive = 0; //at the first time it is read
                    // The object at index 0x6064, sub-index 0x00, is read fresh from the network
                    // and taken as a signed 32-bit start position in native units. If the object
                    // is not in the dictionary, the preview shows the placeholder points and
                    // stops.
                    mcObj = _myMC.getObjectByIndex("0x6064", "0x00");
                    if (mcObj != null)
                    {
                        mcObj = _myMC.readMCObjectFromNetwork(mcObj);
                        current_pos_drive = _dt.getNumericValue32(mcObj.Value);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // In relative mode the target is an offset. The start is 0 when
                    // IsCurrentPosInitial is set, dropping the value just read from the drive, or
                    // InitialPosition otherwise, and the absolute target becomes start plus
                    // offset. In absolute mode the start is the drive reading unless
                    // InitialPosition is to be used, and the distance is target minus start.
                    // Example: an absolute target of 5000 from a drive reading of 1200 gives a
                    // distance of 3800.
                    if (IsRelativePosition)
                    {
                        if (IsCurrentPosInitial)
                        {
                            current_pos_drive = 0;
                        }
                        else
                        {
                            current_pos_drive = InitialPosition;
                            if (_units != null)
                                current_pos_drive = _myMC.UnitsConverter.positionUserToNative(InitialPosition, PositionUnits);
                        }
                        dDeltaPosCalc = dTargetPosition;
                        dTargetPosition += current_pos_drive;
                    }
                    else
                    {
                        if (!IsCurrentPosInitial)
                        {
                            current_pos_drive = InitialPosition;
                            if (_units != null)
                                current_pos_drive = _myMC.UnitsConverter.positionUserToNative(InitialPosition, PositionUnits);
                        }
                        dDeltaPosCalc = dTargetPosition - current_pos_drive;
                    }
                    // The absolute target in user units, kept for the exact end point plotted
                    // after the sampling loop and for the back-and-forth dwell.
                    target_user_pos = dTargetPosition;
                    if (_units != null)
                        target_user_pos = _myMC.UnitsConverter.positionNativeToUser(dTargetPosition, PositionUnits);

                    // A zero distance means no move, so only the placeholder points are drawn.
                    if (dDeltaPosCalc == 0)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // For a move in the negative direction every signed quantity is flipped, so
                    // acceleration becomes negative and deceleration positive. The formulas below
                    // then work unchanged in either direction, with Math.Abs wherever a time or
                    // distance must stay positive.
                    if (dDeltaPosCalc < 0)
                    {
                        dAcceleration *= -1;
                        dDeceleration *= -1;
                        dMaxVelocity *= -1;
                    }

                    // Checking if profile is triangular or trapezoidal
                    TimeT1 = Math.Abs(dMaxVelocity / dAcceleration);
                    TimeT2 = Math.Abs(dMaxVelocity / dDeceleration);

                    // TimeT1 and TimeT2 are the ramp times to and from full velocity, and these
                    // areas are the distances those ramps cover, ½·a·t². If the move is longer
                    // than both together there is room to cruise, giving a trapezoidal profile.
                    // Otherwise, including exact equality, full velocity is never reached and the
                    // profile is triangular.
                    dAccelerationArea = Math.Abs(0.5 * dAcceleration * TimeT1 * TimeT1);
                    dDecelerationArea = Math.Abs(0.5 * dDeceleration * TimeT2 * TimeT2);

                    bMaxVelocityGood = false;
                    bTriangularProfile = false;
                    if (Math.Abs(dDeltaPosCalc) > (dAccelerationArea + dDecelerationArea))
                    {
                        bMaxVelocityGood = true;
                    }
                    else
                    {
                        bTriangularProfile = true;
                    }

                    // Calculating total time of movement
                    dTotalTime = 0;
                    dT2Time = 0;
                    // Trapezoid: the distance left after both ramps is covered at full velocity,
                    // so its duration, stored in dMaxVelocityArea, is that distance over the
                    // velocity. dT2Time is when deceleration begins. Example: velocity 1000,
                    // acceleration and deceleration 2000, distance 2000 give ramps of 0.5 s and
                    // 250 units each, and a 1500-unit cruise lasting 1.5 s. That makes a 2.5 s
                    // total, with deceleration from 2.0 s.
                    if (bMaxVelocityGood)
                    {
                        deltaPos = (Math.Abs(dDeltaPosCalc) - dAccelerationArea - dDecelerationArea);

                        dMaxVelocityArea = Math.Abs(deltaPos / dMaxVelocity);
                        dTotalTime = TimeT1 + TimeT2 + dMaxVelocityArea;

                        dT2Time = TimeT1 + dMaxVelocityArea;
                    }
                    else if (bTriangularProfile)
                    {
                        // Peak velocity where the two ramps meet: v² = distance·2·a·dec/(dec − a).
                        // With the signs kept above, the argument is positive in both directions,
                        // and the sign is restored afterwards. Example: distance 100, acceleration
                        // 2000, deceleration −2000 give 100·(−8,000,000/−4000) = 200,000, a peak
                        // of about 447.2 and ramps of about 0.2236 s each covering 50 units.
                        // dT2Time stays 0, because the loop uses only TimeT1 for this shape.
                        dNewMaxVelocity = Math.Sqrt(dDeltaPosCalc * ((2 * dAcceleration * dDeceleration) / (dDeceleration - dAcceleration)));
                        if (dDeltaPosCalc < 0)
                            dNewMaxVelocity *= -1;

                        TimeT1 = Math.Abs(dNewMaxVelocity / dAcceleration);
                        TimeT2 = Math.Abs(dNewMaxVelocity / dDeceleration);

                        dTotalTime = TimeT1 + TimeT2;
                    }

                    // Data for chart
                    dNumPoints = 100;
                    dNumDecimals = 12;
                    bDimensionalTimes = true;

                    // Moves longer than one second are charted in seconds. Shorter moves,
                    // including exactly one second, are charted in milliseconds: times are
                    // multiplied by 1000, velocity divided by 1000 and acceleration by 1,000,000,
                    // so v·t and a·t stay consistent in the new unit. Both cases use 100
                    // intervals, so the triangular example above is sampled every 4.472 ms.
                    if (dTotalTime > 1)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.TimeLegend = "Time (s)";
                        }));
                        dDeltaTime = dTotalTime / dNumPoints;
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.TimeLegend = "Time (ms)";
                        }));
                        bDimensionalTimes = false;
                        dMaxVelocity = dMaxVelocity / 1000;
                        dAcceleration = dAcceleration / 1000000;  // Convert time to milliseconds
                        dDeceleration = dDeceleration / 1000000;

                        TimeT1 *= 1000;
                        dT2Time *= 1000;
                        dTotalTime *= 1000;

                        dDeltaTime = dTotalTime / dNumPoints;  // The time that is added to create the next point in the graph
                    }

                    // Integration state in native units per the chosen time unit.
                    // bCalculateTPoints and bCalculateT3 make each phase change, end of
                    // acceleration and start of deceleration, happen only once, on the first
                    // sample past it.
                    dCurrentTime = 0;
                    bCalculateTPoints = true;
                    bCalculateT3 = true;
                    dPrevPos = 0;
                    dPrevVelo = 0;
                    dPrevAccel = 0;
                    position_user = 0;
                    velocity_user = 0;

                    // Each pass advances one sample with a semi-implicit Euler step: velocity
                    // first, then position using the new velocity. The plotted curve therefore
                    // approximates the profile rather than evaluating it exactly. A zero total
                    // time runs no passes.
                    while ((dCurrentTime < dTotalTime) && (dTotalTime != 0))
                    {
                        // Acceleration phase. The very first sample pins velocity to 0 and
                        // position to the start position.
                        if (dCurrentTime <= TimeT1)
                        {
                            dPrevAccel = dAcceleration;
                            if (dCurrentTime == 0)
                            {
                                dPrevVelo = 0;
                                dPrevPos = current_pos_drive;
                            }
                            else
                            {
                                dPrevVelo += dPrevAccel * dDeltaTime;
                                dPrevPos += dPrevVelo * dDeltaTime;
                            }
                        }
                        else
                        {
                            if (bTriangularProfile)
                            {
                                // On the first sample past TimeT1 the step is split. The previous
                                // sample is carried forward to exactly TimeT1 at the acceleration
                                // rate, and that corner is plotted at the previous sample's time.
                                // The rest of the step, from TimeT1 to the current time, is then
                                // integrated with the deceleration, so the changeover lands at
                                // TimeT1 rather than on a sample boundary.
                                if (bCalculateTPoints)
                                {
                                    TimeT1Velocity = TimeT1 - (dCurrentTime - dDeltaTime);
                                    double velocity_t1 = (dPrevVelo + (dPrevAccel * TimeT1Velocity));
                                    double position_t1 = (dPrevPos + (velocity_t1 * TimeT1Velocity));
                                    position_user = position_t1;
                                    if (_units != null)
                                        position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                                    // In millisecond mode the native velocity is per millisecond,
                                    // so it is scaled back by 1000 before conversion, and the
                                    // chart always shows velocity per second. Example: 0.4472
                                    // units/ms is plotted as 447.2.
                                    velocity_user = velocity_t1;
                                    if (!bDimensionalTimes)
                                        velocity_user *= 1000;
                                    if (_units != null)
                                        velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);

                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                    {
                                        this.addPointToTrajectoryChart(0, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), position_user));
                                        this.addPointToTrajectoryChart(1, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), velocity_user));
                                    }));

                                    // Updating data for T2
                                    dPrevAccel = dDeceleration;
                                    TimeT2Velocity = dCurrentTime - TimeT1;
                                    dPrevVelo = velocity_t1 + dPrevAccel * TimeT2Velocity;
                                    dPrevPos = position_t1 + dPrevVelo * TimeT2Velocity;

                                    bCalculateTPoints = false;
                                }
                                else
                                {
                                    dPrevVelo += dPrevAccel * dDeltaTime;                               // velocity = velocity + (acceleration * time)
                                    dPrevPos += dPrevVelo * dDeltaTime;                                 // position = position + (velocity * time)
                                }
                            }
                            else if (bMaxVelocityGood)
                            {
                                // Cruise phase of a trapezoid. On its first sample the velocity is
                                // set exactly to full velocity, and the position is advanced to
                                // TimeT1 at that velocity. The rest of the step then runs with
                                // zero acceleration, and later samples only add velocity times
                                // step to the position.
                                if (dCurrentTime < dT2Time)
                                {
                                    if (bCalculateTPoints)
                                    {
                                        TimeT1Velocity = TimeT1 - (dCurrentTime - dDeltaTime);
                                        double Velocity_t1 = dMaxVelocity;
                                        double position_t1 = (dPrevPos + Velocity_t1 * TimeT1Velocity);
                                        position_user = position_t1;
                                        if (_units != null)
                                            position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                                        velocity_user = Velocity_t1;
                                        if (!bDimensionalTimes)
                                            velocity_user *= 1000;
                                        if (_units != null)
                                            velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);

                                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                        {
                                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), position_user));
                                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), velocity_user));
                                        }));

                                        // Updating data for the next point
                                        dPrevAccel = 0;
                                        TimeT2Velocity = dCurrentTime - TimeT1;
                                        dPrevVelo = Velocity_t1;
                                        dPrevPos = position_t1 + dPrevVelo * TimeT2Velocity;

                                        bCalculateTPoints = false;
                                    }
                                    else
                                    {
                                        dPrevPos += dPrevVelo * dDeltaTime;
                                    }
                                }
                                else
                                {
                                    // Deceleration phase of a trapezoid, split at dT2Time the same
                                    // way. The cruise is carried exactly to dT2Time and that point
                                    // is plotted at the previous sample's time. The remainder of
                                    // the step is then integrated with the deceleration.
                                    if (bCalculateT3)
                                    {
                                        TimeT2Velocity = dT2Time - (dCurrentTime - dDeltaTime);
                                        double Velocity_t2 = dPrevVelo;
                                        double position_t2 = (dPrevPos + Velocity_t2 * TimeT2Velocity);
                                        position_user = position_t2;
                                        if (_units != null)
                                            position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                                        velocity_user = Velocity_t2;
                                        if (!bDimensionalTimes)
                                            velocity_user *= 1000;
                                        if (_units != null)
                                            velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);

                                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                        {
                                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), position_user));
                                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint((dCurrentTime - dDeltaTime), velocity_user));
                                        }));

                                        // Updating data for the next point
                                        dPrevAccel = dDeceleration;
                                        TimeT1Velocity = dCurrentTime - dT2Time;
                                        dPrevVelo = Velocity_t2 + dPrevAccel * TimeT1Velocity;
                                        dPrevPos = position_t2 + dPrevVelo * TimeT1Velocity;

                                        bCalculateT3 = false;
                                    }
                                    else
                                    {
                                        dPrevVelo += dPrevAccel * dDeltaTime;                               // velocity = velocity + (deceleration * time)
                                        dPrevPos += dPrevVelo * dDeltaTime;                                 // position = position + (velocity * time)
                                    }
                                }
                            }
                        }

                        // Every pass plots the current sample on both channels at dCurrentTime,
                        // converted to user units. Any corner point added above comes first and
                        // sits one step earlier.
                        position_user = dPrevPos;
                        if (_units != null)
                            position_user = _myMC.UnitsConverter.positionNativeToUser(position_user, PositionUnits);

                        velocity_user = dPrevVelo;
                        if (!bDimensionalTimes)
                            velocity_user *= 1000;
                        if (_units != null)
                            velocity_user = _myMC.UnitsConverter.velocityNativeToUser(velocity_user, VelocityUnits);

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(dCurrentTime, position_user));
                            this.addPointToTrajectoryChart(1, new TrajectoryChartPoint(dCurrentTime, velocity_user));
                        }));

                        dCurrentTime += dDeltaTime;                                 // Time value for the next point

                    }
                    // The loop's last sample lies before the total time, so the exact end point is
                    // added here: target position and zero velocity at dTotalTime. These points go
                    // straight into the channel collections rather than through
                    // addPointToTrajectoryChart, with a manual change notification.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.Channels[0].ChartPoints.Add(new TrajectoryChartPoint(dTotalTime, target_user_pos));
                        this.Channels[1].ChartPoints.Add(new TrajectoryChartPoint(dTotalTime, 0));
                        OnPropertyChanged("Channels");
                    }));

                    // Back and forward
                    if (IsBackAndForward)
                    {
                        // SleepGoBack is taken as milliseconds: divided by 1000 when the chart is
                        // in seconds, used as is in millisecond mode. Example: 200 ms on a 2.5 s
                        // move puts the dwell point at 2.7 s, holding the target with zero
                        // velocity.
                        double sleep_time = (double)SleepGoBack;
                        if (bDimensionalTimes) sleep_time /= 1000;

                        double timeGB = dTotalTime + sleep_time;
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.Channels[0].ChartPoints.Add(new TrajectoryChartPoint(timeGB, target_user_pos));
                            this.Channels[1].ChartPoints.Add(new TrajectoryChartPoint(timeGB, 0));
                            OnPropertyChanged("Channels");
                        }));

                        // After the blocking adds, the last three entries are the final sampled
                        // point (Count − 3), the exact end point (Count − 2) and the dwell point
                        // (Count − 1). The return starts after the dwell, separated from it by the
                        // same gap that lay between the last sample and the end point, and carries
                        // the last sample's values.
                        var position_channel = Channels.ElementAt(0);
                        var velocity_channel = Channels.ElementAt(1);
                        double returnGap = (position_channel.ChartPoints.ElementAt(position_channel.ChartPoints.Count - 3).Time - dTotalTime) * (-1);
                        double returnTime = returnGap + timeGB;
                        position_user = position_channel.ChartPoints.ElementAt(position_channel.ChartPoints.Count - 3).Value;
                        var position_point = new TrajectoryChartPoint(returnTime, position_user);

                        velocity_user = velocity_channel.ChartPoints.ElementAt(velocity_channel.ChartPoints.Count - 3).Value;
                        var velocity_point = new TrajectoryChartPoint(returnTime, velocity_user);
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.Channels[0].ChartPoints.Add(position_point);
                            this.Channels[1].ChartPoints.Add(velocity_point);
                            OnPropertyChanged("Channels");
                        }));

                        // Velocity and position back graphic
                        double returnVelocity;
                        // Return leg: the samples of this run are replayed in reverse, from the
                        // one before the last sample down to num_points_p, one dDeltaTime apart.
                        // Positions are copied, so the curve travels back to the start, and
                        // velocities are negated for the opposite direction. The starting index is
                        // fixed when the loop begins, so the points appended here are never
                        // revisited.
                        for (int index = position_channel.ChartPoints.Count - 4; index >= (num_points_p); index--)
                        {
                            returnTime += (dDeltaTime);

                            position_point = new TrajectoryChartPoint(returnTime, position_channel.ChartPoints.ElementAt(index).Value);
                            returnVelocity = -velocity_channel.ChartPoints.ElementAt(index).Value;
                            velocity_point = new TrajectoryChartPoint(returnTime, returnVelocity);
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                            {
                                this.Channels[0].ChartPoints.Add(position_point);
                                this.Channels[1].ChartPoints.Add(velocity_point);
                                OnPropertyChanged("Channels");
                            }));
                        }

                    }
                }
                else if (MotionMode == MotionModes.Velocity)
                {
                    // Velocity mode plots only channel 0: the velocity demand ramping linearly
                    // from the drive's current velocity to the target, always on a seconds axis.
                    double dTargetVelocity, dAcceleration, dDeceleration, dTotalTime;
                    double draceleration;
                    double dMaxVelocity, dMaxProfVelocity, dMaxAceleration, dMaxDeceleration;
                    double dVelocityDemand;
                    double dDeltaTime, dNumPoints;
                    double dCurrentTime, dVelocityActual;

                    // Validations
                    dTargetVelocity = TargetVelocity;
                    if (_units != null)
                        dTargetVelocity = _myMC.UnitsConverter.velocityUserToNative(dTargetVelocity, VelocityUnits);

                    dAcceleration = ProfileAcceleration;
                    if (_units != null)
                        dAcceleration = _myMC.UnitsConverter.accelerationUserToNative(dAcceleration, AccelerationUnits);

                    dDeceleration = ProfileDeceleration;
                    if (_units != null)
                        dDeceleration = _myMC.UnitsConverter.accelerationUserToNative(dDeceleration, AccelerationUnits);

                    // As in positioning mode, deceleration is kept negative.
                    dDeceleration *= -1;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.TimeLegend = "Time (s)"));

                    // Zero ramps give a single (0, 0) point on channel 0 only and end early.
                    if (dAcceleration == 0 || dDeceleration == 0)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // Sat7Max
                    dMaxVelocity = 0;
                    // The target is capped by two drive limits read from cached objects as
                    // unsigned 32-bit values. If an object is null its limit stays 0, so any
                    // positive target is cut to 0. Only an upper bound is applied, so a negative
                    // target passes through.
                    if (_MaxSpeedObject != null)
                        dMaxVelocity = _dt.getNumericValueU32(_MaxSpeedObject.Value);

                    if (dTargetVelocity > dMaxVelocity)
                        dTargetVelocity = dMaxVelocity;

                    // Sat7MaxProfileVelocity
                    dMaxProfVelocity = 0;
                    if (_MaxProfVelocityObject != null)
                        dMaxProfVelocity = _dt.getNumericValueU32(_MaxProfVelocityObject.Value);

                    if (dTargetVelocity > dMaxProfVelocity)
                        dTargetVelocity = dMaxProfVelocity;

                    // Sat7MaxAcceleration
                    dMaxAceleration = 0;
                    if (_MaxAccelerationObject != null)
                        dMaxAceleration = _dt.getNumericValueU32(_MaxAccelerationObject.Value);

                    if (dAcceleration > dMaxAceleration)
                        dAcceleration = dMaxAceleration;

                    // Sat7MaxDeceleration
                    dMaxDeceleration = 0;
                    // The maximum deceleration is read unsigned and negated, so this lower-bound
                    // check caps the magnitude of the negative deceleration. Example: a
                    // deceleration of 5000 becomes −5000 and a maximum of 3000 becomes −3000.
                    // Because −5000 < −3000, the deceleration is set to −3000.
                    if (_MaxDecelerationObject != null)
                    {
                        dMaxDeceleration = _dt.getNumericValueU32(_MaxDecelerationObject.Value);
                        dMaxDeceleration *= -1;
                    }

                    if (dDeceleration < dMaxDeceleration)
                        dDeceleration = dMaxDeceleration;

                    dVelocityActual = 0;
                    MCObject mcObj;
                    MCObjectIOResult mcresult;

                    // The object at index 0x606c is read with confirmation and taken as the signed
                    // 32-bit starting velocity. A read error throws and is reported by the catch
                    // at the end, while a missing object leaves the start at 0.
                    mcObj = _myMC.getObjectByIndex("0x606c", "0x0");
                    if (mcObj != null)
                    {
                        mcresult = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        if (mcresult.ErrorFound) throw (new Exception("Unable to read current velocity"));

                        dVelocityActual = _dt.getNumericValue32(mcresult.Object.Value);
                    }

                    dVelocityDemand = dVelocityActual;


                    // Acceleration is used when speeding up or holding, and the negative
                    // deceleration when the target is below the current velocity, so the total
                    // time is positive either way. Example: from 1000 down to 200 with
                    // deceleration −400 gives (200 − 1000)/−400 = 2 s, sampled every 0.02 s. Equal
                    // velocities give zero time, no loop passes and only the end point.
                    draceleration = dAcceleration;
                    if (dTargetVelocity < dVelocityDemand) draceleration = dDeceleration;

                    dTotalTime = (dTargetVelocity - dVelocityActual) / draceleration;

                    dNumPoints = 100;
                    dDeltaTime = dTotalTime / dNumPoints;

                    double velocityDemandUserUnits = 0;
                    dCurrentTime = 0;

                    while (dCurrentTime < dTotalTime)
                    {
                        // The demand is evaluated in closed form, v0 + a·t, rather than integrated
                        // step by step.
                        dVelocityDemand = dVelocityActual + draceleration * dCurrentTime;

                        velocityDemandUserUnits = dVelocityDemand;
                        if (_units != null)
                            velocityDemandUserUnits = _myMC.UnitsConverter.velocityNativeToUser(dVelocityDemand, VelocityUnits);

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(dCurrentTime, velocityDemandUserUnits));
                        }));

                        dCurrentTime += dDeltaTime;
                    }

                    //Si llegamos al a la velocidad que queriamos
                    dCurrentTime = dTotalTime;
                    // The end point is added exactly at the total time and the target velocity,
                    // because the loop's last sample lies before it.
                    dVelocityDemand = dTargetVelocity;

                    velocityDemandUserUnits = dVelocityDemand;
                    if (_units != null)
                        velocityDemandUserUnits = _myMC.UnitsConverter.velocityNativeToUser(dVelocityDemand, VelocityUnits);

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(dCurrentTime, velocityDemandUserUnits));
                    }));

                    // Back-and-forth: an optional dwell point, SleepGoBack milliseconds after the
                    // end, holds the target velocity.
                    if (IsBackAndForward)
                    {
                        int num = 2;
                        if (SleepGoBack > 0)
                        {
                            dCurrentTime += ((double)SleepGoBack / 1000);
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(dCurrentTime, velocityDemandUserUnits))));
                            num++;
                        }

                        // num2 counts every point this run added, the dwell included. They are
                        // replayed in the same order, one dDeltaTime apart after the last point,
                        // each with its value negated, so the return leg mirrors the forward ramp
                        // below zero. The bound is fixed before the loop, so appended points are
                        // not replayed again.
                        int num2 = this.Channels.ElementAt(0).ChartPoints.Count - num_points_p;

                        for (int j = num_points_p; j < num_points_p + num2; j++)
                        {
                            dCurrentTime += dDeltaTime;
                            if (this.Channels.ElementAt(0).ChartPoints.Count > j && j >= 0)
                            {
                                dVelocityDemand = this.Channels.ElementAt(0).ChartPoints.ElementAt(j).Value * -1;

                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                {
                                    this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(dCurrentTime, dVelocityDemand));
                                }));
                            }
                        }
                    }
                }
                else if ((MotionMode == MotionModes.Current) || (MotionMode == MotionModes.Torque))
                {
                    // Torque and current modes plot one ramp on channel 0 from zero to the target
                    // torque. The slope is converted with the torque converter as well.
                    double dTargeTorque, dTorqueSlope, dTotalTime;

                    // Determining if deltaTime should be in ms or s
                    bool bIsSDSeconds;

                    // Validations
                    dTargeTorque = TargetTorque;
                    if (_units != null)
                        dTargeTorque = _myMC.UnitsConverter.torqueUserToNative(dTargeTorque, TorqueUnits);

                    dTorqueSlope = TorqueSlope;
                    if (_units != null)
                        dTorqueSlope = _myMC.UnitsConverter.torqueUserToNative(dTorqueSlope, TorqueUnits);

                    // A zero target or slope gives the single placeholder point and ends early.
                    if ((dTargeTorque == 0) || (dTorqueSlope == 0))
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // Points are gathered in a local collection and handed to the chart in one
                    // AddRange at the end, instead of one dispatcher call per point.
                    RadObservableCollection<TrajectoryChartPoint> points = new RadObservableCollection<TrajectoryChartPoint>();
                    double maxTorque = 0;
                    MCObject mcObj;
                    MCObjectIOResult mcresult;

                    // Both limits are mandatory here. If the object at 0x6072 or 0x6073 is missing
                    // or cannot be read, an exception aborts the preview and the catch below shows
                    // its message. Each is read as an unsigned 16-bit value and caps the target
                    // from above.
                    mcObj = _myMC.getObjectByIndex("0x6072", "0x0");
                    if (mcObj != null)
                    {
                        mcresult = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        if (mcresult.ErrorFound) throw (new Exception("Unable to get max torque"));

                        maxTorque = _dt.getNumericValueU16(mcresult.Object.Value);
                    }
                    else
                    {
                        throw (new Exception("Unable to get max torque"));
                    }


                    if (dTargeTorque > maxTorque)
                        dTargeTorque = maxTorque;

                    double maxCurrent = 0;
                    mcObj = _myMC.getObjectByIndex("0x6073", "0x0");
                    if (mcObj != null)
                    {
                        mcresult = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        if (mcresult.ErrorFound) throw (new Exception("Unable to get max current"));

                        maxCurrent = _dt.getNumericValueU16(mcresult.Object.Value);
                    }
                    else
                    {
                        throw (new Exception("Unable to get max current"));
                    }

                    if (dTargeTorque > maxCurrent)
                        dTargeTorque = maxCurrent;

                    double InitialTorque = 0;
                    double torque = 0;
                    // The ramp always starts from zero torque, so the total time is target over
                    // slope. Example: target 500 at slope 100 per second gives 5 s on a seconds
                    // axis. Target 500 at slope 1000 per second gives 0.5 s, which switches to
                    // milliseconds: 500 ms with a slope of 1 per ms.
                    bIsSDSeconds = true;

                    // Calculating with seconds
                    dTotalTime = (dTargeTorque - InitialTorque) / dTorqueSlope;

                    double addTime = 0.1;
                    if (dTotalTime < 1)
                    {
                        bIsSDSeconds = false;
                        dTotalTime *= 1000;
                        dTorqueSlope = dTorqueSlope / 1000;
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.TimeLegend = "Time (ms)";
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.TimeLegend = "Time (s)";
                        }));
                    }

                    double userTorque = 0;
                    double timeCorrected = 0;
                    // The sample step is fixed at 0.1 s or 1 ms, so unlike the other modes the
                    // point count depends on the ramp length: 50 points for the 5 s example, 500
                    // for the 500 ms one. A negative total time skips the loop and leaves only the
                    // end point.
                    addTime = bIsSDSeconds ? 0.1 : 1;
                    while (timeCorrected < dTotalTime)
                    {
                        torque = InitialTorque + dTorqueSlope * timeCorrected;
                        userTorque = torque;
                        if (_units != null)
                            userTorque = _myMC.UnitsConverter.torqueNativeToUser(torque, TorqueUnits);

                        points.Add(new TrajectoryChartPoint(timeCorrected, userTorque));
                        timeCorrected += addTime;
                    }

                    torque = dTargeTorque;
                    userTorque = torque;
                    if (_units != null)
                        userTorque = _myMC.UnitsConverter.torqueNativeToUser(torque, TorqueUnits);

                    // The exact target is added at dTotalTime. timeCorrected is now the first step
                    // at or past it, and the back-and-forth times build on that value.
                    points.Add(new TrajectoryChartPoint(dTotalTime, userTorque));
                    // The dwell is SleepGoBack milliseconds, converted to seconds only on a
                    // seconds axis. num skips the trailing end point, and the dwell point when
                    // present, so the replay starts at the last ramp sample and walks back to
                    // index 0, which holds zero torque. Replayed values keep their sign and are
                    // 0.0001 s or 0.001 ms apart, so the fall to zero is drawn almost vertically.
                    if (IsBackAndForward)
                    {
                        int num = 2;
                        if (SleepGoBack > 0)
                        {
                            if (bIsSDSeconds)
                            {
                                timeCorrected += ((double)SleepGoBack / 1000);
                            }
                            else
                            {
                                timeCorrected += SleepGoBack;
                            }
                            points.Add(new TrajectoryChartPoint(timeCorrected, userTorque));
                            num++;
                        }

                        int count = points.Count;
                        for (int j = count - num; j >= 0; j--)
                        {
                            if (bIsSDSeconds)
                            {
                                timeCorrected += 0.0001;
                            }
                            else
                            {
                                timeCorrected += 0.001;
                            }
                            torque = points.ElementAt(j).Value;
                            points.Add(new TrajectoryChartPoint(timeCorrected, torque));
                        }
                    }

                    // The whole torque curve reaches channel 0 in a single UI-thread call,
                    // followed by one change notification.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.Channels[0].ChartPoints.AddRange(points);
                        OnPropertyChanged("Channels");
                    }));
                }
                else if (MotionMode == MotionModes.Oscillation)
                {
                    // Oscillation plots one sine period on channel 0 on a millisecond axis.
                    // Amplitude, frequency and InitialPosition are used as entered, without unit
                    // conversion.
                    double osc_amplitude = (double)_oscillationAmplitude;
                    double osc_frequency = (double)_oscillationFrequency;

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.TimeLegend = "Time (ms)";
                    }));

                    // A zero frequency has no period, so only the placeholder point is drawn.
                    if (osc_frequency == 0)
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                        {
                            this.addPointToTrajectoryChart(0, new TrajectoryChartPoint(0, 0));
                        }));
                        RemovePreviousChartPoints(num_points_p, num_points_v);
                        return;
                    }

                    // The sine is centred on InitialPosition, or on 0 when the current position is
                    // the start.
                    double initial_pos = 0;
                    if (!IsCurrentPosInitial)
                        initial_pos = InitialPosition;

                    RadObservableCollection<TrajectoryChartPoint> points = new RadObservableCollection<TrajectoryChartPoint>();

                    // One period in seconds. A negative frequency gives 0, so the loop below does
                    // not run and only the closing point is drawn.
                    double timeInSeconds = 1 / (double)osc_frequency;

                    if (osc_frequency <= 0)
                        timeInSeconds = 0;

                    int numPoints = 100;
                    // The sine is evaluated with t in seconds while the plotted time runs in
                    // milliseconds. Example: 50 Hz gives a 0.02 s period and a 0.2 ms step. At 5
                    // ms the value is amplitude·sin(π/2) plus the centre, the peak.
                    double timeBetweenPoints = timeInSeconds / numPoints;

                    double t = 0;
                    double chartTime = 0;
                    while (t < timeInSeconds)
                    {
                        double parameter_time = 2 * Math.PI * osc_frequency * t;

                        double userVelocity = osc_amplitude * Math.Sin(parameter_time) + initial_pos;

                        points.Add(new TrajectoryChartPoint(chartTime, userVelocity));

                        t += timeBetweenPoints;
                        chartTime += timeBetweenPoints * 1000;

                    }

                    // The closing point sits at exactly one period, back at the centre value,
                    // because the loop stops before reaching it.
                    points.Add(new TrajectoryChartPoint(timeInSeconds * 1000, initial_pos));

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.Channels[0].ChartPoints.AddRange(points);
                        OnPropertyChanged("Channels");
                    }));
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the drive read errors thrown above, is shown to the user
                // on the UI thread instead of ending the worker with an exception. Execution then
                // continues to the final RemovePreviousChartPoints call.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    this.ShowError("Error found", ex.Message);
                }));
            }
            // Reached after a normal finish or a caught exception. The early returns make this
            // call themselves before leaving, so every path passes the recorded counts exactly
            // once.
            RemovePreviousChartPoints(num_points_p, num_points_v);
        }
    }
}

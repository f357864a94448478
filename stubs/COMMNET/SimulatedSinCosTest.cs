/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: a
 * simulation written for this project, not the maker's code. The node's sin/cos encoder
 * calibration test: it turns the simulated motor, sends the raw sin/cos samples of an encoder
 * whose signals have their own gain and offset, estimates those, sends the corrected samples and
 * proposes the offset and gain objects that correct them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace COMMNETAPI
{
    internal class SimulatedSinCosTest : SimulatedObject
    {
        /// <summary>
        /// Test duration limits in milliseconds, rated voltage limits and tolerance in percent.
        /// </summary>
        internal const uint MIN_DURATION = 1000;
        internal const uint MAX_DURATION = 10000;
        internal const byte MIN_VOLTAGE = 5;
        internal const byte MAX_VOLTAGE = 50;
        internal const byte TOLERANCE = 10;

        private const uint TEST_STATUS_PREPARING = 0x10000001;
        private const uint TEST_STATUS_COLLECTING_SENSOR_DATA = 0x20000001;
        private const uint TEST_STATUS_PROCESSING_SENSOR_DATA = 0x20000002;
        private const uint TEST_STATUS_VERIFYING_CALCULATED_VALUES = 0x20000003;

        /// <summary>
        /// The simulated encoder's signals in ADC counts.
        /// </summary>
        private const double SIN_AMPLITUDE = 9000;
        private const double SIN_OFFSET = 400;
        private const double COS_AMPLITUDE = 11000;
        private const double COS_OFFSET = -300;

        /// <summary>
        /// Sin offset, cos offset (0x2341 subs 1, 2: 32767 = no offset) and sin gain, cos gain
        /// (0x2342 subs 1, 2: 65535 = gain 1), the analog inputs' offset and gain objects.
        /// </summary>
        private const uint OFFSET_OBJECT = 0x2341;
        private const uint GAIN_OBJECT = 0x2342;

        internal struct ProposedObject
        {
            internal uint Index;
            internal byte SubIndex;
            internal long Value;
        }

        internal uint Duration = 2000;
        internal byte Voltage = 10;
        internal List<ProposedObject> ProposedObjects = new List<ProposedObject>();

        private readonly SimulatedNode _node;
        private readonly IntPtr[] _handlers = new IntPtr[4];
        private volatile bool _bStop;

        internal SimulatedSinCosTest(SimulatedNode node)
        {
            _node = node;
        }

        internal int SetDuration(uint u32Duration)
        {
            if (u32Duration < MIN_DURATION)
                return unchecked((int)SimulatedErrors.BELOW_MINIMUM);
            if (u32Duration > MAX_DURATION)
                return unchecked((int)SimulatedErrors.ABOVE_MAXIMUM);
            Duration = u32Duration;
            return 0;
        }

        internal int SetVoltage(byte u8Voltage)
        {
            if (u8Voltage < MIN_VOLTAGE)
                return unchecked((int)SimulatedErrors.BELOW_MINIMUM);
            if (u8Voltage > MAX_VOLTAGE)
                return unchecked((int)SimulatedErrors.ABOVE_MAXIMUM);
            Voltage = u8Voltage;
            return 0;
        }

        internal int SetEventHandler(ETestEvent eEvent, IntPtr pHandler)
        {
            _handlers[(int)eEvent] = pHandler;
            return 0;
        }

        internal int Stop()
        {
            _bStop = true;
            return 0;
        }

        /// <summary>
        /// Runs the test to its end; the motor turns at Voltage / 10 turns per second, sampled
        /// every millisecond. It needs at least one turn and a drive that is not in Fault.
        /// </summary>
        internal int Run()
        {
            _bStop = false;
            ProposedObjects = new List<ProposedObject>();
            Raise(ETestEvent.TestStatus, TEST_STATUS_PREPARING);
            if (_node.State == EStateMachineStatus.Fault)
                return unchecked((int)SimulatedErrors.MOTOR_NOT_ENABLED);
            double turnsPerMs = Voltage / 10000.0;
            if (turnsPerMs * Duration < 1)
                return unchecked((int)SimulatedErrors.NOT_ENOUGH_MOVEMENT);

            Raise(ETestEvent.TestStatus, TEST_STATUS_COLLECTING_SENSOR_DATA);
            double sinMin = double.MaxValue, sinMax = double.MinValue, cosMin = double.MaxValue, cosMax = double.MinValue;
            for (uint ms = 0; ms < Duration; ms++)
            {
                if (!Pace(ms))
                    return unchecked((int)SimulatedErrors.TEST_STOPPED);
                double angle = 2 * Math.PI * turnsPerMs * ms;
                double sin = SIN_OFFSET + SIN_AMPLITUDE * Math.Sin(angle), cos = COS_OFFSET + COS_AMPLITUDE * Math.Cos(angle);
                sinMin = Math.Min(sinMin, sin);
                sinMax = Math.Max(sinMax, sin);
                cosMin = Math.Min(cosMin, cos);
                cosMax = Math.Max(cosMax, cos);
                Raise(ETestEvent.RealSinCosDataReceived, (short)sin, (short)cos);
            }

            Raise(ETestEvent.TestStatus, TEST_STATUS_PROCESSING_SENSOR_DATA);
            // The ideal amplitude is the smaller of the two (a gain is at most 1, 65535); each gain brings its signal to it.
            double sinOffset = (sinMax + sinMin) / 2, cosOffset = (cosMax + cosMin) / 2;
            double idealAmplitude = Math.Min(sinMax - sinMin, cosMax - cosMin) / 2;
            double sinGain = idealAmplitude / ((sinMax - sinMin) / 2), cosGain = idealAmplitude / ((cosMax - cosMin) / 2);
            Raise(ETestEvent.IdealSinCosParametersCalculated, idealAmplitude, 0.0);
            Raise(ETestEvent.EstimatedSinCosParametersCalculated, sinGain, cosGain, sinOffset * sinGain, cosOffset * cosGain);

            Raise(ETestEvent.TestStatus, TEST_STATUS_VERIFYING_CALCULATED_VALUES);
            for (uint ms = 0; ms < Duration / 4; ms++)
            {
                if (!Pace(ms))
                    return unchecked((int)SimulatedErrors.TEST_STOPPED);
                double angle = 2 * Math.PI * turnsPerMs * ms;
                double sin = SIN_OFFSET + SIN_AMPLITUDE * Math.Sin(angle), cos = COS_OFFSET + COS_AMPLITUDE * Math.Cos(angle);
                Raise(ETestEvent.RealSinCosDataReceived, (short)((sin - sinOffset) * sinGain), (short)((cos - cosOffset) * cosGain));
            }

            ProposedObjects = new List<ProposedObject>
            {
                new ProposedObject { Index = OFFSET_OBJECT, SubIndex = 1, Value = 32767 + (long)Math.Round(sinOffset) },
                new ProposedObject { Index = OFFSET_OBJECT, SubIndex = 2, Value = 32767 + (long)Math.Round(cosOffset) },
                new ProposedObject { Index = GAIN_OBJECT, SubIndex = 1, Value = (long)Math.Round(sinGain * 65535) },
                new ProposedObject { Index = GAIN_OBJECT, SubIndex = 2, Value = (long)Math.Round(cosGain * 65535) }
            };
            return 0;
        }

        /// <summary>
        /// Runs the samples in real time, 10 ms at a time; false once the test is stopped.
        /// </summary>
        private bool Pace(uint u32Ms)
        {
            if (u32Ms % 10 == 0)
                Thread.Sleep(10);
            return !_bStop;
        }

        private void Raise(ETestEvent eEvent, params object[] args)
        {
            IntPtr handler = _handlers[(int)eEvent];
            if (handler == IntPtr.Zero)
                return;
            try
            {
                ((Delegate)GCHandle.FromIntPtr(handler).Target).DynamicInvoke(args);
            }
            catch
            {
                // A handler's failure stays on the managed side.
            }
        }
    }
}

/*
 * Takes the scope's samples from the drive through the drive model. In polling mode every channel
 * register is read once per sample period and each sample is handed on as it is taken; in
 * monitoring mode the acquisition waits for the trigger (motion: a non-zero actual velocity),
 * then records every register for the monitoring time and returns the whole record. Values are
 * the registers' numbers as the drive holds them, times are seconds from the start of the
 * acquisition.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MCManager.Models;

namespace MCTools.Models.Scope
{
    public class ScopeAcquisition
    {
        private const string VELOCITY_ACTUAL_INDEX = "0x606c";
        private const string VELOCITY_ACTUAL_SUBINDEX = "0x00";

        private MotionController _myMC;
        private List<MCObject> _registers;
        private DataTransformer _dt;
        private MCManager.Models.Timer _timer;
        private long _startTick;

        public ScopeAcquisition(MotionController mc, IEnumerable<MCObject> registers)
        {
            _myMC = mc;
            _registers = new List<MCObject>(registers);
            _dt = new DataTransformer();
            _timer = new MCManager.Models.Timer();
        }

        /// <summary>
        /// Polling: one sample of every register each sample period (ms) until isCancelled says
        /// so; onSample gets each sample, one point per register in register order.
        /// </summary>
        public void RunPolling(uint u32SampleRate, Func<bool> isCancelled, Action<List<ScopeChartPoint>> onSample)
        {
            _startTick = _timer.getTick();
            while (!isCancelled())
            {
                long sampleTick = _timer.getTick();
                onSample(TakeSample());

                double dElapsedMs = _timer.getEllapsedMilliseconds(sampleTick, _timer.getTick());
                if (dElapsedMs < u32SampleRate)
                {
                    Thread.Sleep((int)(u32SampleRate - dElapsedMs));
                }
            }
        }

        /// <summary>
        /// Monitoring: waits for the trigger, then (after the trigger delay, when enabled) records
        /// every register each sampling period for the monitoring time. Returns the points of each
        /// register in register order, or null when cancelled before the trigger.
        /// </summary>
        public List<ScopeChartPoint>[] RunMonitoring(MonitoringModeSettings settings, Func<bool> isCancelled)
        {
            while (!IsMoving())
            {
                if (isCancelled())
                {
                    return null;
                }
                Thread.Sleep(settings.MonitoringSamplingRate);
            }
            if (settings.IsTriggerDelayEnabled)
            {
                Thread.Sleep((int)settings.TriggerDelay);
            }

            List<ScopeChartPoint>[] record = new List<ScopeChartPoint>[_registers.Count];
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = new List<ScopeChartPoint>();
            }

            _startTick = _timer.getTick();
            do
            {
                List<ScopeChartPoint> sample = TakeSample();
                for (int i = 0; i < record.Length; i++)
                {
                    record[i].Add(sample[i]);
                }
                Thread.Sleep(settings.MonitoringSamplingRate);
            }
            while ((_timer.getEllapsedMilliseconds(_startTick, _timer.getTick()) < settings.MonitoringTime) && !isCancelled());

            return record;
        }

        /// <summary>
        /// Reads every register once; the points share the time of the sample.
        /// </summary>
        private List<ScopeChartPoint> TakeSample()
        {
            double dTime = _timer.getEllapsedMilliseconds(_startTick, _timer.getTick()) / 1000;
            List<ScopeChartPoint> sample = new List<ScopeChartPoint>();
            foreach (MCObject register in _registers)
            {
                sample.Add(new ScopeChartPoint(dTime, ReadValue(register)));
            }
            return sample;
        }

        /// <summary>
        /// Confirmed read of a register, its value taken as a number of its data type.
        /// </summary>
        private double ReadValue(MCObject register)
        {
            MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(register);
            if (result.ErrorFound)
            {
                throw new Exception("Unable to read " + register.Name);
            }

            string sValue = result.Object.Value;
            switch (result.Object.DataType)
            {
                case DataTypeValue.UNSIGNED8:
                    return _dt.getNumericValueU8(sValue);
                case DataTypeValue.UNSIGNED16:
                    return _dt.getNumericValueU16(sValue);
                case DataTypeValue.UNSIGNED32:
                    return _dt.getNumericValueU32(sValue);
                case DataTypeValue.UNSIGNED64:
                    return _dt.getNumericValueU64(sValue);
                case DataTypeValue.INTEGER8:
                    return _dt.getNumericValue8(sValue);
                case DataTypeValue.INTEGER16:
                    return _dt.getNumericValue16(sValue);
                case DataTypeValue.INTEGER32:
                    return _dt.getNumericValue32(sValue);
                case DataTypeValue.INTEGER64:
                    return _dt.getNumericValue64(sValue);
                default:
                    return _dt.getNumericValueDouble(sValue);
            }
        }

        /// <summary>
        /// The monitoring trigger (OnMotion): the drive's actual velocity is not zero.
        /// </summary>
        private bool IsMoving()
        {
            MCObject velocity = _myMC.getObjectByIndex(VELOCITY_ACTUAL_INDEX, VELOCITY_ACTUAL_SUBINDEX);
            return ReadValue(velocity) != 0;
        }
    }
}

/*
 * Motion settings as edited on the motion page: mode of operation (0x6060) among the modes the
 * drive supports, system polarity (0x2400), torque offset (0x60B2, user units), interpolation time
 * period (0x60C2: period value times 10 to the power of the index, in s) and interpolation buffer
 * organization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using COMMNETAPI;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public class SettingsMotion : INotifyPropertyChanged
    {
        /// <summary>Polarity texts, indexed by the drive value.</summary>
        private static readonly string[] _polarities = { "Normal", "Inverted" };

        /// <summary>Interpolation time indexes offered (powers of ten, 1 µs to 1 s).</summary>
        private const sbyte sCMinimumTimeIndex = -6;
        private const sbyte sCMaximumTimeIndex = 0;

        private OperationMode _operationMode;
        private ObservableCollection<OperationMode> _operationModeValues;
        private string _systemPolarity;
        private double _torqueOffset;
        private byte _interpolationPeriod;
        private decimal _interpolationPeriodIndex;
        private BufferOrganization _bufferOrganization;
        private bool _isEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsMotion(MotionController mc)
        {
            MotionController = mc;
            _operationModeValues = new ObservableCollection<OperationMode>();
            SystemPolarityValues = new ObservableCollection<string>(_polarities);
            _systemPolarity = _polarities[0];
            InterpolationPeriodIndexes = new ObservableCollection<decimal>();
            for (sbyte index = sCMinimumTimeIndex; index <= sCMaximumTimeIndex; index++)
            {
                InterpolationPeriodIndexes.Add(GetInterpolationTimeIndexFromValue(index));
            }
            _interpolationPeriod = 1;
            _interpolationPeriodIndex = GetInterpolationTimeIndexFromValue(-3);
            _isEnabled = true;
            if (mc != null)
            {
                createAvailableValues(mc);
            }
        }

        /// <summary>Drive these settings belong to.</summary>
        public MotionController MotionController { get; set; }

        public OperationMode OperationMode
        {
            get { return _operationMode; }
            set { _operationMode = value; OnPropertyChanged("OperationMode"); }
        }

        public ObservableCollection<OperationMode> OperationModeValues
        {
            get { return _operationModeValues; }
            set { _operationModeValues = value; OnPropertyChanged("OperationModeValues"); }
        }

        public string SystemPolarity
        {
            get { return _systemPolarity; }
            set { _systemPolarity = value; OnPropertyChanged("SystemPolarity"); }
        }

        public ObservableCollection<string> SystemPolarityValues { get; private set; }

        public double TorqueOffset
        {
            get { return _torqueOffset; }
            set { _torqueOffset = value; OnPropertyChanged("TorqueOffset"); }
        }

        /// <summary>Interpolation time period value (0x60C2/01).</summary>
        public byte InterpolationPeriod
        {
            get { return _interpolationPeriod; }
            set { _interpolationPeriod = value; OnPropertyChanged("InterpolationPeriod"); }
        }

        /// <summary>Smallest interpolation time period value.</summary>
        public uint MinimumInterpolationTimePeriodValue
        {
            get { return 1; }
        }

        /// <summary>Factors the time period value can be given in (10^index s).</summary>
        public ObservableCollection<decimal> InterpolationPeriodIndexes { get; private set; }

        public decimal InterpolationPeriodIndex
        {
            get { return _interpolationPeriodIndex; }
            set { _interpolationPeriodIndex = value; OnPropertyChanged("InterpolationPeriodIndex"); }
        }

        public BufferOrganization BufferOrganization
        {
            get { return _bufferOrganization; }
            set { _bufferOrganization = value; OnPropertyChanged("BufferOrganization"); }
        }

        /// <summary>False while the drive's settings may not be edited.</summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        /// <summary>True once the page has loaded the values from the drive.</summary>
        public bool Initialized { get; set; }

        /// <summary>
        /// Fills the mode list with the modes the drive reports; every mode when it reports none.
        /// </summary>
        public void createAvailableValues(MotionController mc)
        {
            ObservableCollection<OperationMode> modes = new ObservableCollection<OperationMode>();
            cCOMMNETAPIDriveCapabilities capabilities = (mc != null) ? mc.getDriveCapabilities() : null;
            List<EDriveModesManaged> supported = (capabilities != null) ? capabilities.SupportedDriveModes : null;
            if (supported != null)
            {
                foreach (EDriveModesManaged mode in supported)
                {
                    if (Enum.IsDefined(typeof(OperationMode), (sbyte)mode))
                    {
                        modes.Add((OperationMode)(sbyte)mode);
                    }
                }
            }
            else
            {
                foreach (OperationMode mode in Enum.GetValues(typeof(OperationMode)))
                {
                    modes.Add(mode);
                }
            }
            OperationModeValues = modes;
        }

        public OperationMode getOpModeFromValue(sbyte value)
        {
            return (OperationMode)value;
        }

        public sbyte getValueFromOpMode(OperationMode mode)
        {
            return (sbyte)mode;
        }

        /// <summary>Polarity text of a drive value; null for a value that names none.</summary>
        public string getPolarityFromValue(uint value)
        {
            return (value < _polarities.Length) ? _polarities[value] : null;
        }

        /// <summary>Drive value of a polarity text ("0" normal, "1" inverted).</summary>
        public string getValueFromPolarity(string polarity)
        {
            return (polarity == _polarities[1]) ? "1" : "0";
        }

        /// <summary>Factor (10^index) of the drive's interpolation time index (0x60C2/02).</summary>
        public decimal GetInterpolationTimeIndexFromValue(sbyte value)
        {
            decimal factor = 1m;
            for (int i = 0; i < Math.Abs((int)value); i++)
            {
                factor = (value < 0) ? factor / 10m : factor * 10m;
            }
            return factor;
        }

        /// <summary>Drive interpolation time index of a factor (its power of ten).</summary>
        public sbyte GetValueFromInterpolationTimeIndex(decimal factor)
        {
            sbyte value = 0;
            while ((factor < 1m) && (factor > 0m) && (value > sbyte.MinValue))
            {
                factor *= 10m;
                value--;
            }
            while ((factor >= 10m) && (value < sbyte.MaxValue))
            {
                factor /= 10m;
                value++;
            }
            return value;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

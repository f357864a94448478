/*
 * Motor settings as edited on the actuator page: the motor type (0x6402) among the types the
 * drive supports, and the motor resistance used by the analog halls check. As edited on the motor
 * page: phase inductance (0x2701/02), rated current (0x6075, mA), rated torque (0x6076, mNm) and
 * maximum speed (0x6080, velocity counts/s), each the text of its drive object, and the torque
 * constant worked out from them (mNm/A).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using COMMNETAPI;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public class SettingsMotor : INotifyPropertyChanged
    {
        private MotorTypes _motorType;
        private ObservableCollection<MotorTypes> _motorTypes;
        private bool _isEnabled;
        private string _motorResistance;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With a drive, the type list is the drive's and the type is the one in its 0x6402.
        /// </summary>
        public SettingsMotor(MotionController mc)
        {
            _motorTypes = new ObservableCollection<MotorTypes>();
            _isEnabled = true;
            _motorResistance = "";
            if (mc != null)
            {
                createAvailableValues(mc);
                MCObject motorType = mc.getObjectByIndex("0x6402", "0x00");
                if (motorType != null)
                {
                    _motorType = (MotorTypes)new DataTransformer().getNumericValueU16(motorType.Value);
                }
            }
        }

        public MotorTypes MotorType
        {
            get { return _motorType; }
            set
            {
                _motorType = value;
                OnPropertyChanged("MotorType");
            }
        }

        public ObservableCollection<MotorTypes> MotorTypes
        {
            get { return _motorTypes; }
            set
            {
                _motorTypes = value;
                OnPropertyChanged("MotorTypes");
            }
        }

        /// <summary>False while the drive's settings may not be edited.</summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>Motor resistance in mOhm, as text ("" until known).</summary>
        public string MotorResistance
        {
            get { return _motorResistance; }
            set
            {
                _motorResistance = value;
                OnPropertyChanged("MotorResistance");
            }
        }

        public string MotorInductance { get; set; }

        public string MotorRatedCurrent { get; set; }

        public string MotorRatedTorque { get; set; }

        public string MaxMotorSpeed { get; set; }

        public double TorqueConstant { get; set; }

        /// <summary>
        /// True for the motor types that move along a line (force instead of torque).
        /// </summary>
        public bool isLinear(MotorTypes motorType)
        {
            switch (motorType)
            {
                case Enums.MotorTypes.LinearBrushlessAC:
                case Enums.MotorTypes.LinearBrushlessDC:
                case Enums.MotorTypes.LinearVoiceCoil:
                case Enums.MotorTypes.LinearDCBrushed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills the type list with the motor types the drive reports; every type when the drive
        /// does not report them.
        /// </summary>
        public void createAvailableValues(MotionController mc)
        {
            ObservableCollection<MotorTypes> motorTypes = new ObservableCollection<MotorTypes>();
            cCOMMNETAPIDriveCapabilities capabilities = (mc != null) ? mc.getDriveCapabilities() : null;
            List<EMotorTypesManaged> supported = (capabilities != null) ? capabilities.SupportedMotorTypes : null;
            if (supported != null)
            {
                foreach (EMotorTypesManaged motorType in supported)
                {
                    if (Enum.IsDefined(typeof(MotorTypes), (ushort)motorType))
                    {
                        motorTypes.Add((MotorTypes)(ushort)motorType);
                    }
                }
            }
            else
            {
                foreach (MotorTypes motorType in Enum.GetValues(typeof(MotorTypes)))
                {
                    motorTypes.Add(motorType);
                }
            }
            MotorTypes = motorTypes;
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

/*
 * User units of the drive: position, velocity and acceleration units (stored in the drive as unit
 * codes in 0x60A8, 0x60A9 and 0x60AA) and the force or torque unit of linear or rotary motors.
 * A unit code is laid out as the CiA 402 SI unit objects: prefix in byte 3 (0xFD milli, 0xFA
 * micro), unit in byte 2 (0x00 counts, 0x01 metre, 0x10 radian, 0x41 degree, 0xAB revolution)
 * and time denominator in byte 1 (0x03 s, 0x47 min, 0x57 s²).
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace MCManager.Models
{
    public class SettingsUnits
    {
        private static readonly Dictionary<string, uint> _unitCodes = new Dictionary<string, uint>
        {
            { "c", 0x00000000 }, { "rad", 0x00100000 }, { "º", 0x00410000 }, { "mm", 0xFD010000 }, { "um", 0xFA010000 },
            { "c/s", 0x00000300 }, { "rad/s", 0x00100300 }, { "º/s", 0x00410300 }, { "rpm", 0x00AB4700 }, { "mm/s", 0xFD010300 }, { "um/s", 0xFA010300 },
            { "c/s2", 0x00005700 }, { "rad/s2", 0x00105700 }, { "º/s2", 0x00415700 }, { "mm/s2", 0xFD015700 }, { "um/s2", 0xFA015700 }
        };

        public SettingsUnits()
        {
            PositionUnitValues = new ObservableCollection<string> { "c", "rad", "º", "mm", "um" };
            VelocityUnitValues = new ObservableCollection<string> { "c/s", "rad/s", "º/s", "rpm", "mm/s", "um/s" };
            AccelerationUnitValues = new ObservableCollection<string> { "c/s2", "rad/s2", "º/s2", "mm/s2", "um/s2" };
            LinearForceUnitValues = new ObservableCollection<string> { "N", "mN" };
            RotaryTorqueUnitValues = new ObservableCollection<string> { "Nm", "mNm" };

            PositionUnit = PositionUnitValues[0];
            VelocityUnit = VelocityUnitValues[0];
            AccelerationUnit = AccelerationUnitValues[0];
            LinearForceUnit = LinearForceUnitValues[0];
            RotaryTorqueUnit = RotaryTorqueUnitValues[0];
            IsEnabled = true;
        }

        /// <summary>
        /// Copy of another units object (its units and flags).
        /// </summary>
        public SettingsUnits(SettingsUnits other) : this()
        {
            PositionUnit = other.PositionUnit;
            VelocityUnit = other.VelocityUnit;
            AccelerationUnit = other.AccelerationUnit;
            LinearForceUnit = other.LinearForceUnit;
            RotaryTorqueUnit = other.RotaryTorqueUnit;
            IsEnabled = other.IsEnabled;
            UserDisabled = other.UserDisabled;
        }

        public string PositionUnit { get; set; }

        public ObservableCollection<string> PositionUnitValues { get; private set; }

        public string VelocityUnit { get; set; }

        public ObservableCollection<string> VelocityUnitValues { get; private set; }

        public string AccelerationUnit { get; set; }

        public ObservableCollection<string> AccelerationUnitValues { get; private set; }

        public string LinearForceUnit { get; set; }

        public ObservableCollection<string> LinearForceUnitValues { get; private set; }

        public string RotaryTorqueUnit { get; set; }

        public ObservableCollection<string> RotaryTorqueUnitValues { get; private set; }

        /// <summary>False while the drive's settings may not be edited.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>True when the drive lacks the unit objects.</summary>
        public bool UserDisabled { get; set; }

        /// <summary>
        /// Unit text of a drive unit code; null for a code that names no unit.
        /// </summary>
        public string getUnitsFromValue(uint value)
        {
            foreach (KeyValuePair<string, uint> unit in _unitCodes)
            {
                if (unit.Value == value)
                {
                    return unit.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Drive unit code of a unit text, as "0x" hex text.
        /// </summary>
        public string getValueFromUnits(string units)
        {
            uint code;
            if ((units == null) || !_unitCodes.TryGetValue(units, out code))
            {
                throw new System.ArgumentException("Unknown units: " + units);
            }
            return "0x" + code.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Holds one row of the drive state table: a name, the mask and expected value used to recognise
 * the state in a status word, an Active flag that the view model sets, and six flags describing
 * what the state permits. The view model builds each instance once, fills the flags with
 * SetOperations and afterwards only toggles Active. Each property setter raises a change
 * notification on every assignment, even when the value is unchanged.
 */
using System;
using Telerik.Windows.Controls;


namespace MCStatus.Models
{
    /// <summary>
    /// Stores relevant information about a drive state (Status Word related information)
    /// </summary>
    public class MCState : ViewModelBase
    {
        string _sName;
        bool _bIsActive;
        UInt16 _u16Mask;
        UInt16 _u16Value;
        /// <summary>
        /// These fields are public, so writing to them directly skips the change notification that
        /// the matching properties raise.
        /// </summary>
        public bool _bBrake;
        public bool _bLowPow;
        public bool _bHighPow;
        public bool _bDriveFunctions;
        public bool _bConfigAllow;
        public bool _bShuntControl;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="u16Mask"></param>
        /// <param name="u16Value"></param>
        public MCState(string sName, UInt16 u16Mask, UInt16 u16Value)
        {
            // The operation flags and Active start false until SetOperations and the first status
            // word set them.
            _sName = sName;

            _u16Mask = u16Mask;
            _u16Value = u16Value;
        }

        /// <summary>
        /// Indicates whether the state is active or it's not.
        /// </summary>
        public bool Active
        {
            get
            {
                return _bIsActive;
            }

            set
            {
                _bIsActive = value;
                // Raised on every set, so a bound row refreshes its Active value each time the
                // view model re-evaluates the states.
                OnPropertyChanged("Active");
            }
        }

        /// <summary>
        /// Indicates the mask that must be applied together with the Status Word to select this state.
        /// </summary>
        public UInt16 Mask
        {
            // A state matches when the status word ANDed with Mask equals Value; e.g. mask 0x004F
            // and value 0x0040 match 0x0250, since 0x0250 & 0x004F = 0x0040.
            get
            {
                return _u16Mask;
            }

            set
            {
                _u16Mask = value;
                OnPropertyChanged("Mask");
            }
        }

        /// <summary>
        /// Indicates the name of this state.
        /// </summary>
        public string State
        {
            get
            {
                return _sName;
            }

            set
            {
                _sName = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Indicates the expected value of the masked Status Word for this state.
        /// </summary>
        public UInt16 Value
        {
            get
            {
                return _u16Value;
            }

            set
            {
                _u16Value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Indicates the path of the icon that indicates that the bit is 1.
        /// </summary>
        public String SuccessIcon
        {
            get
            {
                // Every state returns the same icon path, taken from ResourceNames.
                return ResourceNames.SuccessIcon;
            }
        }

        /// <summary>
        /// Indicates the state of the Brake in Hardware.
        /// </summary>
        public bool BrakeApplied
        {
            get
            {
                // Reads the field that SetOperations fills as its first argument.
                return _bBrake;
            }

            set
            {
                _bBrake = value;
                OnPropertyChanged("BrakeApplied");
            }
        }

        /// <summary>
        /// Indicates the state of the low power in Hardware.
        /// </summary>
        public bool LowPowerApplied
        {
            get
            {
                return _bLowPow;
            }

            set
            {
                _bLowPow = value;
                OnPropertyChanged("LowPowerApplied");
            }
        }

        /// <summary>
        /// Indicates the state of the high power in Hardware.
        /// </summary>
        public bool HighPowerApplied
        {
            get
            {
                return _bHighPow;
            }

            set
            {
                _bHighPow = value;
                OnPropertyChanged("HighPowerApplied");
            }
        }

        /// <summary>
        /// Indicates the Drive Functions that can be executed in the particular Status Word State.
        /// </summary>
        public bool DriveFunctionsEnabled
        {
            get
            {
                return _bDriveFunctions;
            }

            set
            {
                _bDriveFunctions = value;
                OnPropertyChanged("DriveFunctionsEnabled");
            }
        }

        /// <summary>
        /// Indicates if the Configuration is available in the particular Status Word State.
        /// </summary>
        public bool ConfigurationAllowed
        {
            get
            {
                return _bConfigAllow;
            }

            set
            {
                _bConfigAllow = value;
                OnPropertyChanged("ConfigurationAllowed");
            }
        }

        /// <summary>
        /// Indicates if the Shunt Control is enabled or not in the particular Status Word State.
        /// </summary>
        public bool ShuntControlEnabled
        {
            get
            {
                return _bShuntControl;
            }

            set
            {
                _bShuntControl = value;
                OnPropertyChanged("ShuntControlEnabled");
            }
        }

        /// <summary>
        /// Method that allows setting the values related to State operations at the same time.
        /// </summary>
        /// <param name="bBrake"></param>
        /// <param name="bLowPow"></param>
        /// <param name="bHighPow"></param>
        /// <param name="bDriveFunctions"></param>
        /// <param name="bConfigAllow"></param>
        /// <param name="bShuntControl"></param>
        public void SetOperations(bool bBrake, bool bLowPow, bool bHighPow, bool bDriveFunctions, bool bConfigAllow, bool bShuntControl)
        {
            // Assigns the fields directly, so no change notifications are raised; the view model
            // calls this only while building the list, before exposing it.
            _bBrake = bBrake;
            _bLowPow = bLowPow;
            _bHighPow = bHighPow;
            _bDriveFunctions = bDriveFunctions;
            _bConfigAllow = bConfigAllow;
            _bShuntControl = bShuntControl;
        }
    }
}

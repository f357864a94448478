/*
 * Pairs a saved EmclMacro with a dictionary of register values keyed by string, both null until
 * assigned. Each property setter raises PropertyChanged, so replacing either object updates
 * bindings.
 */
using System.Collections.Generic;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    /// <summary>
    /// Class that represents a motion macro backup.
    /// </summary>
    public class MotionMacroBackup : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MotionMacroBackup()
        {
            _macro = null;
            _registers = null;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Macro.
        /// </summary>
        public EmclMacro Macro
        {
            get { return _macro; }
            set
            {
                _macro = value;
                OnPropertyChanged("Macro");
            }
        }
        /// <summary>
        /// Registers.
        /// </summary>
        public Dictionary<string, string> Registers
        {
            // Only replacing the dictionary notifies. Adding or changing entries in the held
            // dictionary raises nothing, so a new dictionary must be assigned to refresh bindings.
            get { return _registers; }
            set
            {
                _registers = value;
                OnPropertyChanged("Registers");
            }
        }
        #endregion

        #region Attributes
        private EmclMacro _macro;
        private Dictionary<string, string> _registers;
        #endregion
    }
}

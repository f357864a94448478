/*
 * Models one interrupt entry for display and editing: its vector text, its name, an active flag
 * and the macro chosen to handle it. Each property raises a change notification when set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Telerik.Windows.Controls;
using MCManager.Models;
using MCComposer.Models;
using System.Collections.ObjectModel;

namespace MCComposer.Models
{
    //Describes an Interruption (Static Macro)
    public class ComposerInterruption : ViewModelBase
    {
        private bool _bIsActive;
        private string _sInterruptVector;
        private string _sName;
        private string _sMacroNumber;
        private ObservableCollection<string> _availableMacros;

        #region Methods
        public ComposerInterruption(string sInterruptVector, string sName)
        {
            this._sInterruptVector = sInterruptVector;
            this._sName = sName;
            this._bIsActive = false;
            // The choice list is "--" followed by "1" to "59", 60 strings in all, so macro 0 is
            // not offered.
            _availableMacros = new ObservableCollection<string>();
            _availableMacros.Add("--");
            for (UInt16 i = 1; i < 60; i++)
            {
                _availableMacros.Add(i.ToString());
            }
            // New entries start inactive with "--" selected.
            _sMacroNumber = _availableMacros.ElementAt(0);

        }
        #endregion

        #region Fields

        public string InterruptVector
        {
            get { return _sInterruptVector; }
            set { _sInterruptVector = value; this.OnPropertyChanged("InterruptVector"); }
        }

        public bool IsActive
        {
            get { return _bIsActive; }
            set { _bIsActive = value; this.OnPropertyChanged("IsActive"); }
        }

        public string Name
        {
            get { return _sName; }
            set { _sName = value; this.OnPropertyChanged("Name"); }
        }

        public string MacroNumber
        {
            get { return _sMacroNumber; }
            // MacroNumber is not checked against AvailableMacros, so any string can be stored
            // here.
            set { _sMacroNumber = value; this.OnPropertyChanged("MacroNumber"); }
        }

        /// <summary>
        /// Only the reference is read-only; the list can still be changed through the collection
        /// itself.
        /// </summary>
        public ObservableCollection<string> AvailableMacros
        {
            get { return _availableMacros; }
        }

        #endregion
    }

}

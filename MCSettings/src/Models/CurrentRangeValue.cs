/*
 * Holds one current-range entry for the UI: four strings taken as given, plus selected and synched
 * flags. Each setter stores its value and then raises a change notice under the property's own
 * name, so bound controls refresh. Setters do not compare with the old value, so assigning the
 * same value still sends a notice.
 */
using System;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class CurrentRangeValue : ViewModelBase
    {
        private String _sValue;
        private String _sRange;
        private String _sMeasurableRange;
        private String _sResolution;
        private bool   _bSelected;
        private bool   _bSynched;

        /// <summary>
        /// The strings are stored as passed, null included, with no parsing or checks. Both flags
        /// start false until the UI or other code sets them.
        /// </summary>
        public CurrentRangeValue(String value, String range, String measurable_range, String resolution)
        {
            this._sValue           = value;
            this._sRange           = range;
            this._sMeasurableRange = measurable_range;
            this._sResolution      = resolution;
            this._bSelected        = false;
            this._bSynched         = false;
        }

        public String Value
        {
            get { return this._sValue; }
            set
            {
                this._sValue = value;
                // The string passed must match the property name exactly, or bindings to Value
                // will not refresh.
                OnPropertyChanged("Value");
            }
        }

         public String Range
        {
            get { return this._sRange; }
            set
            {
                this._sRange = value;
                OnPropertyChanged("Range");
            }
        }

         public String MeasurableRange
         {
             get { return this._sMeasurableRange; }
             set
             {
                 this._sMeasurableRange = value;
                 OnPropertyChanged("MeasurableRange");
             }
         }

         public String Resolution
         {
             get { return this._sResolution; }
             set
             {
                 this._sResolution = value;
                 OnPropertyChanged("Resolution");
             }
         }

         /// <summary>
         /// IsSelected and IsSynched are separate flags; nothing in this class keeps one in step
         /// with the other.
         /// </summary>
         public bool IsSelected
         {
             get { return this._bSelected; }
             set
             {
                 this._bSelected = value;
                 OnPropertyChanged("IsSelected");
             }
         }

         public bool IsSynched
         {
             get { return this._bSynched; }
             set
             {
                 this._bSynched = value;
                 OnPropertyChanged("IsSynched");
             }
         }
    }
}

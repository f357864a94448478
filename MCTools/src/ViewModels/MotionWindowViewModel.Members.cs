/*
 * The members of the Motion window's view model that its pieces use and none declares: the unit
 * names of the drive's user units, the live readings, the visibility and enable states the view
 * binds, the trajectory channels, the view's tooltip callbacks, and the window's life: onLoad
 * puts the saved layout on the window, onDriveNameChanged names it after its drive, and
 * onWindowClosed reviews changed values, stops the motion, puts back the command source, the
 * operation mode and the backed-up macro, and saves the layout and options.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using MCManager.Models;
using MCTools.Models;
using MCTools.Views;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        #region Units

        public string PositionUnits
        {
            get { return (_units != null) ? _units.PositionUnit : ""; }
        }

        public string VelocityUnits
        {
            get { return (_units != null) ? _units.VelocityUnit : ""; }
        }

        public string AccelerationUnits
        {
            get { return (_units != null) ? _units.AccelerationUnit : ""; }
        }

        /// <summary>
        /// Force units on a linear motor, torque units otherwise.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                if (_units == null)
                {
                    return "";
                }
                return _motor.isLinear(_motor.MotorType) ? _units.LinearForceUnit : _units.RotaryTorqueUnit;
            }
        }

        public string TorqueSlopeUnits
        {
            get { return TorqueUnits + "/s"; }
        }

        #endregion

        #region Live readings

        public double ActualPosition
        {
            get { return _dActualPosition; }
            set
            {
                _dActualPosition = value;
                OnPropertyChanged("ActualPosition");
            }
        }

        public string ActualVelocity
        {
            get { return _sActualVelocity; }
            set
            {
                _sActualVelocity = value;
                OnPropertyChanged("ActualVelocity");
            }
        }

        public string ActualTorque
        {
            get { return _sActualTorque; }
            set
            {
                _sActualTorque = value;
                OnPropertyChanged("ActualTorque");
            }
        }

        /// <summary>
        /// Status bits of the current mode, one row each.
        /// </summary>
        public ObservableCollection<MotionStatusInfo> StatusInfo
        {
            get { return _statusValues; }
        }

        #endregion

        #region Visibility

        public Visibility IsPosition
        {
            get { return _isPosition; }
            set
            {
                _isPosition = value;
                OnPropertyChanged("IsPosition");
            }
        }

        public Visibility IsVelocity
        {
            get { return _isVelocity; }
            set
            {
                _isVelocity = value;
                OnPropertyChanged("IsVelocity");
            }
        }

        public Visibility IsTorque
        {
            get { return _isTorque; }
            set
            {
                _isTorque = value;
                OnPropertyChanged("IsTorque");
            }
        }

        public Visibility IsHoming
        {
            get { return _isHoming; }
            set
            {
                _isHoming = value;
                OnPropertyChanged("IsHoming");
            }
        }

        public Visibility IsOscillation
        {
            get { return _isOscillation; }
            set
            {
                _isOscillation = value;
                OnPropertyChanged("IsOscillation");
            }
        }

        public Visibility IsOpenLoop
        {
            get { return _isOpenLoop; }
            set
            {
                _isOpenLoop = value;
                OnPropertyChanged("IsOpenLoop");
            }
        }

        public Visibility IsLoopsPosition
        {
            get { return _isLoopsPosition; }
            set
            {
                _isLoopsPosition = value;
                OnPropertyChanged("IsLoopsPosition");
            }
        }

        public Visibility IsLoopsVelocity
        {
            get { return _isLoopsVelocity; }
            set
            {
                _isLoopsVelocity = value;
                OnPropertyChanged("IsLoopsVelocity");
            }
        }

        public Visibility StatusTableVisible
        {
            get { return _statusTableVisible; }
            set
            {
                _statusTableVisible = value;
                OnPropertyChanged("StatusTableVisible");
            }
        }

        public Visibility ActualPositionVisible
        {
            get { return _actualPositionVisibility; }
            set
            {
                _actualPositionVisibility = value;
                OnPropertyChanged("ActualPositionVisible");
            }
        }

        public Visibility ActualVelocityVisible
        {
            get { return _actualVelocityVisibility; }
            set
            {
                _actualVelocityVisibility = value;
                OnPropertyChanged("ActualVelocityVisible");
            }
        }

        public Visibility ActualTorqueVisible
        {
            get { return _actualTorqueVisibility; }
            set
            {
                _actualTorqueVisibility = value;
                OnPropertyChanged("ActualTorqueVisible");
            }
        }

        public Visibility LoopConfigVisible
        {
            get { return _loopConfigTitleVisible; }
            set
            {
                _loopConfigTitleVisible = value;
                OnPropertyChanged("LoopConfigVisible");
            }
        }

        public Visibility ChartVisible
        {
            get { return _chartVisible; }
            set
            {
                _chartVisible = value;
                OnPropertyChanged("ChartVisible");
            }
        }

        public Visibility MotionConfigButtonVisible
        {
            get { return _motionConfigButtonVisible; }
            set
            {
                _motionConfigButtonVisible = value;
                OnPropertyChanged("MotionConfigButtonVisible");
            }
        }

        public Visibility SpeedIndexSearchVisibility
        {
            get { return _speedIndexSearchVisibility; }
            set
            {
                _speedIndexSearchVisibility = value;
                OnPropertyChanged("SpeedIndexSearchVisibility");
            }
        }

        #endregion

        #region Buttons

        public bool StartMotionEnabled
        {
            get { return _startMotionEnabled; }
            set
            {
                _startMotionEnabled = value;
                OnPropertyChanged("StartMotionEnabled");
            }
        }

        public bool StopMotionEnabled
        {
            get { return _stopMotionEnabled; }
            set
            {
                _stopMotionEnabled = value;
                OnPropertyChanged("StopMotionEnabled");
            }
        }

        public bool GoHomeButtonEnabled
        {
            get { return _goHomeBtnEnabled; }
            set
            {
                _goHomeBtnEnabled = value;
                OnPropertyChanged("GoHomeButtonEnabled");
            }
        }

        #endregion

        #region Chart

        /// <summary>
        /// The trajectory preview: position (index 0) and velocity (index 1).
        /// </summary>
        public ObservableCollection<TrajectoryChannel> Channels
        {
            get { return _channels; }
        }

        public string TimeLegend
        {
            get { return _sTimeLegend; }
            set
            {
                _sTimeLegend = value;
                OnPropertyChanged("TimeLegend");
            }
        }

        #endregion

        #region View callbacks

        public DisableTooltipsDelegate DisableTooltips
        {
            set { _disableTooltipsDelegate = value; }
        }

        public UpdateTooltipsDelegate UpdateTooltips
        {
            set { _updateTooltipsDelegate = value; }
        }

        #endregion

        #region Status rows

        // The status table binds the rows themselves; these tell it that the rows' shown state
        // (which rows, their texts, their backgrounds) was rebuilt or changed.
        private void OnPropertiesChangedMotionStatusInfoVisibility()
        {
            OnPropertyChanged("StatusInfo");
        }

        private void OnPropertiesChangedMotionStatusInfoText()
        {
            OnPropertyChanged("StatusInfo");
        }

        private void OnPropertiesChangedMotionStatusInfoBackground()
        {
            OnPropertyChanged("StatusInfo");
        }

        #endregion

        #region Window life

        /// <summary>
        /// Puts the layout read by LoadMotionConfiguration on the window.
        /// </summary>
        private void onLoad()
        {
            if (Window == null)
            {
                return;
            }
            Window.Width = (_windowWidth > 0) ? _windowWidth : dCDefaultWindowWidth;
            Window.Height = (_windowHeight > 0) ? _windowHeight : dCDefaultWindowHeight;
            if (_windowLeft.HasValue && _windowTop.HasValue)
            {
                Window.WindowStartupLocation = WindowStartupLocation.Manual;
                Window.Left = _windowLeft.Value;
                Window.Top = _windowTop.Value;
            }
            Window.WindowState = _windowState;
        }

        /// <summary>
        /// The window carries its drive's name.
        /// </summary>
        private void onDriveNameChanged(string current_name, string future_name)
        {
            WindowHeader = "Motion - " + future_name;
        }

        /// <summary>
        /// The online drives changed: when this window's drive is no longer online, it closes.
        /// </summary>
        private void StatusBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_mcManager.getOnlineMCByName(_myMC.Name) == null)
            {
                OnClose(null);
            }
        }

        /// <summary>
        /// The window is closing. Returns false (the window stays open) when the user cancels the
        /// review of the changed values.
        /// </summary>
        public bool onWindowClosed()
        {
            if (!RestoreValues())
            {
                return false;
            }
            IsClosing = true;

            if (_disableTooltipsDelegate != null)
            {
                _disableTooltipsDelegate();
            }

            OnStopMotion(null);

            // The command source and the operation mode go back to what they were at opening.
            try
            {
                if (_commandSource_mcObj != null)
                {
                    _myMC.writeMCObjectToNetwork("0x2430", "0x00", _sCommandSourceBackup);
                }
                _myMC.writeMCObjectToNetwork("0x6060", "0x00", _sMotionModeBackup);
            }
            catch (Exception)
            {
            }

            // The macro slot gets back the macro it held before the test macros.
            if (_macroBackup != null)
            {
                OnRestoreBackupMotionMacro(null);
            }

            SaveMotionConfiguration();

            if (_statusEvHandler != null)
            {
                _myMC.deleteEventReaderDelegate(Statusword_mcObj, _statusEvHandler);
            }
            if (_macroEvHandler != null)
            {
                _myMC.deleteEventReaderDelegate(Accum_mcObj, _macroEvHandler);
            }
            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;

            _myMC.MotionWindowOpen = false;
            _myMC.WindowClosed("Motion");
            return true;
        }

        #endregion
    }
}

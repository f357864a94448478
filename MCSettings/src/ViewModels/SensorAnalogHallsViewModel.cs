/*
 * Edits three linear gains and three linear offsets of the online drive's analog Hall channels. It
 * also runs a motion test and a calibration based on that test. Each value is kept twice:
 * _settings holds what the user edits and _settingsSynch holds what the drive last confirmed, and
 * the Color properties and the unsaved-change prompts compare the two. Navigating to the view
 * reads the values and installs toolbar buttons. The Check command spins the motor on a background
 * worker, samples the three channels for up to ten seconds and scores the samples, and the
 * Calibrate command turns those same samples into new gains and offsets. Edited values go to the
 * drive only through the review window and SaveValuesCommand, or through SaveParameters when the
 * view is left.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using COMMNETAPI;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using MCSettings.Models;
using MCSettings.Views;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// View model whose lifetime Prism navigation controls. OnNavigatedTo binds it to a drive and
    /// installs toolbar buttons, and OnNavigatedFrom offers to save and then removes those buttons.
    /// The view binds to the string value properties, their Color partners, the chart collection
    /// and the commands.
    /// </summary>
    public class SensorAnalogHallsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Display names of the six values. CreateSavingValues uses them as row names and
        /// OnSaveValues uses them as FirstOrDefault keys, so both places must use the same constant
        /// or that value is never written.
        /// </summary>
        private const string sCLinearHall1Offset = "Linear Hall1 Offset";
        private const string sCLinearHall2Offset = "Linear Hall2 Offset";
        private const string sCLinearHall3Offset = "Linear Hall3 Offset";
        private const string sCLinearGain1 = "Linear Gain1";
        private const string sCLinearGain2 = "Linear Gain2";
        private const string sCLinearGain3 = "Linear Gain3";

        /// <summary>
        /// Resolved once in the constructor. Used to publish the review data as the MainRegion
        /// context before a review window opens.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Shared manager singleton. Here it only looks up the online drive by name and records the
        /// current drive name.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Drive selected in OnNavigatedTo when the navigation carries an ID parameter.
        /// GetParameters, SaveParameters, the worker and most command handlers use it, so they
        /// depend on that navigation having run first.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Values being edited and bound. GetParameters replaces this with whatever
        /// ConfigHelper.SensorsSettings returns, and SaveParameters assigns it back there.
        /// </summary>
        private SettingsSensors _settings;
        /// <summary>
        /// Last drive-confirmed string for each field, taken from the objects' SyncValue. A field
        /// that differs from _settings counts as unsaved and is drawn with the modified brush.
        /// </summary>
        private SettingsSensors _settingsSynch;

        /// <summary>
        /// Converts the drive objects' string values to numbers. The UInt16 variant is used for
        /// stored settings, getNumericValue16 for sampled readings and the UInt32 variant for the
        /// nominal ratings.
        /// </summary>
        private DataTransformer _dt;
        /// <summary>
        /// Brushes returned by the Color properties: _base when a field matches the drive,
        /// _modified when it differs.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;

        /// <summary>
        /// Samples from the most recent Check run, one entry per loop pass with all three channel
        /// readings. The Check worker clears it at the start of every run, and Calibrate refuses to
        /// start while it is null or empty.
        /// </summary>
        private ObservableCollection<AnalogHallsValue> _analogHallsValues;
        /// <summary>
        /// Chart points derived from _analogHallsValues. calculateAnalogChartValues rebuilds it on
        /// the UI thread and checkAnalogValues reads it.
        /// </summary>
        private RadObservableCollection<AnalogChartValue> _analogChartValues;
        /// <summary>
        /// Error percentage that checkAnalogValues computes and the result dialog shows rounded to
        /// two decimals.
        /// </summary>
        private Double _analogCheckError;

        private BackgroundWorker _bWorkerCheckAnalogHalls = null;
        private BackgroundWorker _bWorkerCalibrateAnalogHalls = null;

        /// <summary>
        /// The upper and lower item collections are the toolbar's own lists, edited in place.
        /// _upperToolbarItemsBak is a copy of the upper list taken before this page adds its
        /// buttons, and removeToolbarIcons restores it.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #region Constructor
        /// <summary>
        /// Gets the region manager through the Prism service locator, so the container must exist
        /// before this view model is built. Both settings objects start as fresh SettingsSensors
        /// instances until GetParameters fills them.
        /// </summary>
        public SensorAnalogHallsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;

            _dt = new DataTransformer();
            _settings = new SettingsSensors();
            _settingsSynch = new SettingsSensors();

            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // Each Can handler below returns true, so these three commands are always enabled. The
            // remaining five are created without a can-execute check.
            RestoreDefaultAnalogValues = new DelegateCommand<object>(OnRestoreDefaultAnalogValues, CanRestoreDefaultAnalogValues);
            CheckAnalogHalls = new DelegateCommand<object>(OnCheckAnalogHalls, CanCheckAnalogHalls);
            CalibrateAnalogHalls = new DelegateCommand<object>(OnCalibrateAnalogHalls, CanCalibrateAnalogHalls);
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);

            // Each worker is created and wired once. The handlers that start them test IsBusy
            // first, because calling RunWorkerAsync on a busy BackgroundWorker throws
            // InvalidOperationException.
            _bWorkerCheckAnalogHalls = new BackgroundWorker();
            _bWorkerCheckAnalogHalls.DoWork += new DoWorkEventHandler(WorkerCheckAnalogHallsDoWork);
            _bWorkerCheckAnalogHalls.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCheckAnalogHallsWorkCompleted);

            _bWorkerCalibrateAnalogHalls = new BackgroundWorker();
            _bWorkerCalibrateAnalogHalls.DoWork += new DoWorkEventHandler(WorkerCalibrateAnalogHallsDoWork);
            _bWorkerCalibrateAnalogHalls.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCalibrateAnalogHallsWorkCompleted);
        }
        #endregion

        #region Imagenes del header
        /// <summary>
        /// Header icon path produced by the shared image converter from the file name. The other
        /// image properties are fixed relative paths bound by the view.
        /// </summary>
        public string HeaderImage
        {
            get
            {
                return ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_48.png", null) as string;
            }
        }

        public string InfoImage
        {
            get
            {
                return @"../Resources/info_small.png";
            }
        }

        public string AnHallsRestoreImage
        {
            get
            {
                return @"../Resources/ahalls_restore.png";
            }
        }

        public string AnHallsCheckImage
        {
            get
            {
                return @"../Resources/ahalls_check.png";
            }
        }

        public string AnHallsCalibrateImage
        {
            get
            {
                return @"../Resources/ahalls_calibrate.png";
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each value property writes straight into _settings and raises notifications for itself
        /// and its Color partner, so the highlight follows every edit. Values stay strings exactly
        /// as entered, and nothing here parses or range-checks them.
        /// </summary>
        public String LinearHall1Offset
        {
            get
            {
                return _settings.LinearHall1Offset;
            }
            set
            {
                _settings.LinearHall1Offset = value;
                OnPropertyChanged("LinearHall1Offset");
                OnPropertyChanged("LinearHall1OffsetColor");
            }
        }

        /// <summary>
        /// Returns the modified brush while the edited string differs from the drive-confirmed one.
        /// The test is ordinal string equality, so "0100" against "100" still counts as modified.
        /// </summary>
        public System.Windows.Media.Brush LinearHall1OffsetColor
        {
            get
            {
                if (_settings.LinearHall1Offset != _settingsSynch.LinearHall1Offset)
                    return _modified;
                else
                    return _base;
            }
        }

        public String LinearHall2Offset
        {
            get
            {
                return _settings.LinearHall2Offset;
            }
            set
            {
                _settings.LinearHall2Offset = value;
                OnPropertyChanged("LinearHall2Offset");
                OnPropertyChanged("LinearHall2OffsetColor");
            }
        }

        public System.Windows.Media.Brush LinearHall2OffsetColor
        {
            get
            {
                if (_settings.LinearHall2Offset != _settingsSynch.LinearHall2Offset)
                    return _modified;
                else
                    return _base;
            }
        }

        public String LinearHall3Offset
        {
            get
            {
                return _settings.LinearHall3Offset;
            }
            set
            {
                _settings.LinearHall3Offset = value;
                OnPropertyChanged("LinearHall3Offset");
                OnPropertyChanged("LinearHall3OffsetColor");
            }
        }

        public System.Windows.Media.Brush LinearHall3OffsetColor
        {
            get
            {
                if (_settings.LinearHall3Offset != _settingsSynch.LinearHall3Offset)
                    return _modified;
                else
                    return _base;
            }
        }

        /// <summary>
        /// The gains follow the same pattern as the offsets. RestoreDefaultAnalogValues, the
        /// calibration worker, OnClosedRead and GetParameters all go through these setters, so
        /// every change path also raises the colour notification.
        /// </summary>
        public String LinearGain1
        {
            get
            {
                return _settings.LinearGain1;
            }
            set
            {
                _settings.LinearGain1 = value;
                OnPropertyChanged("LinearGain1");
                OnPropertyChanged("LinearGain1Color");
            }
        }

        public System.Windows.Media.Brush LinearGain1Color
        {
            get
            {
                if (_settings.LinearGain1 != _settingsSynch.LinearGain1)
                    return _modified;
                else
                    return _base;
            }
        }

        public String LinearGain2
        {
            get
            {
                return _settings.LinearGain2;
            }
            set
            {
                _settings.LinearGain2 = value;
                OnPropertyChanged("LinearGain2");
                OnPropertyChanged("LinearGain2Color");
            }
        }

        public System.Windows.Media.Brush LinearGain2Color
        {
            get
            {
                if (_settings.LinearGain2 != _settingsSynch.LinearGain2)
                    return _modified;
                else
                    return _base;
            }
        }

        public String LinearGain3
        {
            get
            {
                return _settings.LinearGain3;
            }
            set
            {
                _settings.LinearGain3 = value;
                OnPropertyChanged("LinearGain3");
                OnPropertyChanged("LinearGain3Color");
            }
        }

        public System.Windows.Media.Brush LinearGain3Color
        {
            get
            {
                if (_settings.LinearGain3 != _settingsSynch.LinearGain3)
                    return _modified;
                else
                    return _base;
            }
        }

        /// <summary>
        /// calculateAnalogChartValues fills the backing field directly and raises this notification
        /// itself, so the setter is only needed when the whole collection is replaced from outside.
        /// </summary>
        public RadObservableCollection<AnalogChartValue> AnalogChartValues
        {
            get
            {
                return _analogChartValues;
            }
            set
            {
                _analogChartValues = value;
                OnPropertyChanged("AnalogChartValues");
            }
        }

        /// <summary>
        /// Reads and writes the drive's motor settings through ConfigHelper. The getter returns an
        /// empty string while no drive is selected, but the setter always dereferences _myMC.
        /// </summary>
        public String MotorResistance
        {
            get
            {
                if (_myMC != null)
                    return _myMC.ConfigHelper.MotorSettings.MotorResistance;
                else
                    return "";
            }
            set
            {
                _myMC.ConfigHelper.MotorSettings.MotorResistance = value;
                OnPropertyChanged("MotorResistance");
            }
        }
        #endregion

        #region INavigationAware and IRegionMemberLifetime
        /// <summary>
        /// Returning true makes Prism reuse this instance for any navigation request to this view,
        /// whatever parameters it carries.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless the navigation carries an ID. The ID picks the online drive by name
        /// and becomes the manager's current drive name. The menu delegates are registered before
        /// GetParameters, so menu-triggered reloads and saves reach this instance. Toolbar icons
        /// are added before the values are read.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                String strCurrentDriveName = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(strCurrentDriveName);

                _mcManager.CurrentDriveInfo.Name = strCurrentDriveName;

                // always overwrite callback functions
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                addToolbarIcons();
                GetParameters();
            }
        }

        /// <summary>
        /// Runs on leaving the page, but only while the drive is still connected. If any value is
        /// unsaved, the modal review window lists just the changed rows and offers
        /// SaveValuesCommand. The review data is put into the MainRegion context before the window
        /// opens. SaveParameters then copies the edited values into the drive's configuration,
        /// whether or not the user downloaded them.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (_myMC.ConnectionLost == false)
                {
                    if (AreNotSynchedValues() == true)
                    {
                        ObservableCollection<ValueInfo> savingValue = CreateSavingValues(true);
                        SaveValuesReview tmpMRSaveReview = new SaveValuesReview(savingValue, SaveValuesCommand);

                        _regionManager.Regions["MainRegion"].Context = tmpMRSaveReview;

                        LeaveSettingWindow leaveSettingsWindow = new LeaveSettingWindow();
                        leaveSettingsWindow.Header = "Values Review";
                        leaveSettingsWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        leaveSettingsWindow.Owner = Application.Current.MainWindow;
                        leaveSettingsWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
                        leaveSettingsWindow.ShowDialog();
                    }

                    SaveParameters();
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // detach callback functions
                MCMenu.Instance.addGetParametersDelegate(null);
                // Clearing both menu delegates in finally keeps later pages from calling back into
                // this instance, even when the save above threw.
                MCMenu.Instance.addSaveParametersDelegate(null);

                // Toolbar removal has its own try, so a failure there does not escape the
                // navigation handler.
                try
                {
                    removeToolbarIcons();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// With false, Prism removes this view from its region after navigation away, so each visit
        /// starts with a fresh instance and fresh toolbar backup.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Commands

        // RestoreDefaultAnalogValues
        public ICommand RestoreDefaultAnalogValues { get; private set; }

        /// <summary>
        /// Sets the values through the properties so each default that differs from the drive value
        /// turns to the modified brush until downloaded. 65535 is the largest UInt16 and 32767 the
        /// largest Int16. In the calibration formulas these are the gain and offset a channel gets
        /// when its range ratio is 1 and its midpoint is 0.
        /// </summary>
        public void OnRestoreDefaultAnalogValues(object arg)
        {
            // set specific values manually
            LinearGain1 = "65535";
            LinearGain2 = "65535";
            LinearGain3 = "65535";
            LinearHall1Offset = "32767";
            LinearHall2Offset = "32767";
            LinearHall3Offset = "32767";
        }

        public bool CanRestoreDefaultAnalogValues(object arg)
        {
            return true;
        }


        // CheckAnalogHalls
        public ICommand CheckAnalogHalls { get; private set; }

        /// <summary>
        /// Only asks for confirmation. The worker is started from the dialog's Closed handler, so
        /// nothing moves until the user answers.
        /// </summary>
        public void OnCheckAnalogHalls(object arg)
        {
            DialogParameters dp = new DialogParameters();
            dp.Content = "Motor will move. Are you sure?";
            dp.OkButtonContent = "Yes";
            dp.CancelButtonContent = "No";
            dp.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedCheckAnalogHalls);

            RadWindow.Confirm(dp);
        }

        public bool CanCheckAnalogHalls(object arg)
        {
            return true;
        }

        /// <summary>
        /// DialogResult is a nullable bool, so only an explicit Yes starts the check. A Yes while a
        /// run is still going is ignored.
        /// </summary>
        private void OnClosedCheckAnalogHalls(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                if (_bWorkerCheckAnalogHalls.IsBusy == false)
                {
                    _bWorkerCheckAnalogHalls.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reads and keeps the drive's current values for the mode
        /// object, the two auxiliary resolution objects and the six gains and offsets. It then
        /// writes the on-screen gains and offsets, sets the mode object to 3 and target velocity to
        /// 5000, enables the drive, samples for up to ten seconds, and writes the kept values back.
        /// Dialogs and chart updates go through Dispatcher.Invoke because this thread may not touch
        /// WPF objects.
        /// </summary>
        private void WorkerCheckAnalogHallsDoWork(object sender, DoWorkEventArgs e)
        {
            // Clearing here means Calibrate always works on the latest run alone. A run that stops
            // early leaves whatever samples it had collected.
            if (_analogHallsValues == null)
                _analogHallsValues = new ObservableCollection<AnalogHallsValue>();
            else
                _analogHallsValues.Clear();

            try
            {
                // Save necessary drive parameters
                MCObject objModesOfOperation = _myMC.getObjectByIndex("0x6060", "0x0");
                _myMC.getObjectByIndex("0x2c02", "0x03");
                _myMC.getObjectByIndex("0x6063", "0x00");
                MCObject objAuxPositionResolutionNum = _myMC.getObjectByIndex("0x2d00", "0x01");
                MCObject objAuxPositionResolutionDen = _myMC.getObjectByIndex("0x2d00", "0x02");
                MCObject objFUnitNominalCurrent = _myMC.getObjectByIndex("0x6075", "0x00");
                MCObject objFUnitNominalVoltage = _myMC.getObjectByIndex("0x6079", "0x00");
                MCObject objAnalogHalls1 = _myMC.getObjectByIndex("0x2340", "0x01");
                MCObject objAnalogHalls2 = _myMC.getObjectByIndex("0x2340", "0x02");
                MCObject objAnalogHalls3 = _myMC.getObjectByIndex("0x2340", "0x03");
                MCObject objLinearGain1 = _myMC.getObjectByIndex("0x2342", "0x01");
                MCObject objLinearGain2 = _myMC.getObjectByIndex("0x2342", "0x02");
                MCObject objLinearGain3 = _myMC.getObjectByIndex("0x2342", "0x03");
                MCObject objLinearOffset1 = _myMC.getObjectByIndex("0x2341", "0x01");
                MCObject objLinearOffset2 = _myMC.getObjectByIndex("0x2341", "0x02");
                MCObject objLinearOffset3 = _myMC.getObjectByIndex("0x2341", "0x03");

                if (MotorResistance == "")
                    MotorResistance = "6600";

                Int32 iMotorResistance = Convert.ToInt32(MotorResistance);
                objFUnitNominalCurrent = _myMC.readMCObjectFromNetwork(objFUnitNominalCurrent);
                UInt32 iNominalCurrent = _dt.getNumericValueU32(objFUnitNominalCurrent.Value);
                objFUnitNominalVoltage = _myMC.readMCObjectFromNetwork(objFUnitNominalVoltage);
                UInt32 iNominalVoltage = _dt.getNumericValueU32(objFUnitNominalVoltage.Value);

                double fPwm = 0.25 * ((double)iMotorResistance / 1000.0) * ((double)iNominalCurrent / 1000.0) * 100.0;               // (voltage-drop at nom. current at 25deg) / nom. volt.
                fPwm /= (double)iNominalVoltage / 1000.0;
                fPwm = fPwm * 32767.0 / 100.0;

                // Read necessary drive parameters
                objModesOfOperation = _myMC.readMCObjectFromNetwork(objModesOfOperation);
                // Every original is read before anything is written, so the restore block after
                // the loop can put each value back exactly as it was.
                String savedModeOfOperation = objModesOfOperation.Value;
                objAuxPositionResolutionNum = _myMC.readMCObjectFromNetwork(objAuxPositionResolutionNum);
                String auxPositionResolutionNum = objAuxPositionResolutionNum.Value;
                objAuxPositionResolutionDen = _myMC.readMCObjectFromNetwork(objAuxPositionResolutionDen);
                String auxPositionResolutionDen = objAuxPositionResolutionDen.Value;
                objLinearGain1 = _myMC.readMCObjectFromNetwork(objLinearGain1);
                String fLinearGain1 = objLinearGain1.Value;
                objLinearGain2 = _myMC.readMCObjectFromNetwork(objLinearGain2);
                String fLinearGain2 = objLinearGain2.Value;
                objLinearGain3 = _myMC.readMCObjectFromNetwork(objLinearGain3);
                String fLinearGain3 = objLinearGain3.Value;
                objLinearOffset1 = _myMC.readMCObjectFromNetwork(objLinearOffset1);
                String fLinearOffset1 = objLinearOffset1.Value;
                objLinearOffset2 = _myMC.readMCObjectFromNetwork(objLinearOffset2);
                String fLinearOffset2 = objLinearOffset2.Value;
                objLinearOffset3 = _myMC.readMCObjectFromNetwork(objLinearOffset3);
                String fLinearOffset3 = objLinearOffset3.Value;

                // Write drive parameters
                objLinearGain1.Value = LinearGain1;
                // The edited gains and offsets are written before the mode and velocity, so the
                // drive already uses them when it is enabled.
                _myMC.writeMCObjectToNetwork(objLinearGain1);
                objLinearGain2.Value = LinearGain2;
                _myMC.writeMCObjectToNetwork(objLinearGain2);
                objLinearGain3.Value = LinearGain3;
                _myMC.writeMCObjectToNetwork(objLinearGain3);
                objLinearOffset1.Value = LinearHall1Offset;
                _myMC.writeMCObjectToNetwork(objLinearOffset1);
                objLinearOffset2.Value = LinearHall2Offset;
                _myMC.writeMCObjectToNetwork(objLinearOffset2);
                objLinearOffset3.Value = LinearHall3Offset;
                _myMC.writeMCObjectToNetwork(objLinearOffset3);
                // The mode and velocity are sent as strings in the same form the drive objects use
                // elsewhere in this class. savedModeOfOperation puts the mode back afterwards.
                objModesOfOperation.Value = "3";
                _myMC.writeMCObjectToNetwork(objModesOfOperation);
                MCObject targetVelocity = _myMC.getObjectByIndex("0x60ff", "0x00");
                targetVelocity.Value = "5000";
                _myMC.writeMCObjectToNetwork(targetVelocity);

                _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);         // enable Drive

                // Start the analog check moving until velocity is reached
                bool bError = false;
                DateTime StartTime = DateTime.Now;
                DateTime TimeToWait = StartTime.AddSeconds(10.0);
                // Polls until ten seconds after the start. Each pass reads all three channels back
                // to back with no delay, so the number of samples depends on how fast the drive
                // answers, not on a fixed rate.
                while (TimeToWait > DateTime.Now)
                {
                    EStateMachineStatusManaged mcStatus = _myMC.getCurrentState();
                    // Leaving OperationEnabled ends sampling at once, sends SwitchOnDisabled and
                    // marks the run as failed. The samples taken so far stay in _analogHallsValues
                    // and Calibrate can still use them.
                    if (mcStatus != EStateMachineStatusManaged.OperationEnabled)
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        bError = true;
                        break;
                    }
                    else
                    {
                        DateTime TimeMeasurement = DateTime.Now;
                        objAnalogHalls1 = _myMC.readMCObjectFromNetwork(objAnalogHalls1);
                        objAnalogHalls2 = _myMC.readMCObjectFromNetwork(objAnalogHalls2);
                        objAnalogHalls3 = _myMC.readMCObjectFromNetwork(objAnalogHalls3);

                        // One sample per pass, converted with getNumericValue16. Samples are
                        // appended in time order.
                        AnalogHallsValue tmpAnalogHallsValue = new AnalogHallsValue();
                        tmpAnalogHallsValue.Analog1 = _dt.getNumericValue16(objAnalogHalls1.Value);
                        tmpAnalogHallsValue.Analog2 = _dt.getNumericValue16(objAnalogHalls2.Value);
                        tmpAnalogHallsValue.Analog3 = _dt.getNumericValue16(objAnalogHalls3.Value);
                        _analogHallsValues.Add(tmpAnalogHallsValue);
                    }
                }

                // Restore drive
                _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);

                objModesOfOperation.Value = savedModeOfOperation;
                _myMC.writeMCObjectToNetwork(objModesOfOperation);
                objAuxPositionResolutionNum.Value = auxPositionResolutionNum;
                _myMC.writeMCObjectToNetwork(objAuxPositionResolutionNum);
                objAuxPositionResolutionDen.Value = auxPositionResolutionDen;
                _myMC.writeMCObjectToNetwork(objAuxPositionResolutionDen);
                objLinearGain1.Value = fLinearGain1;
                _myMC.writeMCObjectToNetwork(objLinearGain1);
                objLinearGain2.Value = fLinearGain2;
                _myMC.writeMCObjectToNetwork(objLinearGain2);
                objLinearGain3.Value = fLinearGain3;
                _myMC.writeMCObjectToNetwork(objLinearGain3);
                objLinearOffset1.Value = fLinearOffset1;
                _myMC.writeMCObjectToNetwork(objLinearOffset1);
                objLinearOffset2.Value = fLinearOffset2;
                _myMC.writeMCObjectToNetwork(objLinearOffset2);
                objLinearOffset3.Value = fLinearOffset3;
                _myMC.writeMCObjectToNetwork(objLinearOffset3);

                // The scoring dialogs appear only on a clean run. A state change during sampling
                // just reports an error.
                if (bError == true)
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(delegate()
                        {
                            RadWindow.Alert(new DialogParameters() { Content = "Error found during execution", Header = "Analog Halls Check" });
                        }));
                else
                {
                    // Dispatcher.Invoke blocks until the delegate finishes, so the chart
                    // collection is fully rebuilt on the UI thread before checkAnalogValues reads
                    // it on this thread.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(delegate()
                        {
                            calculateAnalogChartValues(_analogHallsValues);
                        }));

                    // The same computed error percentage is shown either way. Only the advice line
                    // depends on the 7.5 limit applied in checkAnalogValues.
                    bool isOkay = checkAnalogValues(_analogHallsValues, _analogChartValues);
                    if (isOkay == true)
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(delegate()
                        {
                            RadWindow.Alert(new DialogParameters() { Content = "Calculated error: " + Math.Round(_analogCheckError, 2) + " %\nCalibration is not necessary", Header = "Analog Halls Check" });
                        }));
                    else
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(delegate()
                        {
                            RadWindow.Alert(new DialogParameters() { Content = "Calculated error: " + Math.Round(_analogCheckError, 2) + " %\nCalibration is recommended", Header = "Analog Halls Check" });
                        }));
                }
            }
            catch (Exception)
            {
                // Any exception from drive access or conversion lands here. The drive is sent to
                // ReadyToSwitchOn, a second failure from that call is ignored, and an error dialog
                // is shown.
                try
                {
                    _myMC.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn);
                }
                catch (Exception)
                {
                }
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(delegate()
                    {
                        RadWindow.Alert(new DialogParameters() { Content = "Error found during execution", Header = "Analog Halls Check" });
                    }));
            }
        }

        /// <summary>
        /// Turns each three-channel sample into one chart point using the form of the Clarke
        /// transform. Alpha and beta project the channels onto two axes, and Z is half their sum.
        /// Example: (1000, -500, -500) gives alpha 1000 + 250 + 250 = 1500, beta 0.866 * -500 -
        /// 0.866 * -500 = 0, and Z 0. The parameter shadows the field of the same name, and the
        /// only caller passes that field.
        /// </summary>
        private void calculateAnalogChartValues(ObservableCollection<AnalogHallsValue> _analogHallsValues)
        {
            // Clearing in place keeps the collection the chart is bound to. The notification at
            // the end covers the first run, when a new collection was created instead.
            if (_analogChartValues == null)
                _analogChartValues = new RadObservableCollection<AnalogChartValue>();
            else
                _analogChartValues.Clear();

            double factor = Math.Sqrt(3.0) / 2.0;

            foreach (var elem in _analogHallsValues)
            {
                // Transform to Alpha-beta plane
                double alpha = (1.0 * elem.Analog1) + (-0.5 * elem.Analog2) + (-0.5 * elem.Analog3);
                double beta = (factor * elem.Analog2) + (-factor * elem.Analog3);
                // Transform to X-Y-Z cartesian plane
                double Z = (0.5 * elem.Analog1) + (0.5 * elem.Analog2) + (0.5 * elem.Analog3);

                _analogChartValues.Add(new AnalogChartValue(alpha, beta, Z));
            }

            OnPropertyChanged("AnalogChartValues");
        }

        /// <summary>
        /// Scores the last run as one error percentage and returns true when it is at most 7.5. One
        /// pass over the raw samples finds the extreme readings and the largest per-sample sum of
        /// absolute readings. A second pass over the chart points averages alpha and beta and the
        /// absolute Z. Both parameters shadow fields, and the caller passes those fields.
        /// </summary>
        private bool checkAnalogValues(ObservableCollection<AnalogHallsValue> _analogHallsValues, RadObservableCollection<AnalogChartValue> _analogChartValues)
        {
            bool bFirstCycle = true;
            double maxAbsAnalogVal = 0;
            double maxAbsMagnVal = 0;
            double maxAnalogVal = 0;
            double minAnalogVal = 0;

            // Analyze the measurement
            foreach (var elem in _analogHallsValues)
            {
                // The first sample seeds the running max, min and magnitude, so the starting zeros
                // never count as readings.
                if (bFirstCycle == true)
                {
                    bFirstCycle = false;
                    maxAnalogVal = Math.Max(Math.Max(elem.Analog1, elem.Analog2), elem.Analog3);
                    minAnalogVal = Math.Min(Math.Min(elem.Analog1, elem.Analog2), elem.Analog3);

                    maxAbsMagnVal = Math.Abs(elem.Analog1) + Math.Abs(elem.Analog2) + Math.Abs(elem.Analog3);
                }
                else
                {
                    maxAnalogVal = Math.Max(Math.Max(Math.Max(elem.Analog1, elem.Analog2), elem.Analog3), maxAnalogVal);
                    minAnalogVal = Math.Min(Math.Min(Math.Min(elem.Analog1, elem.Analog2), elem.Analog3), minAnalogVal);

                    maxAbsMagnVal = Math.Max(Math.Abs(elem.Analog1) + Math.Abs(elem.Analog2) + Math.Abs(elem.Analog3), maxAbsMagnVal);
                }
            }

            // The most negative reading is flipped to a magnitude, so maxAbsAnalogVal is half the
            // larger swing. For example, readings from 1000 down to -900 give 0.5 * max(1000, 900)
            // = 500.
            minAnalogVal *= -1;
            maxAbsAnalogVal = 0.5 * Math.Max(maxAnalogVal, minAnalogVal);

            double alphaSum = 0;
            double betaSum = 0;
            double rasterZSum = 0;
            foreach (var elem in _analogChartValues)
            {
                alphaSum += elem.Alpha.Value;
                betaSum += elem.Beta.Value;
                rasterZSum += Math.Abs(elem.Gamma.Value);
            }
            // eZ is the mean absolute Z divided by that half-swing. eAlphaBeta is the length of
            // the mean alpha-beta point divided by the largest per-sample sum of absolute
            // readings. With no chart points the counts are zero, the averages become NaN, and NaN
            // <= 7.5 is false, so calibration is recommended.
            double rasterZAvg = rasterZSum / _analogChartValues.Count;
            double eZ = (rasterZAvg / maxAbsAnalogVal);

            double alphaAvg = alphaSum / _analogChartValues.Count;
            double betaAvg = betaSum / _analogChartValues.Count;
            double eAlphaBeta = Math.Sqrt((alphaAvg * alphaAvg) + (betaAvg * betaAvg)) / maxAbsMagnVal;

            // The two ratios are averaged and turned into a percentage. Example: eZ 0.05 and
            // eAlphaBeta 0.025 give (0.025 + 0.0125) * 100 = 3.75, which is within 7.5, so the
            // method returns true.
            _analogCheckError = ((0.5 * eZ) + (0.5 * eAlphaBeta)) * 100.0;
            if (_analogCheckError <= 7.5)
                return true;
            else
                return false;
        }

        private void WorkerCheckAnalogHallsWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        // CalibrateAnalogHalls
        public ICommand CalibrateAnalogHalls { get; private set; }

        /// <summary>
        /// Calibration only uses samples from an earlier Check, so it needs at least one sample. It
        /// never moves the motor itself.
        /// </summary>
        public void OnCalibrateAnalogHalls(object arg)
        {
            if (_analogHallsValues != null && _analogHallsValues.Count > 0)
            {
                if (_bWorkerCalibrateAnalogHalls.IsBusy == false)
                {
                    _bWorkerCalibrateAnalogHalls.RunWorkerAsync();
                }
            }
            else
            {
                RadWindow.Alert(new DialogParameters() { Content = "No Analog Hall values readed.\nPlease execute a check before calibration.", Header = "Analog Halls Calibration" });
            }
        }

        public bool CanCalibrateAnalogHalls(object arg)
        {
            return true;
        }

        /// <summary>
        /// Finds each channel's minimum and maximum over the stored samples. It then scales every
        /// channel to the smallest peak-to-peak range and shifts its centre. Only the bound
        /// properties change, on the UI thread, and nothing is written to the drive. The new values
        /// therefore show as modified until downloaded through the review window.
        /// </summary>
        private void WorkerCalibrateAnalogHallsDoWork(object sender, DoWorkEventArgs e)
        {
            bool bFirstCycle = true;
            double maxAnalogHall1Value = 0;
            double maxAnalogHall2Value = 0;
            double maxAnalogHall3Value = 0;
            double minAnalogHall1Value = 0;
            double minAnalogHall2Value = 0;
            double minAnalogHall3Value = 0;

            // Analyze the measurement
            foreach (var elem in _analogHallsValues)
            {
                // The first sample seeds all six extremes, so later samples only widen them.
                if (bFirstCycle == true)
                {
                    bFirstCycle = false;
                    maxAnalogHall1Value = elem.Analog1;
                    minAnalogHall1Value = elem.Analog1;
                    maxAnalogHall2Value = elem.Analog2;
                    minAnalogHall2Value = elem.Analog2;
                    maxAnalogHall3Value = elem.Analog3;
                    minAnalogHall3Value = elem.Analog3;
                }
                else
                {
                    maxAnalogHall1Value = (maxAnalogHall1Value > elem.Analog1) ? maxAnalogHall1Value : elem.Analog1;
                    minAnalogHall1Value = (minAnalogHall1Value < elem.Analog1) ? minAnalogHall1Value : elem.Analog1;
                    maxAnalogHall2Value = (maxAnalogHall2Value > elem.Analog2) ? maxAnalogHall2Value : elem.Analog2;
                    minAnalogHall2Value = (minAnalogHall2Value < elem.Analog2) ? minAnalogHall2Value : elem.Analog2;
                    maxAnalogHall3Value = (maxAnalogHall3Value > elem.Analog3) ? maxAnalogHall3Value : elem.Analog3;
                    minAnalogHall3Value = (minAnalogHall3Value < elem.Analog3) ? minAnalogHall3Value : elem.Analog3;
                }
            }

            // Peak-to-peak range per channel. The smallest range becomes the common target, so
            // every gain ratio deltaValue / delta is at most 1.
            double deltaValueA = Math.Abs(maxAnalogHall1Value - minAnalogHall1Value);
            double deltaValueB = Math.Abs(maxAnalogHall2Value - minAnalogHall2Value);
            double deltaValueC = Math.Abs(maxAnalogHall3Value - minAnalogHall3Value);
            double deltaValue = (deltaValueA < deltaValueB) ? deltaValueA : deltaValueB;
            deltaValue = (deltaValue < deltaValueC) ? deltaValue : deltaValueC;

            // Calculate new values
            double hall1_gain_value = deltaValue / deltaValueA * 65535.0;
            double hall2_gain_value = deltaValue / deltaValueB * 65535.0;
            double hall3_gain_value = deltaValue / deltaValueC * 65535.0;
            // The offset adds the channel's midpoint to 32767 and applies the same ratio. For
            // channel 1 above: (32767 + (1200 - 1000) * 0.5) * 2000 / 2200 = 32867 * 0.909 =
            // 29879.09.
            double hall1_offset_value = (32767.0 + ((maxAnalogHall1Value + minAnalogHall1Value) * 0.5)) * (deltaValue / deltaValueA);
            double hall2_offset_value = (32767.0 + ((maxAnalogHall2Value + minAnalogHall2Value) * 0.5)) * (deltaValue / deltaValueB);
            double hall3_offset_value = (32767.0 + ((maxAnalogHall3Value + minAnalogHall3Value) * 0.5)) * (deltaValue / deltaValueC);

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new Action(delegate()
                 {
                     // The UInt16 casts drop the fraction before the strings are stored, so
                     // 59577.27 is stored as "59577" and 29879.09 as "29879".
                     LinearGain1 = ((UInt16)hall1_gain_value).ToString();
                     LinearGain2 = ((UInt16)hall2_gain_value).ToString();
                     LinearGain3 = ((UInt16)hall3_gain_value).ToString();
                     LinearHall1Offset = ((UInt16)hall1_offset_value).ToString();
                     LinearHall2Offset = ((UInt16)hall2_offset_value).ToString();
                     LinearHall3Offset = ((UInt16)hall3_offset_value).ToString();

                     RadWindow.Alert(new DialogParameters() { Content = "Analog Halls calibration done.", Header = "Analog Halls Calibration" });
                 }));
        }

        private void WorkerCalibrateAnalogHallsWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        // ToolbarEnableCommand
        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// The button's current text stands for the drive state. Enable text sends OperationEnabled
        /// and switches the button to Disable, and Disable text sends SwitchOn and switches it
        /// back. The button changes only after setStateMachine returns, so a failed call leaves it
        /// as it was and shows the error.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            ToolbarButton tbButtonEnableDisable = Toolbar.Instance.getElementByName("EnableButton") as ToolbarButton;
            if (tbButtonEnableDisable != null)
            {
                try
                {
                    if (tbButtonEnableDisable.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                            tbButtonEnableDisable.setText(ResourceTexts.DisableMotorText);
                            tbButtonEnableDisable.setImage(@"../Resources/toolbar_disable.png");
                            tbButtonEnableDisable.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (tbButtonEnableDisable.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);

                            tbButtonEnableDisable.setText(ResourceTexts.EnableMotorText);
                            tbButtonEnableDisable.setImage(@"../Resources/toolbar_enable.png");
                            tbButtonEnableDisable.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            }
        }


        // FaultResetCommand
        public ICommand FaultResetCommand { get; private set; }

        /// <summary>
        /// Works only when both toolbar buttons exist, which addToolbarIcons ensures once it has
        /// read the drive state. Sending SwitchOnDisabled then greys out Fault Reset and re-enables
        /// the Enable button.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton tbButtonFaultReset = Toolbar.Instance.getElementByName("FaultResetButton") as ToolbarButton;
            ToolbarButton tbButtonEnableDisable = Toolbar.Instance.getElementByName("EnableButton") as ToolbarButton;

            if (tbButtonFaultReset != null && tbButtonEnableDisable != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);

                        tbButtonFaultReset.IsEnabled = false;
                        tbButtonEnableDisable.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }


        // ReadValuesCommand
        public ICommand ReadValuesCommand { get; private set; }

        /// <summary>
        /// Asks before overwriting unsaved edits. Without edits it calls OnClosedRead with null
        /// arguments, which that handler treats as a Yes.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues() == true)
            {
                String sHeader = "Upload from drive";
                String sMessage = "Actual modified values will be lost.\nContinue anyway?";

                UserInteractionWindow tmpUIWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
                tmpUIWindow.Owner = Application.Current.MainWindow;
                tmpUIWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tmpUIWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedRead);
                tmpUIWindow.ShowDialog();
            }
            else
                OnClosedRead(null, null);
        }

        /// <summary>
        /// Reads each value with a confirmed network read. The drive value goes into the edited
        /// field and the confirmed SyncValue into _settingsSynch, so after a clean read both agree
        /// and the colours return to base. If an exception stops the reads part way, the results
        /// gathered so far are still passed on below.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            if (e == null || e.DialogResult == true)
            {
                ObservableCollection<MCObjectIOResult> lMCObjectIOResult = new ObservableCollection<MCObjectIOResult>();

                try
                {
                    // A null object means the drive has no such entry. That field keeps its
                    // current value and adds no result.
                    MCObject MOAnalogHall1 = _myMC.getObjectByIndex("0x2341", "0x01");
                    if (MOAnalogHall1 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOAnalogHall1);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearHall1Offset = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall1Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall1OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }

                    MCObject MOAnalogHall2 = _myMC.getObjectByIndex("0x2341", "0x02");
                    if (MOAnalogHall2 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOAnalogHall2);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearHall2Offset = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall2Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall2OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }

                    MCObject MOAnalogHall3 = _myMC.getObjectByIndex("0x2341", "0x03");
                    if (MOAnalogHall3 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOAnalogHall3);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearHall3Offset = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall3Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall3OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }

                    MCObject MOLinearGain1 = _myMC.getObjectByIndex("0x2342", "0x01");
                    if (MOLinearGain1 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOLinearGain1);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearGain1 = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain1 = syncValue.ToString();
                        OnPropertyChanged("LinearGain1Color");

                        lMCObjectIOResult.Add(moaResult);
                    }

                    MCObject MOLinearGain2 = _myMC.getObjectByIndex("0x2342", "0x02");
                    if (MOLinearGain2 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOLinearGain2);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearGain2 = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain2 = syncValue.ToString();
                        OnPropertyChanged("LinearGain2Color");

                        lMCObjectIOResult.Add(moaResult);
                    }

                    MCObject MOLinearGain3 = _myMC.getObjectByIndex("0x2342", "0x03");
                    if (MOLinearGain3 != null)
                    {
                        MCObjectIOResult moaResult = _myMC.readMCObjectFromNetworkConfirmed(MOLinearGain3);
                        UInt16 value = _dt.getNumericValueU16(moaResult.Object.Value);
                        LinearGain3 = value.ToString();
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain3 = syncValue.ToString();
                        OnPropertyChanged("LinearGain3Color");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // The collected results are split into objects and errors. Errors are printed as
                // read errors, and the objects are handed back to the drive through
                // setControllerNetworkValues.
                ObservableCollection<MCObject> lMCObjects = _myMC.getObjectsfromIOResult(lMCObjectIOResult);
                ObservableCollection<MCObjectErrorInfo> lMCObjectErrors = _myMC.getErrorsfromIOResult(lMCObjectIOResult);

                if (lMCObjectErrors.Count > 0)
                    _myMC.printReadErrors(lMCObjectErrors);
                _myMC.setControllerNetworkValues(lMCObjects);
            }
        }

        /// <summary>
        /// True as soon as any of the six edited strings differs from its drive-confirmed string,
        /// using the same ordinal comparison as the Color properties.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if (_settingsSynch.LinearHall1Offset != _settings.LinearHall1Offset ||
                _settingsSynch.LinearHall2Offset != _settings.LinearHall2Offset ||
                _settingsSynch.LinearHall3Offset != _settings.LinearHall3Offset ||
                _settingsSynch.LinearGain1 != _settings.LinearGain1 ||
                _settingsSynch.LinearGain2 != _settings.LinearGain2 ||
                _settingsSynch.LinearGain3 != _settings.LinearGain3)
            {
                return true;
            }
            else
                return false;
        }


        // ReviewValuesCommand
        public ICommand ReviewValuesCommand { get; private set; }

        /// <summary>
        /// Unlike the leave prompt, this lists all six rows, with unchanged ones marked in sync.
        /// The review data and SaveValuesCommand travel to the window through the MainRegion
        /// context.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            ObservableCollection<ValueInfo> savingValue = CreateSavingValues(false);
            SaveValuesReview tmpMRSaveReview = new SaveValuesReview(savingValue, SaveValuesCommand);

            _regionManager.Regions["MainRegion"].Context = tmpMRSaveReview;

            Save2DriveReviewWindow save2DriveReviewWindow = new Save2DriveReviewWindow();
            save2DriveReviewWindow.Header = "Values Review";
            save2DriveReviewWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            save2DriveReviewWindow.Owner = Application.Current.MainWindow;
            save2DriveReviewWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
            save2DriveReviewWindow.ShowDialog();
        }


        // SaveValuesCommand
        public ICommand SaveValuesCommand { get; private set; }

        /// <summary>
        /// The argument must be a List&lt;Object&gt; whose first item converts to a bool (store
        /// permanently) and whose second is the reviewed ObservableCollection&lt;ValueInfo&gt;. A
        /// null argument does nothing.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg == null)
                return;

            List<Object> lParameter = (List<Object>)arg;
            bool bPermanentStore = Convert.ToBoolean(lParameter.ElementAt<Object>(0));
            ObservableCollection<ValueInfo> lValues = (ObservableCollection<ValueInfo>)lParameter.ElementAt<Object>(1);

            ObservableCollection<MCObjectIOResult> lMCObjectIOResult = new ObservableCollection<MCObjectIOResult>();
            try
            {
                // A value is written only when its row is present and still IsActive. Each write
                // is confirmed, and _settingsSynch takes the SyncValue the drive reports,
                // formatted as UInt16. If that differs from the edited string, for example "100"
                // against "0100", the field stays highlighted.
                ValueInfo valInf = lValues.FirstOrDefault(value => value.Name == sCLinearHall1Offset);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOAnalogHall1 = _myMC.getObjectByIndex("0x2341", "0x01");
                    if (MOAnalogHall1 != null)
                    {
                        MOAnalogHall1.Value = LinearHall1Offset;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOAnalogHall1);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall1Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall1OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }

                valInf = lValues.FirstOrDefault(value => value.Name == sCLinearHall2Offset);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOAnalogHall2 = _myMC.getObjectByIndex("0x2341", "0x02");
                    if (MOAnalogHall2 != null)
                    {
                        MOAnalogHall2.Value = LinearHall2Offset;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOAnalogHall2);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall2Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall2OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }

                valInf = lValues.FirstOrDefault(value => value.Name == sCLinearHall3Offset);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOAnalogHall3 = _myMC.getObjectByIndex("0x2341", "0x03");
                    if (MOAnalogHall3 != null)
                    {
                        MOAnalogHall3.Value = LinearHall3Offset;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOAnalogHall3);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearHall3Offset = syncValue.ToString();
                        OnPropertyChanged("LinearHall3OffsetColor");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }

                valInf = lValues.FirstOrDefault(value => value.Name == sCLinearGain1);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOLinearGain1 = _myMC.getObjectByIndex("0x2342", "0x01");
                    if (MOLinearGain1 != null)
                    {
                        MOLinearGain1.Value = LinearGain1;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOLinearGain1);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain1 = syncValue.ToString();
                        OnPropertyChanged("LinearGain1Color");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }

                valInf = lValues.FirstOrDefault(value => value.Name == sCLinearGain2);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOLinearGain2 = _myMC.getObjectByIndex("0x2342", "0x02");
                    if (MOLinearGain2 != null)
                    {
                        MOLinearGain2.Value = LinearGain2;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOLinearGain2);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain2 = syncValue.ToString();
                        OnPropertyChanged("LinearGain2Color");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }

                valInf = lValues.FirstOrDefault(value => value.Name == sCLinearGain3);
                if (valInf != null && valInf.IsActive == true)
                {
                    MCObject MOLinearGain3 = _myMC.getObjectByIndex("0x2342", "0x03");
                    if (MOLinearGain3 != null)
                    {
                        MOLinearGain3.Value = LinearGain3;

                        MCObjectIOResult moaResult = _myMC.writeMCObjectToNetworkConfirmed(MOLinearGain3);
                        UInt16 syncValue = _dt.getNumericValueU16(moaResult.Object.SyncValue);
                        _settingsSynch.LinearGain3 = syncValue.ToString();
                        OnPropertyChanged("LinearGain3Color");

                        lMCObjectIOResult.Add(moaResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Runs even when a write threw part way. Whatever results were gathered are reported
            // as write errors or handed back to the drive object.
            ObservableCollection<MCObject> lMCObjects = _myMC.getObjectsfromIOResult(lMCObjectIOResult);
            ObservableCollection<MCObjectErrorInfo> lMCObjectErrors = _myMC.getErrorsfromIOResult(lMCObjectIOResult);

            if (lMCObjectErrors.Count > 0)
                _myMC.printWriteErrors(lMCObjectErrors);
            _myMC.setControllerNetworkValues(lMCObjects);

            // Store drive object in Flash Memory permanent
            if (bPermanentStore == true)
            {
                // The commit runs after the writes, even when some failed. Its own failure gets a
                // separate message.
                try
                {
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
        #endregion

        #region Callbacker Functions
        /// <summary>
        /// Called on navigation and by the menu delegate. It takes _settings from the configuration
        /// helper, then overwrites each field from the objects that getObjectByIndex returns. It
        /// uses their Value and SyncValue directly rather than a confirmed network read as
        /// OnClosedRead does. An exception stops the remaining fields, but colours are still
        /// refreshed.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Read object from EEPROM
                _settings = _myMC.ConfigHelper.SensorsSettings;

                // Read objects from drive
                MCObject MOAnalogHall1 = _myMC.getObjectByIndex("0x2341", "0x01");
                if (MOAnalogHall1 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOAnalogHall1.Value);
                    LinearHall1Offset = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOAnalogHall1.SyncValue);
                    _settingsSynch.LinearHall1Offset = syncValue.ToString();
                }

                MCObject MOAnalogHall2 = _myMC.getObjectByIndex("0x2341", "0x02");
                if (MOAnalogHall2 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOAnalogHall2.Value);
                    LinearHall2Offset = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOAnalogHall2.SyncValue);
                    _settingsSynch.LinearHall2Offset = syncValue.ToString();
                }

                MCObject MOAnalogHall3 = _myMC.getObjectByIndex("0x2341", "0x03");
                if (MOAnalogHall3 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOAnalogHall3.Value);
                    LinearHall3Offset = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOAnalogHall3.SyncValue);
                    _settingsSynch.LinearHall3Offset = syncValue.ToString();
                }

                MCObject MOLinearGain1 = _myMC.getObjectByIndex("0x2342", "0x01");
                if (MOLinearGain1 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOLinearGain1.Value);
                    LinearGain1 = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOLinearGain1.SyncValue);
                    _settingsSynch.LinearGain1 = syncValue.ToString();
                }

                MCObject MOLinearGain2 = _myMC.getObjectByIndex("0x2342", "0x02");
                if (MOLinearGain2 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOLinearGain2.Value);
                    LinearGain2 = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOLinearGain2.SyncValue);
                    _settingsSynch.LinearGain2 = syncValue.ToString();
                }

                MCObject MOLinearGain3 = _myMC.getObjectByIndex("0x2342", "0x03");
                if (MOLinearGain3 != null)
                {
                    UInt16 value = _dt.getNumericValueU16(MOLinearGain3.Value);
                    LinearGain3 = value.ToString();
                    UInt16 syncValue = _dt.getNumericValueU16(MOLinearGain3.SyncValue);
                    _settingsSynch.LinearGain3 = syncValue.ToString();
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Needed because _settingsSynch is assigned directly above, which raises no
            // notification for the Color properties.
            UpdateParametersColor();
        }

        /// <summary>
        /// Pushes the edited state back into the drive's configuration helper and sets the six
        /// object values by index. Called when the page is left and through the menu delegate, so
        /// edits carry over even if they were never downloaded.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                _myMC.ConfigHelper.SensorsSettings = _settings;

                _myMC.setObjectValue("0x2341", "0x01", LinearHall1Offset);
                _myMC.setObjectValue("0x2341", "0x02", LinearHall2Offset);
                _myMC.setObjectValue("0x2341", "0x03", LinearHall3Offset);
                _myMC.setObjectValue("0x2342", "0x01", LinearGain1);
                _myMC.setObjectValue("0x2342", "0x02", LinearGain2);
                _myMC.setObjectValue("0x2342", "0x03", LinearGain3);
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        /// <summary>
        /// Raises all six Color notifications so bindings re-evaluate after _settingsSynch changed
        /// behind the properties.
        /// </summary>
        private void UpdateParametersColor()
        {
            OnPropertyChanged("LinearHall1OffsetColor");
            OnPropertyChanged("LinearHall2OffsetColor");
            OnPropertyChanged("LinearHall3OffsetColor");
            OnPropertyChanged("LinearGain1Color");
            OnPropertyChanged("LinearGain2Color");
            OnPropertyChanged("LinearGain3Color");
        }

        /// <summary>
        /// Builds one review row per value: name, drive-confirmed value, edited value, a unit of
        /// "-", and whether the two match. With bOnlyChanged, only the rows whose IsSync is false
        /// are kept.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> savingValues = new ObservableCollection<ValueInfo>();

            // add existing parameters
            savingValues.Add(new ValueInfo(sCLinearHall1Offset, _settingsSynch.LinearHall1Offset, _settings.LinearHall1Offset, "-", _settingsSynch.LinearHall1Offset == _settings.LinearHall1Offset));
            savingValues.Add(new ValueInfo(sCLinearHall2Offset, _settingsSynch.LinearHall2Offset, _settings.LinearHall2Offset, "-", _settingsSynch.LinearHall2Offset == _settings.LinearHall2Offset));
            savingValues.Add(new ValueInfo(sCLinearHall3Offset, _settingsSynch.LinearHall3Offset, _settings.LinearHall3Offset, "-", _settingsSynch.LinearHall3Offset == _settings.LinearHall3Offset));
            savingValues.Add(new ValueInfo(sCLinearGain1, _settingsSynch.LinearGain1, _settings.LinearGain1, "-", _settingsSynch.LinearGain1 == _settings.LinearGain1));
            savingValues.Add(new ValueInfo(sCLinearGain2, _settingsSynch.LinearGain2, _settings.LinearGain2, "-", _settingsSynch.LinearGain2 == _settings.LinearGain2));
            savingValues.Add(new ValueInfo(sCLinearGain3, _settingsSynch.LinearGain3, _settings.LinearGain3, "-", _settingsSynch.LinearGain3 == _settings.LinearGain3));

            if (bOnlyChanged == true)
            {
                ObservableCollection<ValueInfo> onlyChangedValues = new ObservableCollection<ValueInfo>();
                foreach (var elem in savingValues)
                {
                    if (elem.IsSync == false)
                        onlyChangedValues.Add(elem);
                }
                savingValues = onlyChangedValues;
            }

            return savingValues;
        }

        /// <summary>
        /// Turns status updates off while editing the shared toolbar and turns them back on at
        /// every exit. The upper buttons are added into the toolbar's own collection, while the
        /// backup taken first lets removeToolbarIcons restore the previous upper list.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            
            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            if (_myMC != null)
            {
                // upper toolbar
                ToolbarButton tbButtonMotion = new ToolbarButton("MotionButton", "Motion", @"../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(tbButtonMotion);
                ToolbarButton tbButtonScope = new ToolbarButton("ScopeButton", "Scope", @"../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(tbButtonScope);
                ToolbarButton tbButtonComposer = new ToolbarButton("ComposerButton", "Composer", @"../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(tbButtonComposer);
                ToolbarButton tbButtonUnitsConv = new ToolbarButton("UnitsButton", "Units converter", @"../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(tbButtonUnitsConv);

                ToolbarSeparator tbSepTools = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(tbSepTools);


                // If the drive state cannot be read, the method stops here. The tool buttons are
                // already added, but the enable/reset buttons and the lower toolbar are not.
                EStateMachineStatusManaged mcStateMachine = EStateMachineStatusManaged.Unknown;
                try
                {
                    mcStateMachine = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton tbButtonEnableDisable = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, @"../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton tbButtonFaultReset = new ToolbarButton("FaultResetButton", "Fault Reset", @"../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);
                    // The Enable button's text must match the drive state, because OnToolbarEnable
                    // decides from that text. An enabled drive gets the Disable version, a faulted
                    // drive can only be fault-reset, and any other state can only be enabled.
                    if (mcStateMachine == EStateMachineStatusManaged.OperationEnabled)
                    {
                        tbButtonEnableDisable = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, @"../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        tbButtonEnableDisable.IsEnabled = true;
                        tbButtonFaultReset.IsEnabled = false;
                    }
                    else if (mcStateMachine == EStateMachineStatusManaged.Fault)
                    {
                        tbButtonEnableDisable.IsEnabled = false;
                        tbButtonFaultReset.IsEnabled = true;
                    }
                    else
                    {
                        tbButtonEnableDisable.IsEnabled = true;
                        tbButtonFaultReset.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(tbButtonEnableDisable);

                    ToolbarSeparator tbSepEnableReset = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(tbSepEnableReset);
                    _upperToolbarItems.Add(tbButtonFaultReset);

                    ToolbarSeparator tbSepReset = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(tbSepReset);
                }
                catch (Exception)
                {
                }

                // lower toolbar
                ToolbarButton tbButtonRegulatorSave = new ToolbarButton("AHallsSaveButton", "Download 'Analog Halls' Settings to Drive", @"../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton tbButtonRegulatorLoad = new ToolbarButton("AHallsLoadButton", "Upload 'Analog Halls' Settings from Drive", @"../Resources/upload.png", "Load values from Drive", ReadValuesCommand);
                _lowerToolbarItems.Add(tbButtonRegulatorLoad);
                _lowerToolbarItems.Add(tbButtonRegulatorSave);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Clears the live upper list before replacing it with the backup copy. The backup is a
        /// separate collection, so clearing does not touch it. The lower list is cleared and
        /// hidden.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();
            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }
        #endregion

        #region Error Display
        /// <summary>
        /// While the connection is lost, errors are dropped without a dialog. Otherwise a modal
        /// error window opens over the main window and blocks until closed.
        /// </summary>
        public void ShowError(String sHeader, String sMessage)
        {
            if (_myMC.ConnectionLost == false)
            {
                UserInteractionWindow errorWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                errorWindow.Owner = Application.Current.MainWindow;
                errorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                errorWindow.ShowDialog();
            }
        }
        #endregion
    }
}

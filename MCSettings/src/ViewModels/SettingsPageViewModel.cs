/*
 * The page pipeline the settings pages share, for the pages that had only their views (sensors,
 * motor, limits, command sources): open (the drive named by the "ID" parameter, the menu's get and
 * save delegates, the toolbar, the values from the drive's objects), upload with a Yes/No question
 * when values were edited, download through the review window, and on leaving the review of the
 * values not in the drive before they are stored in the drive's objects. Each page lists its
 * values; a value is the text of one drive object (native units), kept in the page's ConfigHelper
 * settings, with the text last confirmed by the drive beside it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    public abstract class SettingsPageViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        protected readonly IRegionManager _regionManager;
        protected MCManagerClass _mcManager;
        protected MotionController _myMC;
        protected DataTransformer _dt;

        private SolidColorBrush _base;
        private SolidColorBrush _modified;
        private List<PageValue> _values;

        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        protected SettingsPageViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _values = new List<PageValue>();

            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
        }

        #region Page values

        /// <summary>
        /// One value of the page: the drive object it is stored in (null when the drive has none),
        /// the text of the edited value in the page's settings and the text the drive confirmed.
        /// </summary>
        protected class PageValue
        {
            public string Name;
            public string Units;
            public MCObject Object;
            public Func<string> Get;
            public Action<string> Set;
            public Func<string, string> Display;
            public string SyncValue;
        }

        /// <summary>
        /// The page's values, in the order of the review rows.
        /// </summary>
        protected abstract void CreateValues();

        /// <summary>
        /// Name of the page in the toolbar's upload and download texts.
        /// </summary>
        protected abstract string PageTitle { get; }

        /// <summary>
        /// Adds a value stored in the drive object index/subindex; get and set read and write its
        /// text (native units) in the page's settings, display gives the text of the review rows.
        /// </summary>
        protected void AddValue(string name, string index, string subIndex, string units, Func<string> get, Action<string> set, Func<string, string> display)
        {
            PageValue value = new PageValue();
            value.Name = name;
            value.Units = units;
            value.Object = _myMC.getObjectByIndex(index, subIndex);
            value.Get = get;
            value.Set = set;
            value.Display = display ?? (text => text);
            _values.Add(value);
        }

        /// <summary>
        /// True when the edited value is the drive's (the texts may be decimal or "0x" hex).
        /// </summary>
        private bool isSync(PageValue value)
        {
            return ToNumber(value.Get()) == ToNumber(value.SyncValue);
        }

        /// <summary>
        /// The modified colour while the value differs from the drive's.
        /// </summary>
        protected Brush ValueColor(string name)
        {
            PageValue value = _values.FirstOrDefault(v => v.Name == name);
            if ((value != null) && (value.Object != null) && !isSync(value))
            {
                return _modified;
            }
            return _base;
        }

        /// <summary>
        /// Collapsed when the drive has no object for the value.
        /// </summary>
        protected Visibility ValueVisibility(string name)
        {
            PageValue value = _values.FirstOrDefault(v => v.Name == name);
            return ((value != null) && (value.Object != null)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Tells the view an edited value and its colour changed.
        /// </summary>
        protected void OnValueEdited(string propertyName)
        {
            OnPropertyChanged(propertyName);
            OnPropertyChanged(propertyName + "Color");
        }

        /// <summary>
        /// Called after the values were loaded, read or written; the page refreshes what it shows
        /// and, when its view handed it UpdateTooltips, the units-warning tooltips.
        /// </summary>
        protected virtual void OnValuesChanged()
        {
            OnPropertyChanged(string.Empty);
            if (UpdateTooltips != null)
            {
                UpdateTooltips();
            }
        }

        /// <summary>
        /// The number in a drive value's text (decimal or "0x" hex); 0 for no text.
        /// </summary>
        protected double ToNumber(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : _dt.getNumericValueDouble(text);
        }

        /// <summary>
        /// The decimal text of a drive value's number.
        /// </summary>
        protected string ToDecimal(string text)
        {
            return ToNumber(text).ToString();
        }

        /// <summary>
        /// The text of a number as a drive value of the data type: rounded and kept in its range.
        /// </summary>
        protected string FromNumber(double value, DataTypeValue dataType)
        {
            return _dt.checkBoundaries(Math.Round(value), dataType).ToString();
        }

        #endregion

        #region Units

        /// <summary>
        /// The drive's position unit ("" without a drive).
        /// </summary>
        public string PositionUnits
        {
            get { return (_myMC != null) ? _myMC.ConfigHelper.UnitsSettings.PositionUnit : ""; }
        }

        /// <summary>
        /// The drive's velocity unit ("" without a drive).
        /// </summary>
        public string VelocityUnits
        {
            get { return (_myMC != null) ? _myMC.ConfigHelper.UnitsSettings.VelocityUnit : ""; }
        }

        public string PositionUnitsWarningMessage
        {
            get { return "Position units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Visible when no position feedback is active.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get { return ((_myMC != null) && !_myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string VelocityUnitsWarningMessage
        {
            get { return "Velocity units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Visible when no velocity feedback is active.
        /// </summary>
        public Visibility VelocityUnitsWarningVisibility
        {
            get { return ((_myMC != null) && !_myMC.ConfigHelper.FeedbacksSettings.IsVelocityFeedBackActive(_myMC)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// A position in native units (a drive value's text) in the drive's position unit.
        /// </summary>
        protected double PositionToUser(string value)
        {
            return (_myMC != null) ? _myMC.UnitsConverter.positionNativeToUser(ToNumber(value), PositionUnits) : ToNumber(value);
        }

        /// <summary>
        /// A position in the drive's position unit as a native drive value of the data type.
        /// </summary>
        protected string PositionToNative(double value, DataTypeValue dataType)
        {
            return FromNumber((_myMC != null) ? _myMC.UnitsConverter.positionUserToNative(value, PositionUnits) : value, dataType);
        }

        /// <summary>
        /// A velocity in native units (a drive value's text) in the drive's velocity unit.
        /// </summary>
        protected double VelocityToUser(string value)
        {
            return (_myMC != null) ? _myMC.UnitsConverter.velocityNativeToUser(ToNumber(value), VelocityUnits) : ToNumber(value);
        }

        /// <summary>
        /// A velocity in the drive's velocity unit as a native drive value of the data type.
        /// </summary>
        protected string VelocityToNative(double value, DataTypeValue dataType)
        {
            return FromNumber((_myMC != null) ? _myMC.UnitsConverter.velocityUserToNative(value, VelocityUnits) : value, dataType);
        }

        #endregion

        #region Properties

        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }

        public string WarningImage
        {
            get { return "../Resources/warning_small.png"; }
        }

        public UpdateTooltipsDelegate UpdateTooltips { get; set; }

        public DisableTooltipsDelegate DisableTooltips { get; set; }

        #endregion

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string id = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(id);
                _mcManager.CurrentDriveInfo.Name = id;

                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                addToolbarIcons();

                GetParameters();
            }
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (DisableTooltips != null)
                {
                    DisableTooltips();
                }

                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        SaveValuesReview review = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = review;
                        LeaveSettingWindow window = new LeaveSettingWindow();
                        window.Header = "Values Review";
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.Owner = Application.Current.MainWindow;
                        window.ResizeMode = ResizeMode.NoResize;
                        window.ShowDialog();
                    }

                    SaveParameters();
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                removeToolbarIcons();

                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion

        #region Commands

        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// Enables or disables the motor as the toolbar button's text says, then turns the button.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if ((enableButton != null) && (_myMC != null))
            {
                try
                {
                    if (enableButton.Text == ResourceTexts.EnableMotorText)
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                        enableButton.setText(ResourceTexts.DisableMotorText);
                        enableButton.setImage("../Resources/toolbar_disable.png");
                        enableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                    }
                    else if (enableButton.Text == ResourceTexts.DisableMotorText)
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                        enableButton.setText(ResourceTexts.EnableMotorText);
                        enableButton.setImage("../Resources/toolbar_enable.png");
                        enableButton.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            }
        }

        public ICommand FaultResetCommand { get; private set; }

        public void OnFaultReset(object arg)
        {
            ToolbarButton faultResetButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if ((faultResetButton != null) && (enableButton != null) && (_myMC != null))
            {
                try
                {
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    faultResetButton.IsEnabled = false;
                    enableButton.IsEnabled = true;
                }
                catch (Exception)
                {
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }

        public ICommand ReadValuesCommand { get; private set; }

        /// <summary>
        /// Reads the page's values from the drive; asks first when edited values would be lost.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                if (DisableTooltips != null)
                {
                    DisableTooltips();
                }
                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, "Upload from drive", "Actual modified values will be lost.\nContinue anyway?");
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Closed += OnClosedRead;
                window.ShowDialog();
                return;
            }

            OnClosedRead(null, null);
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            if ((e != null) && (e.DialogResult != true))
            {
                return;
            }

            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
            try
            {
                foreach (PageValue value in _values.Where(v => v.Object != null))
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(value.Object);
                    value.Set(result.Object.Value);
                    value.SyncValue = result.Object.SyncValue;
                    results.Add(result);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(results);
            if (errors.Count > 0)
            {
                _myMC.printReadErrors(errors);
            }
            _myMC.setControllerNetworkValues(_myMC.getObjectsfromIOResult(results));
            OnValuesChanged();
        }

        public ICommand ReviewValuesCommand { get; private set; }

        /// <summary>
        /// Shows every value in the review window, which downloads the chosen ones.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            if (DisableTooltips != null)
            {
                DisableTooltips();
            }
            SaveValuesReview review = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = review;
            Save2DriveReviewWindow window = new Save2DriveReviewWindow();
            window.Header = "Values Review";
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = Application.Current.MainWindow;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowDialog();
        }

        public ICommand SaveValuesCommand { get; private set; }

        /// <summary>
        /// Writes the reviewed rows that are ticked ({commit, rows}), then commits the drive's
        /// parameters when asked.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg == null)
            {
                return;
            }

            List<object> list = (List<object>)arg;
            bool save = Convert.ToBoolean(list.ElementAt(0));
            ObservableCollection<ValueInfo> rows = (ObservableCollection<ValueInfo>)list.ElementAt(1);

            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
            try
            {
                foreach (PageValue value in _values.Where(v => v.Object != null))
                {
                    ValueInfo row = rows.FirstOrDefault(r => r.Name == value.Name);
                    if ((row != null) && row.IsActive)
                    {
                        value.Object.Value = value.Get();
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(value.Object);
                        value.SyncValue = result.Object.SyncValue;
                        results.Add(result);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(results);
            if (errors.Count > 0)
            {
                _myMC.printWriteErrors(errors);
            }
            _myMC.setControllerNetworkValues(_myMC.getObjectsfromIOResult(results));
            OnValuesChanged();

            if (save)
            {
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

        #region Private methods

        /// <summary>
        /// Loads the page's settings: the edited values from the drive objects' values, the drive's
        /// from their synchronised values.
        /// </summary>
        protected void GetParameters()
        {
            try
            {
                _values.Clear();
                CreateValues();
                foreach (PageValue value in _values.Where(v => v.Object != null))
                {
                    value.Set(value.Object.Value);
                    value.SyncValue = value.Object.SyncValue;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
            OnValuesChanged();
        }

        /// <summary>
        /// Stores the page's edited values in the drive's objects (not in the drive).
        /// </summary>
        protected void SaveParameters()
        {
            try
            {
                foreach (PageValue value in _values.Where(v => v.Object != null))
                {
                    _myMC.setObjectValue(value.Object, value.Get());
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        private bool AreNotSynchedValues()
        {
            return _values.Any(v => (v.Object != null) && !isSync(v));
        }

        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> rows = new ObservableCollection<ValueInfo>();
            foreach (PageValue value in _values.Where(v => v.Object != null))
            {
                if (!bOnlyChanged || !isSync(value))
                {
                    rows.Add(new ValueInfo(value.Name, value.Display(value.SyncValue), value.Display(value.Get()), value.Units, isSync(value)));
                }
            }
            return rows;
        }

        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems ?? new ObservableCollection<IToolbarElement>());
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                _upperToolbarItems.Add(new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null));
                _upperToolbarItems.Add(new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null));
                _upperToolbarItems.Add(new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null));
                _upperToolbarItems.Add(new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null));
                _upperToolbarItems.Add(new ToolbarSeparator("ToolsSeparator"));

                EStateMachineStatusManaged currentState;
                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                ToolbarButton enableButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);
                if (currentState == EStateMachineStatusManaged.OperationEnabled)
                {
                    enableButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                }
                enableButton.IsEnabled = (currentState != EStateMachineStatusManaged.Fault);
                faultResetButton.IsEnabled = (currentState == EStateMachineStatusManaged.Fault);
                _upperToolbarItems.Add(enableButton);
                _upperToolbarItems.Add(new ToolbarSeparator("EnableSeparator"));
                _upperToolbarItems.Add(faultResetButton);
                _upperToolbarItems.Add(new ToolbarSeparator("FaultResetSeparator"));

                _lowerToolbarItems.Add(new ToolbarButton(GetType().Name + "LoadButton", "Upload '" + PageTitle + "' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand));
                _lowerToolbarItems.Add(new ToolbarButton(GetType().Name + "SaveButton", "Download '" + PageTitle + "' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand));

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }
            Toolbar.Instance.IsLowerVisible = false;
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Opens a check window of this drive: the window reads the drive's name from the main
        /// region's context when it is made, so the name is put there first. Its results are then
        /// read from the drive's ConfigSaver under the key.
        /// </summary>
        protected ObservableCollection<WizardResults> ShowCheckWindow<T>(string resultsKey) where T : RadWindow, new()
        {
            _regionManager.Regions["MainRegion"].Context = _myMC.Name;
            T window = new T();
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
            _myMC.WizardWindowOpen = false;
            return (resultsKey != null) ? _myMC.ConfigSaver.getSavedObject(resultsKey) as ObservableCollection<WizardResults> : null;
        }

        public void ShowError(string sHeader, string sMessage)
        {
            if ((_myMC == null) || !_myMC.ConnectionLost)
            {
                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
        }

        #endregion
    }
}

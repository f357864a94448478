/*
 * Runs the power-stage settings page for one online drive. It keeps two SettingsPower copies: one
 * the user edits, and one holding what the drive reports. Every ...Color property compares the
 * two, so edited fields stand out. OnNavigatedTo selects the drive, registers the menu delegates,
 * builds the toolbar, loads both copies from the drive's local objects and starts a
 * BackgroundWorker. That worker polls live bus voltage and temperature for the gauges. Upload
 * re-reads registers with confirmation, and download opens a review window whose SaveValuesCommand
 * writes the chosen rows and can commit. Leaving the page offers to write changed values, copies
 * the edits back into the drive objects and restores the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;

using Telerik.Windows.Controls;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;

using COMMNETAPI;

using MCManager;
using MCManager.Views;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// This class defines the ViewModel for the Settings Power registers that is bound to the Settings Power view.
    /// ViewModelBase defines ViewModel conventions for INotifyPropertyChanged.
    /// </summary>
    public class PowerSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Description of parameters
        /// </summary>
        private const string sCMotorEnableAutomatic = "Enable automatic after Power On";
        /// <summary>
        /// Each label here is both the Name of a row built by CreateSavingValues and the key
        /// OnSaveValues looks up with FirstOrDefault, so the two must stay identical for that
        /// setting to be written.
        /// </summary>
        private const string sCMotorEnableGPDI1 = "Use GPDI1 as enable signal";
        private const string sCCurrentRange = "Power range";
        private const string sCBusOverVoltage = "Over voltage warning level";
        private const string sCBusUnderVoltage = "Under voltage warning level";
        private const string sCOverTemperatureWarning = "Over temperature fault level";
        private const string sCUnderTemperatureWarning = "Under temperature fault level";
        private const string sCRegenerationEnabled = "Regeneration enabled";
        private const string sCRegenerativeResistorType = "Regenerative resistor type";
        private const string sCDutyUsed = "Duty used";
        private const string sCHysteresis = "Hysteresis";
        /// <summary>
        /// Index of the GPI mapping register read in GetParameters: its subindex 0 holds the number
        /// of entries, and subindexes 1 to that count hold one usage code per input.
        /// </summary>
        private const string REGISTER_GPI_MAPPING_PARAMETER_INDEX = "0x2A10";
        /// <summary>
        /// Besides its use on the mapping register, this "0x00" string is passed as subindex zero
        /// for several other registers read and written below.
        /// </summary>
        private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE = "0x00";
        /// <summary>
        /// Mapping entries are numbered from 1, so 0 means the scan in GetParameters found no
        /// ENABLE_MOTOR entry; the visibility properties and EnableMotorGPI test against it.
        /// </summary>
        private const byte NOT_CONFIGURED_TO_ANY_GPI = 0;

        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Shared drive manager singleton; OnNavigatedTo uses it to find the online drive named by
        /// the navigation ID.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Drive this page works on, assigned in OnNavigatedTo; GetParameters, the toolbar
        /// handlers, the worker and the save and read paths all go through it, so navigation must
        /// happen before any of them runs.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Editable copy: the bound properties read and write it, and it supplies the Value side of
        /// each register when saving.
        /// </summary>
        private SettingsPower _settings;        // Setting interface
        /// <summary>
        /// Copy of what the drive holds, filled from SyncValue after every load, confirmed read or
        /// confirmed write; each Color property and AreNotSynchedValues compare _settings against
        /// it field by field.
        /// </summary>
        private SettingsPower _settingsSynch;   // Setting synch data

        /// <summary>
        /// Converter used to parse every register string into a numeric value before scaling.
        /// </summary>
        private DataTransformer _dt;

        /// <summary>
        /// Selectable current ranges built by createCurrentRangeValues; each entry's position in
        /// the list equals the number in its Value string, which selectCurrentRange and
        /// getPowerRangeFromValue rely on.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<MCSettings.Models.CurrentRangeValue> _crValues;

        /// <summary>
        /// Polls live bus voltage and temperature while the page is shown; started in OnNavigatedTo
        /// and cancelled in OnNavigatedFrom or OnCloseSetting.
        /// </summary>
        private BackgroundWorker _bWorkerScope;

        /// <summary>
        /// _base marks a value that matches the drive and _modified one that differs; both brushes
        /// are built once in the constructor from the LayoutValues colors.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _base;
        private System.Windows.Media.SolidColorBrush _modified;

        // The ViewModel has immutable properties that do not change over time.
        // These are gauges min and max values
        private double _dMinTempGauge;
        /// <summary>
        /// Gauge scales are read from the drive in GetParameters; they are loaded before the
        /// warning levels because those levels are clamped against them.
        /// </summary>
        private double _dMaxTempGauge;
        private double _dMinVoltageGauge;
        private double _dMaxVoltageGauge;
        private double _dTurnOnVoltage;

        private uint _u32Resistance;
        private uint _u32Power;

        /// <summary>
        /// True when the drive exposes the GPI mapping register; it chooses between the
        /// mapping-based enable display and the GPDI1 checkbox, and it gates every read, write and
        /// review row of the GPDI1 register.
        /// </summary>
        private bool _isAvailableGPIOMappingParameters;
        /// <summary>
        /// True when the enable input found in the locally held mapping entries matches the one
        /// found by reading the entries over the network in GetParameters.
        /// </summary>
        private bool _isMotorEnableInputSync;

        /// <summary>
        /// Mapping subindex, starting at 1, whose entry is ENABLE_MOTOR, or
        /// NOT_CONFIGURED_TO_ANY_GPI when no entry is.
        /// </summary>
        private byte _enableMotorInputIndex;

        /// <summary>
        /// Subindex 0 of the mapping register as held locally; it is null when the drive has no
        /// such register, which is how availability is decided.
        /// </summary>
        private MCObject _gpiMappingParameter_mcObj;

        // Toolbar buttons
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Separate copy of the toolbar's upper items taken before this page adds its buttons;
        /// removeToolbarIcons puts it back.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        /// <summary>
        /// Same collection object the toolbar holds, so buttons added to it appear on the toolbar
        /// directly.
        /// </summary>
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        /// <summary>
        /// Constructor for Power Settings ViewModel
        /// </summary>
        public PowerSettingsViewModel()
        {
            // Initializations
            _regionManager = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _settings = new SettingsPower();
            _settingsSynch = new SettingsPower();
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // One worker per view model; OnNavigatedTo starts it only when it is not busy, so
            // repeated navigation does not start a second polling loop.
            _bWorkerScope = new BackgroundWorker();
            _bWorkerScope.DoWork += new DoWorkEventHandler(WorkerDoWork);
            // Cancellation has to be enabled, because BackgroundWorker.CancelAsync throws
            // InvalidOperationException when it is not, and both leave paths call it.
            _bWorkerScope.WorkerSupportsCancellation = true;
            _bWorkerScope.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerWorkCompleted);

            // All commands take an untyped argument; only SaveValuesCommand reads it, expecting
            // the commit flag and value list described at OnSaveValues.
            ToolbarEnableCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnToolbarEnable);
            FaultResetCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnFaultReset);
            ReadValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnReadValues);
            SaveValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnSaveValues);
            ReviewValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnReviewValues);
            IONavigationCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Object>(OnIONavigate); // Add IO navigation command on the Settings Power Interface.
        }

        /// <summary>
        /// Get/Set Image for Header
        /// </summary>
        public String HeaderImage
        {
            get
            {
                // The image path is produced by passing only the file name as the converter
                // parameter, with no value, target type or culture.
                return (String)ResourceNames.ImageConverter.Convert(null, null, "power_48.png", null);
            }
        }

        /// <summary>
        /// Get/Set Image for Info
        /// </summary>
        public String InfoImage
        {
            get
            {
                // Returned as a fixed relative path, unlike the header and IO images, which go
                // through ImageConverter.
                return "../Resources/info_small.png";
            }
        }

        /// <summary>
        /// Get/Set Image for IO
        /// </summary>
        public String IOImage
        {
            get
            {
                return (String)ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null);
            }
        }

        public bool MotorEnableAutomatic
        {
            get
            {
                return _settings.MotorEnableAutomatic;
            }

            set
            {
                // The value goes straight into the editable copy, and the paired Color property is
                // re-raised so the field switches brushes as soon as it differs from
                // _settingsSynch.
                _settings.MotorEnableAutomatic = value;
                OnPropertyChanged("MotorEnableAutomatic");
                OnPropertyChanged("MotorEnableAutomaticColor");
            }
        }

        public Brush MotorEnableAutomaticColor
        {
            get
            {
                // Both sides come from the same register: the edit from its Value and the
                // reference from its SyncValue, so equal means the screen shows what the drive
                // holds.
                if (_settings.MotorEnableAutomatic != _settingsSynch.MotorEnableAutomatic)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public bool MotorEnableGPDI1
        {
            get
            {
                return _settings.MotorEnableGPDI1;
            }

            set
            {
                // Same pattern as MotorEnableAutomatic; the checkbox bound here is only offered
                // when the mapping register is absent.
                _settings.MotorEnableGPDI1 = value;
                OnPropertyChanged("MotorEnableGPDI1");
                OnPropertyChanged("MotorEnableGPDI1Color");
            }
        }

        public Brush MotorEnableGPDI1Color
        {
            get
            {
                if (_settings.MotorEnableGPDI1 != _settingsSynch.MotorEnableGPDI1)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        /// <summary>
        /// Bound list of current ranges; CurrentRangeValues raises a change only when assigned
        /// through this setter.
        /// </summary>
        public ObservableCollection<MCSettings.Models.CurrentRangeValue> CurrentRangeValues
        {
            get
            {
                return _crValues;
            }

            set
            {
                _crValues = value;
                OnPropertyChanged("CurrentRangeValues");
            }
        }


        public double BusActualVoltage
        {
            get
            {
                return _settings.BusActualVoltage;
            }

            set
            {
                // Besides its own name, the setter refreshes the rounded text and the clamped
                // gauge value derived from it; the worker reaches it on the UI thread through the
                // dispatcher.
                _settings.BusActualVoltage = value;
                OnPropertyChanged("BusActualVoltage");
                OnPropertyChanged("BusActualVoltageString");
                OnPropertyChanged("ActualVoltageGauge");
            }
        }

        public string BusActualVoltageString
        {
            get
            {
                // Rounds to one decimal in the thread's culture, so 47.86 displays as 47.9, or as
                // 47,9 where the comma is the decimal separator.
                return Math.Round(_settings.BusActualVoltage, 1).ToString(
                    System.Threading.Thread.CurrentThread.CurrentCulture);
            }
        }

        public double BusOverVoltage
        {
            get
            {
                return _settings.BusOverVoltage;
            }

            set
            {
                // The over-voltage level is also the upper marker on the voltage gauge, so the
                // marker moves together with the value and its color.
                _settings.BusOverVoltage = value;
                OnPropertyChanged("BusOverVoltage");
                OnPropertyChanged("BusOverVoltageColor");
                OnPropertyChanged("MaxVoltageMarkerGauge");
            }
        }

        public Brush BusOverVoltageColor
        {
            get
            {
                if (_settings.BusOverVoltage != _settingsSynch.BusOverVoltage)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public double BusUnderVoltage
        {
            get
            {
                return _settings.BusUnderVoltage;
            }

            set
            {
                // The under-voltage level is the gauge's lower marker, refreshed together with the
                // value and its color.
                _settings.BusUnderVoltage = value;
                OnPropertyChanged("BusUnderVoltage");
                OnPropertyChanged("BusUnderVoltageColor");
                OnPropertyChanged("MinVoltageMarkerGauge");
            }
        }

        public Brush BusUnderVoltageColor
        {
            get
            {
                if (_settings.BusUnderVoltage != _settingsSynch.BusUnderVoltage)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public double ActualVoltageGauge
        {
            get
            {
                // Keeps the needle inside the gauge scale while the text shows the raw reading;
                // with a 0 to 80 scale, 95 gives 80 and -2 gives 0.
                double d = BusActualVoltage;
                if (d < MinVoltageGauge)
                {
                    return MinVoltageGauge;
                }
                else if (d > MaxVoltageGauge)
                {
                    return MaxVoltageGauge;
                }
                else
                {
                    return d;
                }
            }
        }

        public double MinVoltageMarkerGauge
        {
            get
            {
                // The markers follow the editable warning levels, not the synced ones, so they
                // move as soon as the user edits a level.
                return BusUnderVoltage;
            }
        }

        public double MaxVoltageMarkerGauge
        {
            get
            {
                return BusOverVoltage;
            }
        }

        public double MinVoltageGauge
        {
            get
            {
                return _dMinVoltageGauge;
            }

            set
            {
                // Set from the drive in GetParameters; the clamped needle value is recomputed only
                // when BusActualVoltage next raises its change.
                _dMinVoltageGauge = value;
                OnPropertyChanged("MinVoltageGauge");
            }
        }

        public double MaxVoltageGauge
        {
            get
            {
                return _dMaxVoltageGauge;
            }

            set
            {
                _dMaxVoltageGauge = value;
                OnPropertyChanged("MaxVoltageGauge");
            }
        }


        public double ActualTemperature
        {
            get
            {
                return _settings.ActualTemperature;
            }

            set
            {
                // Raised together with the rounded text and the gauge value; GetParameters writes
                // the field directly instead, so the first visible update comes from the worker.
                _settings.ActualTemperature = value;
                OnPropertyChanged("ActualTemperature");
                OnPropertyChanged("ActualTemperatureString");
                OnPropertyChanged("ActualTempGauge");
            }
        }

        public string ActualTemperatureString
        {
            get
            {
                // Same one-decimal, culture-aware rounding as the voltage text.
                return Math.Round(_settings.ActualTemperature, 1).ToString(
                    System.Threading.Thread.CurrentThread.CurrentCulture);
            }
        }

        public double OverTemperatureWarning
        {
            get
            {
                return _settings.OverTemperatureWarning;
            }

            set
            {
                // The over-temperature level doubles as the upper marker on the temperature gauge.
                _settings.OverTemperatureWarning = value;
                OnPropertyChanged("OverTemperatureWarning");
                OnPropertyChanged("OverTemperatureWarningColor");
                OnPropertyChanged("MaxTempMarkerGauge");
            }
        }

        public Brush OverTemperatureWarningColor
        {
            get
            {
                if (_settings.OverTemperatureWarning != _settingsSynch.OverTemperatureWarning)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public double UnderTemperatureWarning
        {
            get
            {
                return _settings.UnderTemperatureWarning;
            }

            set
            {
                // The under-temperature level doubles as the lower marker on the temperature
                // gauge.
                _settings.UnderTemperatureWarning = value;
                OnPropertyChanged("UnderTemperatureWarning");
                OnPropertyChanged("UnderTemperatureWarningColor");
                OnPropertyChanged("MinTempMarkerGauge");
            }
        }

        public Brush UnderTemperatureWarningColor
        {
            get
            {
                if (_settings.UnderTemperatureWarning != _settingsSynch.UnderTemperatureWarning)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public double ActualTempGauge
        {
            get
            {
                // Unlike ActualVoltageGauge, the temperature needle value is passed through
                // without clamping to MinTempGauge and MaxTempGauge.
                return ActualTemperature;
            }
        }

        public double MinTempMarkerGauge
        {
            get
            {
                return UnderTemperatureWarning;
            }
        }

        public double MaxTempMarkerGauge
        {
            get
            {
                return OverTemperatureWarning;
            }
        }

        public double MinTempGauge
        {
            get
            {
                return _dMinTempGauge;
            }

            set
            {
                _dMinTempGauge = value;
                OnPropertyChanged("MinTempGauge");
            }
        }

        public double MaxTempGauge
        {
            get
            {
                return _dMaxTempGauge;
            }

            set
            {
                _dMaxTempGauge = value;
                OnPropertyChanged("MaxTempGauge");
            }
        }

        public bool RegenerationEnabled
        {
            get
            {
                return _settings.RegenerationEnabled;
            }

            set
            {
                // Toggling also refreshes RegenerationParametersVisibility, so the regeneration
                // fields appear or collapse with the checkbox.
                _settings.RegenerationEnabled = value;
                OnPropertyChanged("RegenerationEnabled");
                OnPropertyChanged("RegenerationEnabledColor");
                OnPropertyChanged("RegenerationParametersVisibility");
            }
        }

        public Brush RegenerationEnabledColor
        {
            get
            {
                if (_settings.RegenerationEnabled != _settingsSynch.RegenerationEnabled)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public Visibility RegenerationParametersVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so the hidden fields take no layout space.
                if (_settings.RegenerationEnabled)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public double TurnOnVoltage
        {
            get
            {
                return _dTurnOnVoltage;
            }

            set
            {
                _dTurnOnVoltage = value;
                OnPropertyChanged("TurnOnVoltage");
            }
        }

        public string RegenerativeResistorType
        {
            get
            {
                return _settings.RegenerativeResistorType;
            }

            set
            {
                _settings.RegenerativeResistorType = value;
                OnPropertyChanged("RegenerativeResistorType");
                OnPropertyChanged("RegenerativeResistorTypeColor");
            }
        }

        public ObservableCollection<string> RegenerativeResistorTypeValues
        {
            get
            {
                // The choices are stored inside _settings, so replacing this collection replaces
                // it on the editable copy.
                return _settings.RegenerativeResistorTypeValues;
            }

            set
            {
                _settings.RegenerativeResistorTypeValues = value;
                OnPropertyChanged("RegenerativeResistorTypeValues");
            }
        }

        public Brush RegenerativeResistorTypeColor
        {
            get
            {
                return _base;
            }
        }

        public uint Resistance
        {
            get
            {
                return _u32Resistance;
            }

            set
            {
                _u32Resistance = value;
                OnPropertyChanged("Resistance");
                OnPropertyChanged("ResistanceColor");
            }
        }

        public Brush ResistanceColor
        {
            get
            {
                return _base;
            }
        }

        public uint Power
        {
            get
            {
                return _u32Power;
            }

            set
            {
                _u32Power = value;
                OnPropertyChanged("Power");
                OnPropertyChanged("PowerColor");
            }
        }

        public Brush PowerColor
        {
            get
            {
                return _base;
            }
        }
        
        /// <summary>
        /// Get/Set visibility for old GPIO configuration.
        /// </summary>
        public Visibility IsOldGPIOConfigurationVisibility
        {
            get
            {
                // The three visibility properties give exactly one Visible layout: without the
                // mapping register the old layout; with it, the configured layout when an
                // ENABLE_MOTOR entry was found, otherwise the not-configured one.
                return (_isAvailableGPIOMappingParameters) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Get/Set visibility for new GPIO configuration with enable motor input enabled.
        /// </summary>
        public Visibility IsMotorEnableSignalConfiguredVisibility
        {
            get
            {
                return (_isAvailableGPIOMappingParameters && _enableMotorInputIndex != NOT_CONFIGURED_TO_ANY_GPI) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Get/Set visibility for new GPIO configuration with no enable motor input enabled.
        /// </summary>
        public Visibility IsMotorEnableSignalNotConfiguredVisibility
        {
            get
            {
                return (_isAvailableGPIOMappingParameters && _enableMotorInputIndex == NOT_CONFIGURED_TO_ANY_GPI) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string EnableMotorGPI
        {
            get
            {
                // Turns the stored mapping index into the input name shown, through
                // GetSwitchValueFromIndex.
                return GetSwitchValueFromIndex(_enableMotorInputIndex);
            }
        }

        /// <summary>
        /// To change the border colour the GPI set to the enable motor depending if it is sync or not.
        /// </summary>
        public Brush IsMotorEnableInputColor
        {
            get
            {
                // Base brush when the local and network scans in GetParameters agreed on the
                // enable input, modified brush otherwise; the value is refreshed only when
                // GetParameters raises its change.
                return (_isMotorEnableInputSync) ? _base : _modified;
            }
        }

        /// <summary>
        /// The navigation system asks all implementers of INavigationAware to decide whether they can accept the navigation request by calling  IsNavigationTarget  on each implementer.  
        /// If all return  True, navigation proceeds normally.
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepts every navigation request, so Prism can reuse an existing instance whatever
            // ID is passed.
            return true;
        }


        /// <summary>
        /// Activate state of the interface.
        /// </summary>
        /// <param name="navigationContext">Navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Check if ID is present in the navigation context
            if (navigationContext.Parameters["ID"] != null)
            {
                // The ID parameter is the drive name: it selects the online drive and is also
                // stored as the current drive's name for the rest of the application.
                String sMCName = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(sMCName);
                _mcManager.CurrentDriveInfo.Name = sMCName;

                // Add GetParameters Delegate to Settings MCMenu class
                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));

                // Add SaveParameters Delegate to Settings MCMenu class
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));

                // The delegates just registered let MCMenu reload or store this page's values;
                // OnNavigatedFrom removes them by registering null. The toolbar is built before
                // loading, so it is already in place while any load error dialog is open.
                addToolbarIcons();

                // GetParameters must run before polling starts and before any upload, because it
                // builds _crValues and sets _isAvailableGPIOMappingParameters, which the range
                // helpers and OnClosedRead depend on.
                GetParameters(); // Needed only in OnNavigatedTo

                if (!_bWorkerScope.IsBusy)
                {
                    _bWorkerScope.RunWorkerAsync();
                }
                
                // Lets the drive object stop this page's polling through OnCloseSetting when it
                // closes its settings.
                _myMC.addCloseSettingDelegate(new CloseSettingDelegate(OnCloseSetting));
            }
        }


        /// <summary>
        /// Deactivate state of the interface.
        /// </summary>
        /// <param name="navigationContext">Navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Teardown order: stop polling, offer changed values for writing, copy the edits into
            // the drive objects, then restore the toolbar and drop the menu delegates.
            try
            {
                // The background worker must be stopped when leaving its page/interface.
                if (_bWorkerScope.WorkerSupportsCancellation == true)
                {
                    // Cancel the asynchronous operation. 
                    _bWorkerScope.CancelAsync();
                }

                // With the connection lost, neither the dialog nor SaveParameters runs, but the
                // toolbar and delegates are still reset.
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // Passing true lists only the settings that differ; the review model
                        // carries SaveValuesCommand, and ShowDialog blocks until the window
                        // closes, so any write it triggers finishes before SaveParameters runs.
                        MCSettings.Models.SaveValuesReview vm = new MCSettings.Models.SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = vm;  
                        MCSettings.Views.LeaveSettingWindow rw = new MCSettings.Views.LeaveSettingWindow();
                        rw.Header = "Values Review";
                        rw.WindowStartupLocation = WindowStartupLocation.CenterOwner;          
                        rw.Owner = System.Windows.Application.Current.MainWindow;
                        rw.ResizeMode = System.Windows.ResizeMode.NoResize;
                        rw.ShowDialog();
                    }

                    // Set the corresponding Power parameters to the Thread Safe MCObject 
                    SaveParameters();
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                // Puts back the upper toolbar saved by addToolbarIcons and hides the lower one.
                removeToolbarIcons();

                // Remove GetParameters Delegate from Settings MCMenu class
                MCMenu.Instance.addGetParametersDelegate(null);

                // Remove SaveParameters Delegate from Settings MCMenu class
                MCMenu.Instance.addSaveParametersDelegate(null);
            }

        }

        public bool KeepAlive
        {
            // The view is destroyed while deactivated.
            get { return false; }
        }

        private void OnCloseSetting()
        {
            // The background worker must be stopped when leaving its page/interface.
            if (_bWorkerScope.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation. 
                _bWorkerScope.CancelAsync();
            }

            // After requesting cancellation the caller is blocked for 100 ms; the loop notices the
            // request only at the start of its next pass.
            Thread.Sleep(100);
        }

        #region TOOLBAR BUTTONS
        /// <summary>
        /// Register an ICommand to handle the Click event of the EnableButton.
        /// </summary>
        public System.Windows.Input.ICommand ToolbarEnableCommand { get; private set; }
        /// <summary>
        /// ToolbarEnableButton Click event handler.
        /// </summary>
        public void OnToolbarEnable(Object arg)
        {
            // The button's text acts as the state: the enable text switches the drive to enabled
            // and flips the button to disable, the disable text sends a quick stop and flips it
            // back, and any other text does nothing.
            ToolbarButton tButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (tButton != null)
            {
                try
                {
                    if (tButton.Text == MCLocalization.Resources.ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // The button changes only after setStateMachine returns, so a call
                            // that throws leaves the button unchanged and the message is shown.
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            tButton.setText(MCLocalization.Resources.ResourceTexts.DisableMotorText);
                            tButton.setImage("../Resources/toolbar_disable.png");
                            tButton.setToolTip(MCLocalization.Resources.ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (tButton.Text == MCLocalization.Resources.ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.QuickStopActive);
                            tButton.setText(MCLocalization.Resources.ResourceTexts.EnableMotorText);
                            tButton.setImage("../Resources/toolbar_enable.png");
                            tButton.setToolTip(MCLocalization.Resources.ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception e)
                {
                    ShowError("Error found", e.Message);
                }
            }
        }
        /// <summary>
        /// Register an ICommand to handle the Click event of the FaultResetButton.
        /// </summary>
        public System.Windows.Input.ICommand FaultResetCommand { get; private set; }
        /// <summary>
        /// FaultResetButton Click event handler.
        /// </summary>
        public void OnFaultReset(Object arg)
        {
            ToolbarButton tButtonFaultReset = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton tButtonEnable = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            // Both buttons must exist; after a successful reset the reset button is disabled and
            // the enable button re-enabled, with its text left as it was.
            if (tButtonFaultReset != null && tButtonEnable != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        tButtonFaultReset.IsEnabled = false;
                        tButtonEnable.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }

        /// <summary>
        /// Register an ICommand to handle the Click event of the IONavigation.
        /// </summary>
        public System.Windows.Input.ICommand IONavigationCommand { get; set; }
        /// <summary>
        /// IONavigation Click event handler.
        /// </summary>
        public void OnIONavigate(Object arg)
        {
            // The tree path and the navigation query both come from _myMC, so the tree selection
            // and the IO page refer to the same drive.
            string sNodeRouteIO = "Online Drives/" + _myMC.Name + "/Settings/IO";
            string sView_IO = "IOSettings";

            if (sNodeRouteIO != null && sNodeRouteIO != "")
            {
                Tree.Instance.SelectNode(sNodeRouteIO);
            }

            // UriQuery appends ID and Type to the view name, and the IO view receives them as
            // navigation parameters.
            UriQuery query = new UriQuery();
            query.Add("ID", _myMC.NavInfo.object_id);
            query.Add("Type", _myMC.NavInfo.type.ToString());
            _regionManager.RequestNavigate("MainRegion", new Uri(sView_IO + query.ToString(), UriKind.Relative));
        }
        /// <summary>
        /// Register an ICommand to handle the Click event of the ReadValuesCommand.
        /// </summary>
        public System.Windows.Input.ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// ReadValuesCommand Click event handler.
        /// </summary>
        public void OnReadValues(Object arg)
        {
            // Confirmation is asked only when the upload would overwrite unsent edits; otherwise
            // OnClosedRead runs directly with null arguments, which it treats as a yes.
            if (AreNotSynchedValues())
            {
                String sHeader = "Upload from drive";
                String sMessage = "Actual modified values will be lost.\nContinue anyway?";

                UserInteractionWindow uiw = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
                uiw.Owner = System.Windows.Application.Current.MainWindow;
                uiw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The handler is attached before ShowDialog, so it runs when the dialog closes,
                // with whichever answer was given.
                uiw.Closed += OnClosedRead;
                uiw.ShowDialog();
            }
            else
            {
                OnClosedRead(null, null);
            }
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // e is null for the direct call and carries the dialog answer otherwise; any answer
            // other than yes leaves both copies untouched.
            if (e == null || e.DialogResult == true)
            {
                // Every confirmed read result is collected, whether or not it failed, so all
                // results can be stored and their errors reported together after the reads.
                ObservableCollection<MCObjectIOResult> mclist = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    // MotorEnableAutomatic register
                    MCObject mcObj = _myMC.getObjectByIndex("0x2431", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                    if (mcObj != null)
                    {
                        // A confirmed read returns both a fresh Value and a SyncValue. The setter
                        // updates the editable copy first, so the Color property is raised again
                        // after the synced copy changes.
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        MotorEnableAutomatic = getMotorEnableAutomaticFromValue(mcObjIORes.Object.Value);
                        _settingsSynch.MotorEnableAutomatic = getMotorEnableAutomaticFromValue(mcObjIORes.Object.SyncValue);
                        OnPropertyChanged("MotorEnableAutomaticColor");
                        mclist.Add(mcObjIORes);
                    }

                    // The GPDI1 register is only read on drives without the mapping register,
                    // matching what GetParameters shows.
                    if (!_isAvailableGPIOMappingParameters)
                    {
                        // MotorEnableGPDI1 register
                        mcObj = _myMC.getObjectByIndex("0x2a07", "0x01");
                        if (mcObj != null)
                        {
                            MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                            MotorEnableGPDI1 = getMotorEnableGPDI1FromValue(mcObjIORes.Object.Value);
                            _settingsSynch.MotorEnableGPDI1 = getMotorEnableGPDI1FromValue(mcObjIORes.Object.SyncValue);
                            OnPropertyChanged("MotorEnableGPDI1Color");
                            mclist.Add(mcObjIORes);
                        }
                    }

                    // Range
                    mcObj = _myMC.getObjectByIndex("0x2ffd", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                    if (mcObj != null)
                    {
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        // The range is stored as the raw string and selected by position; the list
                        // is not rebuilt here, so it must already exist from GetParameters.
                        _settings.CurrentRange = mcObjIORes.Object.Value;
                        selectCurrentRange(_settings.CurrentRange);
                        _settingsSynch.CurrentRange = mcObjIORes.Object.SyncValue;
                        setSynchedCurrentRange(_settingsSynch.CurrentRange);
                        mclist.Add(mcObjIORes);
                    }

                    // BusOverVoltage register
                    mcObj = _myMC.getObjectByIndex("0x2101", "0x02");
                    if (mcObj != null)
                    {
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        // Voltages travel as unsigned integers scaled by 1000, so 48250 shows as
                        // 48.25. Unlike GetParameters, no clamp to the gauge limits is applied
                        // here.
                        UInt32 uValue = _dt.getNumericValueU32(mcObjIORes.Object.Value);
                        BusOverVoltage = (double)uValue / 1000;
                        UInt32 uValueSync = _dt.getNumericValueU32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.BusOverVoltage = (double)uValueSync / 1000;
                        OnPropertyChanged("BusOverVoltageColor");
                        mclist.Add(mcObjIORes);
                    }

                    // BusUnderVoltage register
                    mcObj = _myMC.getObjectByIndex("0x2101", "0x03");
                    if (mcObj != null)
                    {
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        UInt32 uValue = _dt.getNumericValueU32(mcObjIORes.Object.Value);
                        BusUnderVoltage = (double)uValue / 1000;
                        UInt32 uValueSync = _dt.getNumericValueU32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.BusUnderVoltage = (double)uValueSync / 1000;
                        OnPropertyChanged("BusUnderVoltageColor");
                        mclist.Add(mcObjIORes);
                    }

                    // OverTemperatureWarning register
                    mcObj = _myMC.getObjectByIndex("0x20c2", "0x02");
                    if (mcObj != null)
                    {
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        // Temperature levels are parsed as signed values, so a reading of -5000
                        // shows as -5.
                        Int32 iValue = _dt.getNumericValue32(mcObjIORes.Object.Value);
                        OverTemperatureWarning = (double)iValue / 1000;
                        Int32 iValueSync = _dt.getNumericValue32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.OverTemperatureWarning = (double)iValueSync / 1000;
                        OnPropertyChanged("OverTemperatureWarningColor");
                        mclist.Add(mcObjIORes);
                    }

                    // UnderTemperatureWarning register
                    mcObj = _myMC.getObjectByIndex("0x20c2", "0x03");
                    if (mcObj != null)
                    {
                        MCObjectIOResult mcObjIORes = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        Int32 iValue = _dt.getNumericValue32(mcObjIORes.Object.Value);
                        UnderTemperatureWarning = (double)iValue / 1000;
                        Int32 iValueSync = _dt.getNumericValue32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.UnderTemperatureWarning = (double)iValueSync / 1000;
                        OnPropertyChanged("UnderTemperatureWarningColor");
                        mclist.Add(mcObjIORes);
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the remaining reads, but the results gathered before it
                    // are still stored below.
                    ShowError("Error found", ex.Message);
                }

                // Store the objects in the controller database
                ObservableCollection<MCObject> mcObjList = _myMC.getObjectsfromIOResult(mclist);
                // Read errors carried in the results are printed before the objects are written
                // into the controller database.
                ObservableCollection<MCObjectErrorInfo> mcObjErrorList = _myMC.getErrorsfromIOResult(mclist);
                if (mcObjErrorList.Count > 0)
                {
                    _myMC.printReadErrors(mcObjErrorList);
                }
                _myMC.setControllerNetworkValues(mcObjList);
            }
        }

        private bool AreNotSynchedValues()
        {
            // Also copies the current selection into _settings.CurrentRange as a side effect, as
            // CreateSavingValues and SaveParameters do. The range is compared through its display
            // text, so two indexes that both fall outside the list both read Undefined and count
            // as equal.
            _settings.CurrentRange = getSelectedCurrentRange();
            String sCurrentRangePrev = getPowerRangeFromValue(_settingsSynch.CurrentRange);
            String sCurrentRangeNext = getPowerRangeFromValue(_settings.CurrentRange);
            // Doubles are compared exactly; since both copies come through the same divide by
            // 1000, an unedited value compares equal.
            if (
                _settingsSynch.MotorEnableAutomatic != _settings.MotorEnableAutomatic ||
                _settingsSynch.MotorEnableGPDI1 != _settings.MotorEnableGPDI1 ||
                _settingsSynch.BusOverVoltage != _settings.BusOverVoltage ||
                _settingsSynch.BusUnderVoltage != _settings.BusUnderVoltage ||
                _settingsSynch.OverTemperatureWarning != _settings.OverTemperatureWarning ||
                _settingsSynch.UnderTemperatureWarning != _settings.UnderTemperatureWarning ||
                _settingsSynch.RegenerationEnabled != _settings.RegenerationEnabled ||
                sCurrentRangePrev != sCurrentRangeNext
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Register an ICommand to handle the Click event of the ReviewValuesCommand.
        /// </summary>
        public System.Windows.Input.ICommand ReviewValuesCommand { get; private set; }
        /// <summary>
        /// ReviewValuesCommand Click event handler.
        /// </summary>
        public void OnReviewValues(Object arg)
        {
            try
            {
                // Passing false lists every setting, changed or not, so the user chooses which
                // rows to write; the modal window receives SaveValuesCommand through the review
                // model.
                MCSettings.Models.SaveValuesReview vm = new MCSettings.Models.SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
                _regionManager.Regions["MainRegion"].Context = vm;  
                MCSettings.Views.Save2DriveReviewWindow rw = new MCSettings.Views.Save2DriveReviewWindow();
                rw.Header = "Values Review";
                rw.WindowStartupLocation = WindowStartupLocation.CenterOwner;          
                rw.Owner = System.Windows.Application.Current.MainWindow;
                rw.ResizeMode = System.Windows.ResizeMode.NoResize;
                rw.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }
        /// <summary>
        /// Register an ICommand to handle the Click event of the SaveValuesCommand.
        /// </summary>
        public System.Windows.Input.ICommand SaveValuesCommand { get; private set; }
        /// <summary>
        /// SaveValuesCommand Click event handler.
        /// </summary>
        public void OnSaveValues(Object arg)
        {
            // A null argument is ignored; otherwise it must be a List<Object> with the commit flag
            // at position 0 and the reviewed ValueInfo collection at position 1, or the casts
            // throw before anything is written.
            if (arg == null)
            {
                return;
            }

            List<Object> lValues = (List<Object>)arg;
            bool bCommit = Convert.ToBoolean(lValues.ElementAt(0));
            ObservableCollection<MCSettings.Models.ValueInfo> valueList = (ObservableCollection<MCSettings.Models.ValueInfo>)lValues.ElementAt(1);

            ObservableCollection<MCObjectIOResult> mclist = new ObservableCollection<MCObjectIOResult>();
            try
            {
                // Motor automatic enable
                MCSettings.Models.ValueInfo valInfo = valueList.FirstOrDefault(value => value.Name == sCMotorEnableAutomatic);
                if (valInfo != null && valInfo.IsActive == true)
                {
                    MCObject mcObj = _myMC.getObjectByIndex("0x2431", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                    if (mcObj != null)
                    {
                        // The bool becomes the "0x1" or "0x0" string the helpers parse back. After
                        // the confirmed write the synced copy takes the returned SyncValue, so the
                        // color shows what the drive reports after the write.
                        mcObj.Value = getMotorEnableAutomaticFromUser(MotorEnableAutomatic);
                        MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                        _settingsSynch.MotorEnableAutomatic = getMotorEnableAutomaticFromValue(mcObjIORes.Object.SyncValue);
                        OnPropertyChanged("MotorEnableAutomaticColor");
                        mclist.Add(mcObjIORes);
                    }
                }

                if (!_isAvailableGPIOMappingParameters)
                {
                    // Motor enable
                    valInfo = valueList.FirstOrDefault(value => value.Name == sCMotorEnableGPDI1);
                    // Only drives without the mapping register have this row, since
                    // CreateSavingValues adds it under the same condition.
                    if (valInfo != null && valInfo.IsActive == true)
                    {
                        MCObject mcObj = _myMC.getObjectByIndex("0x2a07", "0x01");
                        if (mcObj != null)
                        {
                            mcObj.Value = getMotorEnableGPDI1FromUser(MotorEnableGPDI1);
                            MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                            _settingsSynch.MotorEnableGPDI1 = getMotorEnableGPDI1FromValue(mcObjIORes.Object.SyncValue);
                            OnPropertyChanged("MotorEnableGPDI1Color");
                            mclist.Add(mcObjIORes);
                        }
                    }
                }

                // Range

                valInfo = valueList.FirstOrDefault(value => value.Name == sCCurrentRange);
                if (valInfo != null && valInfo.IsActive == true)
                {
                    MCObject mcObj = _myMC.getObjectByIndex("0x2ffd", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                    if (mcObj != null)
                    {
                        // The selection is re-read at write time so the value sent is what is
                        // selected now; setSynchedCurrentRange then marks the entry the drive
                        // reports.
                        _settings.CurrentRange = getSelectedCurrentRange();
                        mcObj.Value = _settings.CurrentRange;
                        MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                        _settingsSynch.CurrentRange = mcObjIORes.Object.SyncValue;
                        setSynchedCurrentRange(_settingsSynch.CurrentRange);
                        OnPropertyChanged("CurrentRangeValues");
                        mclist.Add(mcObjIORes);
                    }
                }

                // The voltage writes sit in their own try, so an exception there does not stop the
                // temperature writes that follow.
                try
                {
                    // Bus over voltage
                    valInfo = valueList.FirstOrDefault(value => value.Name == sCBusOverVoltage);
                    if (valInfo != null && valInfo.IsActive == true)
                    {
                        MCObject mcObj = _myMC.getObjectByIndex("0x2101", "0x02");
                        if (mcObj != null)
                        {
                            double dValue = BusOverVoltage;
                            // The inverse of the read scaling: 48.25 × 1000 = 48250, rounded to a
                            // whole number before conversion, so 48.2504 is sent as 48250.
                            mcObj.Value = Math.Round(dValue * 1000).ToString();
                            MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                            UInt32 uValueSync = _dt.getNumericValueU32(mcObjIORes.Object.SyncValue);
                            _settingsSynch.BusOverVoltage = (double)uValueSync / 1000;
                            OnPropertyChanged("BusOverVoltageColor");
                            mclist.Add(mcObjIORes);
                        }
                    }

                    // Bus under voltage
                    valInfo = valueList.FirstOrDefault(value => value.Name == sCBusUnderVoltage);
                    if (valInfo != null && valInfo.IsActive == true)
                    {
                        MCObject mcObj = _myMC.getObjectByIndex("0x2101", "0x03");
                        if (mcObj != null)
                        {
                            double dValue = BusUnderVoltage;
                            mcObj.Value = Math.Round(dValue * 1000).ToString();
                            MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                            UInt32 uValueSync = _dt.getNumericValueU32(mcObjIORes.Object.SyncValue);
                            _settingsSynch.BusUnderVoltage = (double)uValueSync / 1000;
                            OnPropertyChanged("BusUnderVoltageColor");
                            mclist.Add(mcObjIORes);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Over temperature warning
                valInfo = valueList.FirstOrDefault(value => value.Name == sCOverTemperatureWarning);
                if (valInfo != null && valInfo.IsActive == true)
                {
                    MCObject mcObj = _myMC.getObjectByIndex("0x20c2", "0x02");
                    if (mcObj != null)
                    {
                        // An over-temperature level of 85.5 is sent as 85500; the returned sync
                        // value is parsed as signed and divided by 1000 again.
                        mcObj.Value = Math.Round(OverTemperatureWarning * 1000).ToString();
                        MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                        Int32 iValue = _dt.getNumericValue32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.OverTemperatureWarning = (double)iValue / 1000;
                        OnPropertyChanged("OverTemperatureWarningColor");
                        mclist.Add(mcObjIORes);
                    }
                }

                // Under temperature warning
                valInfo = valueList.FirstOrDefault(value => value.Name == sCUnderTemperatureWarning);
                if (valInfo != null && valInfo.IsActive == true)
                {
                    MCObject mcObj = _myMC.getObjectByIndex("0x20c2", "0x03");
                    if (mcObj != null)
                    {
                        mcObj.Value = Math.Round(UnderTemperatureWarning * 1000).ToString();
                        MCObjectIOResult mcObjIORes = _myMC.writeMCObjectToNetworkConfirmed(mcObj);
                        Int32 iValue = _dt.getNumericValue32(mcObjIORes.Object.SyncValue);
                        _settingsSynch.UnderTemperatureWarning = (double)iValue / 1000;
                        OnPropertyChanged("UnderTemperatureWarningColor");
                        mclist.Add(mcObjIORes);
                    }
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
                bCommit = false;
            }

            // Store the objects in the controller database
            ObservableCollection<MCObject> mcObjList = _myMC.getObjectsfromIOResult(mclist);
            ObservableCollection<MCObjectErrorInfo> mcObjErrorList = _myMC.getErrorsfromIOResult(mclist);
            if (mcObjErrorList.Count > 0)
            {
                _myMC.printWriteErrors(mcObjErrorList);
            }
            _myMC.setControllerNetworkValues(mcObjList);


            // Commit is requested separately, after storing, and only when the review window asked
            // for it; a failed commit is reported and does not undo the writes.
            if (bCommit == true)
            {
                // Commit Drive Parameters
                try
                {
                    _myMC.CommitParameters();
                }
                catch (Exception ex)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
        #endregion

        /// <summary>
        /// Background Worker to get the actual object from drive through the network.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread until cancelled, reading the live voltage and
            // temperature registers straight from the network about every 500 ms and handing the
            // values to the UI thread.
            BackgroundWorker worker = sender as BackgroundWorker;
            Int64 TARGET_TIME = 500;
            MCManager.Models.Timer timer = new MCManager.Models.Timer();
            Int64 startTime = timer.getTick();
            while (true)
            {
                // Cancellation is checked once per pass, and a pass is either a full read cycle or
                // a sleep of up to TARGET_TIME.
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    try
                    {
                        Int64 currentTime = timer.getTick();
                        double diffTime = timer.getEllapsedMilliseconds(startTime, currentTime);
                        if (diffTime > TARGET_TIME)
                        {
                            MCObject mcObj = _myMC.getObjectByIndex("0x2101", "0x01");
                            if (mcObj != null)
                            {
                                mcObj = _myMC.readMCObjectFromNetwork(mcObj);
                                if (mcObj != null)
                                {
                                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                                    // The property setters raise change notifications for bound
                                    // controls, so they are run on the UI thread; Invoke waits for
                                    // the update to finish before the next read.
                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                                    {
                                        BusActualVoltage = (double)uValue / 1000;
                                    }));
                                }
                            }
                            mcObj = _myMC.getObjectByIndex("0x20c2", "0x01");
                            if (mcObj != null)
                            {
                                mcObj = _myMC.readMCObjectFromNetwork(mcObj);
                                if (mcObj != null)
                                {
                                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                                    {
                                        ActualTemperature = (double)iValue / 1000;
                                    }));
                                }
                            }
                            // The start time is reset after both reads, so the 500 ms is counted
                            // from the end of a read cycle and the read time adds to the period.
                            startTime = timer.getTick();
                        }
                        else
                        {
                            // Sleeps only for the rest of the period: 120.7 ms elapsed truncates
                            // to 120, so the loop sleeps 380 ms and reads on the next pass.
                            UInt32 uValue = (UInt32)(TARGET_TIME) - (UInt32)diffTime;
                            Thread.Sleep((int)uValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        startTime = timer.getTick();
                    }
                }
            }
        }

        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        /// <summary>
        /// Gets object values from the Thread Safe MCObject and assigns them to ViewModel properties.
        /// </summary>
        private void GetParameters()
        {
            // Fills both copies from the drive objects already held locally, except for the
            // enable-input check, which also reads the mapping entries over the network.
            try
            {
                // GPI mapping parameter
                _gpiMappingParameter_mcObj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                // Old software versions do not have this parameter. If this parameter is null, it means that it does not support the new configuration of the inputs/GPIO's.
                _isAvailableGPIOMappingParameters = ((_gpiMappingParameter_mcObj == null)) ? false : true;

                if (_isAvailableGPIOMappingParameters)
                {
                    _enableMotorInputIndex = NOT_CONFIGURED_TO_ANY_GPI;

                    // First we look for the enable motor input from the mapping parameter
                    UInt16 u16ListLen = _dt.getNumericValueU16(_gpiMappingParameter_mcObj.Value);
                    for (byte i = 1; i <= u16ListLen; i++)
                    {
                        MCObject mcMappingObj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + i.ToString("X"));
                        if (_dt.getNumericValueU16(mcMappingObj.Value) == (ushort)GPIMappingParameter.GFMP_GE)
                        {
                            _enableMotorInputIndex = i;
                            break;
                        }
                    }

                    // Then we check if the GPI configured from the mapping parameter was the same that the enable motor input index
                    byte u8EnableMotorIndexRead = 0x00;
                    // The same scan runs against values read over the network; if both scans
                    // agree, including when both find nothing, the enable input counts as in sync.
                    for (byte i = 1; i <= u16ListLen; i++)
                    {
                        MCObject mcMappingObj = _myMC.readMCObjectFromNetwork(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + i.ToString("X"));
                        if (_dt.getNumericValueU16(mcMappingObj.Value) == (ushort)GPIMappingParameter.GFMP_GE)
                        {
                            u8EnableMotorIndexRead = i;
                            break;
                        }
                    }
                    // MotorEnableGPI is the index used to check in the conditions of the GUI si the value is on the drive or not
                    _isMotorEnableInputSync = (_enableMotorInputIndex == u8EnableMotorIndexRead) ? true : false;
                }

                // Raised on every load because the mapping state above may differ from the last
                // one.
                OnPropertyChanged("IsOldGPIOConfigurationVisibility");
                OnPropertyChanged("IsMotorEnableSignalConfiguredVisibility");
                OnPropertyChanged("IsMotorEnableSignalNotConfiguredVisibility");
                OnPropertyChanged("EnableMotorGPI");
                OnPropertyChanged("IsMotorEnableInputColor");

                MCObject mcObj;
                // MotorEnableAutomatic
                mcObj = _myMC.getObjectByIndex("0x2431", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                if (mcObj != null)
                {
                    // The Value feeds the editable copy and the SyncValue the reference copy, the
                    // split used for every register below.
                    MotorEnableAutomatic = getMotorEnableAutomaticFromValue(mcObj.Value);
                    _settingsSynch.MotorEnableAutomatic = getMotorEnableAutomaticFromValue(mcObj.SyncValue);
                    OnPropertyChanged("MotorEnableAutomaticColor");
                }

                // Compatibility option only available in old software
                if (!_isAvailableGPIOMappingParameters)
                {
                    // Just if the enable motor input is not configured
                    mcObj = _myMC.getObjectByIndex("0x2a07", "0x01");
                    if (mcObj != null)
                    {
                        MotorEnableGPDI1 = getMotorEnableGPDI1FromValue(mcObj.Value);
                        _settingsSynch.MotorEnableGPDI1 = getMotorEnableGPDI1FromValue(mcObj.SyncValue);
                        OnPropertyChanged("MotorEnableGPDI1Color");
                    }
                }

                // Current Range (Ic)
                mcObj = _myMC.getObjectByIndex("0x2ffd", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE);
                if (mcObj != null)
                {
                    // The range list is rebuilt from the drive's current limits on each load,
                    // before the stored value is selected and the synced entry marked.
                    _settings.CurrentRange = mcObj.Value;
                    createCurrentRangeValues(_settings.CurrentRange);
                    selectCurrentRange(_settings.CurrentRange);
                    _settingsSynch.CurrentRange = mcObj.SyncValue;
                    setSynchedCurrentRange(mcObj.SyncValue);
                }

                mcObj = _myMC.getObjectByIndex("0x2101", "0x01");
                if (mcObj != null)
                {
                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                    BusActualVoltage = (double)uValue / 1000;
                }

                mcObj = _myMC.getObjectByIndex("0x2ff0", "0x08");
                if (mcObj != null)
                {
                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                    // The gauge limits are scaled by 1000 and rounded to whole units; they must be
                    // read before the warning levels below, which are clamped against them.
                    MaxVoltageGauge = Math.Round(((double)uValue) / 1000);
                }

                mcObj = _myMC.getObjectByIndex("0x2ff0", "0x09");
                if (mcObj != null)
                {
                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                    MinVoltageGauge = Math.Round((double)uValue / 1000);
                }

                mcObj = _myMC.getObjectByIndex("0x2101", "0x02");
                if (mcObj != null)
                {
                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                    // The editable level is capped at the gauge maximum but the synced one is not,
                    // so a drive level of 60 on a gauge ending at 50 shows 50 and is marked
                    // modified.
                    BusOverVoltage = Math.Min((double)uValue / 1000, MaxVoltageGauge);
                    UInt32 uValueSync = _dt.getNumericValueU32(mcObj.SyncValue);
                    _settingsSynch.BusOverVoltage = (double)uValueSync / 1000;
                }

                mcObj = _myMC.getObjectByIndex("0x2101", "0x03");
                if (mcObj != null)
                {
                    UInt32 uValue = _dt.getNumericValueU32(mcObj.Value);
                    // The lower level is raised to at least the gauge minimum: 5 with a gauge
                    // starting at 10 shows 10, again marked modified.
                    BusUnderVoltage = Math.Max((double)uValue / 1000, MinVoltageGauge);
                    UInt32 uValueSync = _dt.getNumericValueU32(mcObj.SyncValue);
                    _settingsSynch.BusUnderVoltage = (double)uValueSync / 1000;
                }

                mcObj = _myMC.getObjectByIndex("0x20c2", "0x01");
                if (mcObj != null)
                {
                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                    // The value is written to the field directly, so no change is raised here; the
                    // temperature text and needle update on the next worker reading.
                    _settings.ActualTemperature = (double)iValue / 1000;
                }

                mcObj = _myMC.getObjectByIndex("0x2ff0", "0x05");
                if (mcObj != null)
                {
                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                    MaxTempGauge = Math.Round((double)iValue / 1000);
                }

                mcObj = _myMC.getObjectByIndex("0x2ff0", "0x06");
                if (mcObj != null)
                {
                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                    MinTempGauge = Math.Round((double)iValue / 1000);
                }

                mcObj = _myMC.getObjectByIndex("0x20c2", "0x02");
                if (mcObj != null)
                {
                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                    // Same capping as the voltage levels, against the temperature gauge's maximum
                    // and minimum.
                    OverTemperatureWarning = Math.Min((double)iValue / 1000, MaxTempGauge);
                    Int32 iValueSync = _dt.getNumericValue32(mcObj.SyncValue);
                    _settingsSynch.OverTemperatureWarning = (double)iValueSync / 1000;
                }

                mcObj = _myMC.getObjectByIndex("0x20c2", "0x03");
                if (mcObj != null)
                {
                    Int32 iValue = _dt.getNumericValue32(mcObj.Value);
                    UnderTemperatureWarning = Math.Max((double)iValue / 1000, MinTempGauge);
                    Int32 iValueSync = _dt.getNumericValue32(mcObj.SyncValue);
                    _settingsSynch.UnderTemperatureWarning = (double)iValueSync / 1000;
                }
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining loads, but UpdateParametersColor below still
                // runs.
                ShowError("Error found", ex.Message);
            }

            UpdateParametersColor();
        }

        /// <summary>
        /// Saves object values to the Thread Safe MCObject.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // Hands the editable settings object to the drive's configuration helper, then
                // stores each value back into the drive's objects in the same string forms the
                // reads parse.
                _myMC.ConfigHelper.PowerSettings = _settings;
                    
                // Enable Motor Input
                _myMC.setObjectValue("0x2431", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE, getMotorEnableAutomaticFromUser(MotorEnableAutomatic));

                if (!_isAvailableGPIOMappingParameters)
                {
                    // <<Deprecated>> Auto Enable Motor
                    _myMC.setObjectValue("0x2a07", "0x01", getMotorEnableGPDI1FromUser(MotorEnableGPDI1));
                }

                // Current Range (Ic)
                _settings.CurrentRange = getSelectedCurrentRange();
                // The range stored is taken from the current selection, as in the other save
                // paths.
                _myMC.setObjectValue("0x2ffd", REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE, _settings.CurrentRange);

                // Voltages are stored scaled by 1000 and rounded, so 48.25 becomes "48250". This
                // group has its own try, so a failure here is reported and the temperature values
                // are still stored.
                try
                {
                    // BusActualVoltage
                    _myMC.setObjectValue("0x2101", "0x01", Math.Round(_settings.BusActualVoltage * 1000).ToString());
                    // Bus Over voltage
                    _myMC.setObjectValue("0x2101", "0x02", Math.Round(_settings.BusOverVoltage * 1000).ToString());
                    // Bus under voltage
                    _myMC.setObjectValue("0x2101", "0x03", Math.Round(_settings.BusUnderVoltage * 1000).ToString());
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Temperature
                _myMC.setObjectValue("0x20c2", "0x01", Math.Round(ActualTemperature * 1000).ToString());
                // Over temperature warning
                _myMC.setObjectValue("0x20c2", "0x02", Math.Round(_settings.OverTemperatureWarning * 1000).ToString());
                // Under temperature warning
                _myMC.setObjectValue("0x20c2", "0x03", Math.Round(_settings.UnderTemperatureWarning * 1000).ToString());
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        /// <summary>
        /// Update both backgrounds and foregrounds.
        /// </summary>
        private void UpdateParametersColor()
        {
            // Re-raises the color properties so the view re-evaluates each brush after both copies
            // were reloaded.
            OnPropertyChanged("MotorEnableAutomaticColor");
            OnPropertyChanged("MotorEnableGPDI1Color");
            OnPropertyChanged("CurrentRangeValues");
            OnPropertyChanged("BusOverVoltageColor");
            OnPropertyChanged("BusUnderVoltageColor");
            OnPropertyChanged("OverTemperatureWarningColor");
            OnPropertyChanged("UnderTemperatureWarningColor");
            OnPropertyChanged("RegenerativeResistorTypeColor");
            OnPropertyChanged("RegenerativeResistorTypeColor");
            OnPropertyChanged("RegenerationEnabledColor");
            OnPropertyChanged("PowerColor");
            OnPropertyChanged("ResistanceColor");
        }

        /// <summary>
        /// Returns the switch name of the given input index.
        /// </summary>
        /// <param name="u8Value"></param>
        /// <returns></returns>
        private string GetSwitchValueFromIndex(byte u8Value)
        {
            String sValue = "";

            // GPI1 to GPI8 are named with the raw index, so the number in the text is the enum
            // value itself.
            switch (u8Value)
            {
                case (byte)InternalGPIIndex.GPI1:
                case (byte)InternalGPIIndex.GPI2:
                case (byte)InternalGPIIndex.GPI3:
                case (byte)InternalGPIIndex.GPI4:
                case (byte)InternalGPIIndex.GPI5:
                case (byte)InternalGPIIndex.GPI6:
                case (byte)InternalGPIIndex.GPI7:
                case (byte)InternalGPIIndex.GPI8:
                    {
                        sValue = "GPI" + u8Value;
                        break;
                    }
                case (byte)InternalGPIIndex.HS_GPI1:
                case (byte)InternalGPIIndex.HS_GPI2:
                    {
                        // For the high-speed inputs the value of GPI8 is subtracted before
                        // numbering, so a value one above GPI8 is shown as HS_GPI1.
                        u8Value -= (byte)InternalGPIIndex.GPI8;
                        sValue = "HS_GPI" + u8Value; ;
                        break;
                    }
                default:
                    {
                        // Any index matching none of the listed inputs reads None.
                        sValue = "None";
                        break;
                    }
            }

            return sValue;
        }

        /// <summary>
        /// Creates a ObservableCollection of ValueInfo to show for review
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<MCSettings.Models.ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            // Builds one row per setting with label, synced text, edited text, unit and an in-sync
            // flag. The labels are the constants OnSaveValues searches for, and the GPDI1 row
            // exists only when the mapping register is absent.
            _settings.CurrentRange = getSelectedCurrentRange();
            ObservableCollection<MCSettings.Models.ValueInfo> newValueList = new ObservableCollection<MCSettings.Models.ValueInfo>();

            // Motor enable automatic
            String sPrevValue = _settingsSynch.MotorEnableAutomatic.ToString();
            String sNextValue = _settings.MotorEnableAutomatic.ToString();
            // The booleans go through bool.ToString, so these rows read True or False.
            newValueList.Add(new MCSettings.Models.ValueInfo(sCMotorEnableAutomatic, sPrevValue, sNextValue, "-", (_settingsSynch.MotorEnableAutomatic == _settings.MotorEnableAutomatic)));
            
            if (!_isAvailableGPIOMappingParameters)
            {
                // Motor enable compatibility option only in case that _isAvailableGPIOMappingParameters is false
                sPrevValue = _settingsSynch.MotorEnableGPDI1.ToString();
                sNextValue = _settings.MotorEnableGPDI1.ToString();
                newValueList.Add(new MCSettings.Models.ValueInfo(sCMotorEnableGPDI1, sPrevValue, sNextValue, "-", (_settingsSynch.MotorEnableGPDI1 == _settings.MotorEnableGPDI1)));
            }

            // Current Range (Ic)
            sPrevValue = getPowerRangeFromValue(_settingsSynch.CurrentRange);
            sNextValue = getPowerRangeFromValue(_settings.CurrentRange);
            // The range row compares display text, the same rule AreNotSynchedValues uses.
            newValueList.Add(new MCSettings.Models.ValueInfo(sCCurrentRange, sPrevValue, sNextValue, "-", (sPrevValue == sNextValue)));

            // Bus over voltage
            sPrevValue = _settingsSynch.BusOverVoltage.ToString();
            sNextValue = _settings.BusOverVoltage.ToString();
            newValueList.Add(new MCSettings.Models.ValueInfo(sCBusOverVoltage, sPrevValue, sNextValue, "V", (_settingsSynch.BusOverVoltage == _settings.BusOverVoltage)));

            // Bus under voltage
            sPrevValue = _settingsSynch.BusUnderVoltage.ToString();
            sNextValue = _settings.BusUnderVoltage.ToString();
            newValueList.Add(new MCSettings.Models.ValueInfo(sCBusUnderVoltage, sPrevValue, sNextValue, "V", (_settingsSynch.BusUnderVoltage == _settings.BusUnderVoltage)));

            // Over temperature warning
            sPrevValue = _settingsSynch.OverTemperatureWarning.ToString();
            sNextValue = _settings.OverTemperatureWarning.ToString();
            newValueList.Add(new MCSettings.Models.ValueInfo(sCOverTemperatureWarning, sPrevValue, sNextValue, "ºC", (_settingsSynch.OverTemperatureWarning == _settings.OverTemperatureWarning)));

            // Under temperature warning
            sPrevValue = _settingsSynch.UnderTemperatureWarning.ToString();
            sNextValue = _settings.UnderTemperatureWarning.ToString();
            newValueList.Add(new MCSettings.Models.ValueInfo(sCUnderTemperatureWarning, sPrevValue, sNextValue, "ºC", (_settingsSynch.UnderTemperatureWarning == _settings.UnderTemperatureWarning)));

            // With bOnlyChanged, only rows whose in-sync flag is false are kept, as the leave
            // dialog needs; the review window passes false and sees every row.
            if (bOnlyChanged == true)
            {
                // Only shows values that has been changed
                ObservableCollection<MCSettings.Models.ValueInfo> newList = new ObservableCollection<MCSettings.Models.ValueInfo>();
                foreach (MCSettings.Models.ValueInfo vInfo in newValueList)
                {
                    if (vInfo.IsSync == false)
                    {
                        newList.Add(vInfo);
                    }
                }
                newValueList = newList;
            }
            return newValueList;
        }

        /// <summary>
        /// Generic function to get the motor enable
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private bool getMotorEnableAutomaticFromValue(String sValue)
        {
            bool bValue = false;
            // Any nonzero byte counts as enabled, so 0x1 and 0x2 both give true.
            byte u8Value = _dt.getNumericValueU8(sValue);

            if (u8Value != 0)
            {
                bValue = true;
            }

            return bValue;
        }

        /// <summary>
        /// Generic function to get the cia motor in compatibility option
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        private bool getMotorEnableGPDI1FromValue(String sValue)
        {
            bool bValue = false;
            // The same nonzero-means-true rule applied to the GPDI1 register.
            byte u8Value = _dt.getNumericValueU8(sValue);

            if (u8Value != 0)
            {
                bValue = true;
            }

            return bValue;
        }

        /// <summary>
        /// Generic function to get the motor enable
        /// </summary>
        /// <param name="bValue"></param>
        /// <returns></returns>
        private String getMotorEnableAutomaticFromUser(bool bValue)
        {
            // Produces the hex strings that getMotorEnableAutomaticFromValue parses back: true
            // gives "0x1" and false gives "0x0".
            String value = "0x0";
            if (bValue == true)
            {
                value = "0x1";
            }

            return value;
        }

        /// <summary>
        /// Generic function to get the enable motor in compatibility in compatibility option
        /// </summary>
        /// <param name="bValue"></param>
        /// <returns></returns>
        private String getMotorEnableGPDI1FromUser(bool bValue)
        {
            // Same "0x1" or "0x0" mapping, used for the GPDI1 register.
            String value = "0x0";
            if (bValue == true)
            {
                value = "0x1";
            }

            return value;
        }


        /// <summary>
        /// Creates the whole values for the current ranges using the drive parameters.
        /// </summary>
        /// <param name="current_range"></param>
        private void createCurrentRangeValues(String current_range)
        {
            // Builds the selectable ranges from drive parameters: whole-amp limits from the
            // nominal and peak registers, and a per-step current from three other parameters.
            // Entries are created only when those three exist; otherwise _crValues is left as it
            // was.
            MCObject mcHalfCurrentParam = _myMC.getObjectByIndex("0x2ff0", "0x01");
            MCObject mcQuarterCurrentParam = _myMC.getObjectByIndex("0x2ff0", "0x02");
            MCObject mcDutyUsedParam = _myMC.getObjectByIndex("0x2ff0", "0x03");
            MCObject mcNominalCurrentParam = _myMC.getObjectByIndex("0x2ff0", "0x0a");
            MCObject mcPeakCurrentParam = _myMC.getObjectByIndex("0x2ff0", "0x0b");

            double dCurrentMillis = 0.0;
            double dCurrentHalfMillis = 0.0;
            double dCurrentQuarterMillis = 0.0;

            double dMaximumCurrentAmps = 0.0;
            double dMaximumCurrentHalfAmps = 0.0;
            double dMaximumCurrentQuarterAmps = 0.0;

            UInt32 u32NominalCurrentMilliAmps = 0;
            UInt32 u32PeakCurrentMilliAmps = 0;
            UInt32 u32NominalCurrentAmps = 0;
            UInt32 u32PeakCurrentAmps = 0;
            UInt32 u32NominalHalfCurrentAmps = 0;
            UInt32 u32PeakHalfCurrentAmps = 0;
            UInt32 u32NominalQuarterCurrentAmps = 0;
            UInt32 u32PeakQuarterCurrentAmps = 0;

            if (mcPeakCurrentParam != null && mcNominalCurrentParam != null)
            {
                u32NominalCurrentMilliAmps = _dt.getNumericValueU32(mcNominalCurrentParam.Value);
                u32PeakCurrentMilliAmps = _dt.getNumericValueU32(mcPeakCurrentParam.Value);

                // Milliamp limits are rounded to whole amps first, and the half and quarter are
                // derived from the rounded value: 10600 mA gives 11 A, half 5.5 rounds to 6
                // because Math.Round rounds halves to even, and quarter 2.75 gives 3.
                u32NominalCurrentAmps = (UInt32)Math.Round((double)u32NominalCurrentMilliAmps / 1000.0);
                u32NominalHalfCurrentAmps = (UInt32)Math.Round((double)u32NominalCurrentAmps / 2.0);
                u32NominalQuarterCurrentAmps = (UInt32)Math.Round((double)u32NominalCurrentAmps / 4.0);
                
                u32PeakCurrentAmps = (UInt32)Math.Round((double)u32PeakCurrentMilliAmps / 1000.0);
                u32PeakHalfCurrentAmps = (UInt32)Math.Round((double)u32PeakCurrentAmps / 2.0);
                u32PeakQuarterCurrentAmps = (UInt32)Math.Round((double)u32PeakCurrentAmps / 4.0);
            }

            // When the nominal or peak register is missing, the entries still appear but their amp
            // texts read 0.
            if (mcHalfCurrentParam != null &&
                 mcQuarterCurrentParam != null &&
                 mcDutyUsedParam != null)
            {
                UInt16 u16HalfCurrentParam = _dt.getNumericValueU16(mcHalfCurrentParam.Value);
                UInt16 u16QuarterCurrentParam = _dt.getNumericValueU16(mcQuarterCurrentParam.Value);
                byte u8DutyUsedVal = _dt.getNumericValueU8(mcDutyUsedParam.Value);
                
                double u32TemperatureMeasurementResolutionBits = Math.Pow(2.0, 10.0);
                // The full-scale value starts at 3 and is changed only when the 0x29 parameter
                // reads 0 or 1; any other byte keeps 3.
                double dTemperatureMeasurementVoltageFullValue = 3;

                MCObject mcTemperatureMeasurementVoltageFullValue = _myMC.getObjectByIndex("0x2ff0", "0x29");
                if (mcTemperatureMeasurementVoltageFullValue != null)
                {
                    byte u8Val = _dt.getNumericValueU8(mcTemperatureMeasurementVoltageFullValue.Value);
                    if (u8Val == 0)
                    {
                        dTemperatureMeasurementVoltageFullValue = 3;
                    }
                    else if (u8Val == 1)
                    {
                        dTemperatureMeasurementVoltageFullValue = 3.3;
                    }
                }

                // With 3 over 1024 steps, a quarter parameter of 50 gives rate 1 / 0.5 = 2 and a
                // half parameter of 10000 gives gain 1 / 0.1 = 10; the step is then 0.00293 × 2 ×
                // 10 × 1000 ≈ 58.6.
                double dTemperatureMeasurementResolutionVolts = dTemperatureMeasurementVoltageFullValue / u32TemperatureMeasurementResolutionBits;
                // A zero in either divisor parameter makes the double division yield infinity
                // rather than throw.
                double dDutyCycleUsedRate = 1.0 / ((double)u16QuarterCurrentParam / 100.0);

                double dVoltsGain = 1.0 / ((double)u16HalfCurrentParam / 100000.0);

                dCurrentMillis = dTemperatureMeasurementResolutionVolts * dDutyCycleUsedRate * dVoltsGain * 1000.0;
                dCurrentHalfMillis = dCurrentMillis / 2.0;
                dCurrentQuarterMillis = dCurrentMillis / 4.0;

                double dShuntsPerSecond = (double)u32TemperatureMeasurementResolutionBits;

                dMaximumCurrentAmps = dShuntsPerSecond * dTemperatureMeasurementResolutionVolts * dDutyCycleUsedRate * dVoltsGain;
                dMaximumCurrentAmps = dMaximumCurrentAmps / 2;
                dMaximumCurrentHalfAmps = dMaximumCurrentAmps / 2.0;
                dMaximumCurrentQuarterAmps = dMaximumCurrentAmps / 4.0;

                // Rounding comes after the half and quarter are derived from the unrounded value,
                // so 58.59 gives 59 mA, 29 mA and 15 mA.
                dCurrentMillis = Math.Round(dCurrentMillis);
                dCurrentHalfMillis = Math.Round(dCurrentHalfMillis);
                dCurrentQuarterMillis = Math.Round(dCurrentQuarterMillis);

                dMaximumCurrentAmps = Math.Round(dMaximumCurrentAmps);
                dMaximumCurrentHalfAmps = Math.Round(dMaximumCurrentHalfAmps);
                dMaximumCurrentQuarterAmps = Math.Round(dMaximumCurrentQuarterAmps);

                // Value strings 0x0 to 0x2 match the entries' positions. The Half and Quarter
                // entries are added only when the duty-used byte is exactly 1; otherwise the list
                // holds only Maximum.
                _crValues = new ObservableCollection<MCSettings.Models.CurrentRangeValue>();
                // u8OnlyList = 0 | u8HalfList = 1 | u8QuarterList = 2
                _crValues.Add(new MCSettings.Models.CurrentRangeValue("0x0", "Maximum",
                    "(Peak) -" + u32PeakCurrentAmps + " A ... " + u32PeakCurrentAmps + " A\n" +
                    "(Nom) -" + u32NominalCurrentAmps + " A ... " + u32NominalCurrentAmps + " A ",
                    dCurrentMillis.ToString() + " mA"));

                if (u8DutyUsedVal == 1)
                {
                    _crValues.Add(new MCSettings.Models.CurrentRangeValue("0x1", "Half",
                        "(Peak) -" + u32PeakHalfCurrentAmps + " A ... " + u32PeakHalfCurrentAmps + " A\n" +
                        "(Nom) -" + u32NominalHalfCurrentAmps + " A ... " + u32NominalHalfCurrentAmps + " A ",
                        dCurrentHalfMillis.ToString() + " mA"));
                    _crValues.Add(new MCSettings.Models.CurrentRangeValue("0x2", "Quarter",
                        "(Peak) -" + u32PeakQuarterCurrentAmps + " A ... " + u32PeakQuarterCurrentAmps + " A\n" +
                        "(Nom) -" + u32NominalQuarterCurrentAmps + " A ... " + u32NominalQuarterCurrentAmps + " A ",
                        dCurrentQuarterMillis.ToString() + " mA"));
                }
            }
        }

        private void selectCurrentRange(String value)
        {
            // Selects by position: "0x2" picks the third entry, and an index past the end, such as
            // 0x2 when only Maximum exists, falls back to the first entry.
            byte u8Value = _dt.getNumericValueU8(value);
            if (u8Value < _crValues.Count)
            {
                _crValues.ElementAt(u8Value).IsSelected = true;
            }
            else
            {
                _crValues.ElementAt(0).IsSelected = true;
            }
        }

        private String getDutyUsedPercentage(String value)
        {
            UInt16 u16DivideBy = (1 << 11);
            try
            {
                UInt16 u16Value = _dt.getNumericValueU16(value);
                double d = (double)u16Value * 100.0f / (double)u16DivideBy;
                return Math.Round(d, 2).ToString();
            }
            catch (Exception ex)
            {
                return "0";
            }
        }

        private String getDutyUsedValueFromPercentage(String percentage)
        {
            UInt16 u16Value = (1 << 11);
            try
            {
                UInt16 u16Percentage = _dt.getNumericValueU16(percentage);
                double d = (double)(u16Percentage * u16Value) / 100;
                return Math.Round(d).ToString();
            }
            catch (Exception ex)
            {
                return "0";
            }
        }

        private String getPowerRangeFromValue(String value)
        {
            try
            {
                // Maps a range index to the Range text of the entry at that position; any failure,
                // such as an index past the end or an unparsable string, yields Undefined.
                byte u8Value = _dt.getNumericValueU8(value);
                return _crValues.ElementAt(u8Value).Range;
            }
            catch (Exception ex)
            {
                return "Undefined";
            }
        }

        private String getPowerStageEnableSignalFromValue(String value)
        {
            byte u8Value = _dt.getNumericValueU8(value);
            switch (u8Value)
            {
                case (byte)EStageMode.STAGE_MODE_DISABLED:
                    return "No";
                case (byte)EStageMode.STAGE_MODE_ENABLED:
                    return "Yes";
            }
            return "";
        }

        private bool GetRegenerationEnabledFromValue(String sValue)
        {
            byte u8Value = _dt.getNumericValueU8(sValue);

            switch (u8Value)
            {
                case (byte)ERegenerationModes.REGENERATION_MODE_DISABLED:
                    {
                        return false;
                    }
                case (byte)ERegenerationModes.REGENERATION_MODE_ENABLED:
                    {
                        return true;
                    }
            }

            return false;
        }

        private String getRegenerativeResistorTypeFomValue(String value)
        {
            byte u8Value = _dt.getNumericValueU8(value);

            switch (u8Value)
            {
                case (byte)ESwitchResistor.SR_ONBOARD:
                    {
                        return "Onboard";
                    }
                case (byte)ESwitchResistor.SR_EXTERNAL:
                    {
                        return "External Shunt";
                    }
            }
            return "";
        }

        private String getSelectedCurrentRange()
        {
            // Returns the Value of the first selected entry, or an empty string when no entry is
            // selected.
            foreach(MCSettings.Models.CurrentRangeValue cr in _crValues)
            {
                if (cr.IsSelected == true)
                {
                    return cr.Value;
                }
            }
            return "";
        }

        private String getValueFromRegenerationEnabled(bool bRegenerationEnabled)
        {
            if (bRegenerationEnabled == true)
            {
                return "0x1";
            }
            else
            {
                return "0x0";
            }
        }

        private String getValueFromPowerStage(String value)
        {
            switch (value)
            {
                case "Yes":
                    return "0x1";
                case "No":
                    return "0x0";
                default:
                    return "0x1";
            }
        }

        private String getValueFromRegenerativeresistorType(String value)
        {
            switch (value)
            {
                case "Onboard":
                    return "0x0";
                case "External Shunt":
                    return "0x1";
                default:
                    return "0x1";
            }
        }

        private void setSynchedCurrentRange(String sValue)
        {
            // The flag is set on entries whose parsed Value equals the synced index and cleared on
            // all others, so at most one entry is marked as matching the drive.
            byte u8Value = _dt.getNumericValueU8(sValue);
            for (int i = 0; i < _crValues.Count; i++)
            {
                MCSettings.Models.CurrentRangeValue cRange = _crValues.ElementAt(i);
                byte u8Index = _dt.getNumericValueU8(cRange.Value);
                if (u8Index == u8Value)
                {
                    cRange.IsSynched = true;
                }
                else
                {
                    cRange.IsSynched = false;
                }
            }
        }

        /// <summary>
        /// Add specific icons for Settings Power in toolbar
        /// </summary>
        private void addToolbarIcons()
        {
            // Status updates stay off while the shared toolbar collections are edited and are
            // switched back on at every exit, including the early return below.
            Toolbar.Instance.UpdateStatusEnabled = false;
            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // The backup is a separate copy taken before anything is added, so clearing the live
            // collection later does not empty it.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                /* MOTION BUTTON */
                ToolbarButton motionButton = new ToolbarButton(
                    "MotionButton",                 // Name
                    "Motion",                       // Text
                    "../Resources/motion.png",      // Image
                    "Open Motion for Current Drive",// ToolTip
                    null);                          // Command
                _upperToolbarItems.Add(motionButton);

                /* SCOPE BUTTON */
                ToolbarButton scopeButton = new ToolbarButton(
                    "ScopeButton",                  // Name
                    "Scope",                        // Text
                    "../Resources/scope.png",       // Image
                    "Open Scope for Current Drive", // ToolTip
                    null);                          // Command
                _upperToolbarItems.Add(scopeButton);
                /* COMPOSER BUTTON */
                ToolbarButton composerButton = new ToolbarButton(
                    "ComposerButton",                   // Name
                    "Composer",                         // Text
                    "../Resources/composer.png",        // Image
                    "Open Composer for Current Drive",  // ToolTip
                    null);                              // Command
                _upperToolbarItems.Add(composerButton);
                
                /* UNIT CONVERTER BUTTON */
                ToolbarButton unitConverterButton = new ToolbarButton(
                    "UnitsButton",                          // Name
                    "Units converter",                      // Text
                    "../Resources/converter.png",           // Image
                    "Convert values between different units",  // ToolTip
                    null);                                  // Command
                _upperToolbarItems.Add(unitConverterButton);

                /* TOOLS SEPARATOR */
                ToolbarSeparator separatorTools = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(separatorTools);

                // If the drive state cannot be read, only the tool buttons remain: no enable,
                // fault reset, upload or download buttons are added.
                EStateMachineStatusManaged CiA402_State = EStateMachineStatusManaged.Unknown;
                try
                {
                    CiA402_State = _myMC.getCurrentState();
                }
                catch (Exception e)
                {
                    // Toolbar.UpdateStatusEnabled is mandatory to be disabled before adding operation/control buttons to the toolbar list and enabled once finished in order to avoid a crash
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    /* ENABLE SPLIT BUTTON */ 
                    /* New concept for enable button */
                    ToolbarButton enableButton = new ToolbarButton(
                        "EnableButton",                 // Name
                        MCLocalization.Resources.ResourceTexts.EnableMotorText,     // Text
                        "../Resources/toolbar_enable.png",      // Image
                        MCLocalization.Resources.ResourceTexts.EnableMotorDescriptionText,// ToolTip
                        ToolbarEnableCommand);              // Command

                    /* FAULT RESET BUTTON */
                    ToolbarButton faultResetButton = new ToolbarButton(
                        "FaultResetButton",             // Name
                        "Fault Reset",                  // Text
                        "../Resources/toolbar_freset.png",       // Image
                        "Execute Fault Reset",          // ToolTip
                        FaultResetCommand);             // Command


                    // An enabled drive gets a Disable button with reset off; a faulted drive gets
                    // only Fault Reset usable; any other state, including undefined, gets Enable
                    // usable with reset off.
                    if ((CiA402_State == EStateMachineStatusManaged.OperationEnabled))
                    {
                        enableButton = new ToolbarButton(
                            "EnableButton",                 // Name
                            MCLocalization.Resources.ResourceTexts.DisableMotorText,     // Text
                            "../Resources/toolbar_disable.png",      // Image
                            MCLocalization.Resources.ResourceTexts.DisableMotorDescriptionText,// ToolTip
                            ToolbarEnableCommand);              // Command
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if ((CiA402_State == EStateMachineStatusManaged.Fault))
                    {
                        enableButton.IsEnabled = false;
                        faultResetButton.IsEnabled = true;
                    }
                    else
                    {
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(enableButton);

                    /* ENABLE SEPARATOR */
                    ToolbarSeparator separatorEnable = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(separatorEnable);

                    _upperToolbarItems.Add(faultResetButton);

                    ToolbarSeparator separatorFaultReset = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(separatorFaultReset);
                }
                catch (Exception e)
                {
                }


                /* UPLOAD BUTTON */
                ToolbarButton uploadButton = new ToolbarButton(
                    "PowerLoadButton",                              // Name
                    "Upload 'Power' Settings from Drive",           // Text
                    "../Resources/upload.png",                      // Image
                    "Load values from Drive",                       // ToolTip
                    ReadValuesCommand);                                // Command
                // Upload calls OnReadValues directly, while download opens the review window
                // first, so writing happens only from there through SaveValuesCommand.
                _lowerToolbarItems.Add(uploadButton);

                /* DOWNLOAD BUTTON */
                ToolbarButton downloadButton = new ToolbarButton(
                    "PowerSaveButton",                                      // Name
                    "Download 'Power' Settings to Drive",                   // Text
                    "../Resources/download.png",                            // Image
                    "Save values to Drive",                                 // ToolTip
                    ReviewValuesCommand);
                _lowerToolbarItems.Add(downloadButton);

                // Lower toolbar
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                // The lower collection is assigned back and the lower bar made visible;
                // removeToolbarIcons hides it again.
                Toolbar.Instance.IsLowerVisible = true;
            }

            // Toolbar.UpdateStatusEnabled is mandatory to be disabled before adding operation/control buttons to the toolbar list and enabled once finished in order to avoid a crash
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Remove icons specific for Settings Power in toolbar
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            // Clears the live upper collection and swaps in the backup from addToolbarIcons, so
            // the buttons present before this page return; the lower items are emptied and the bar
            // hidden.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }
            Toolbar.Instance.IsLowerVisible = false;

            // Toolbar.UpdateStatusEnabled is mandatory to be disabled before adding operation/control buttons to the toolbar list and enabled once finished in order to avoid a crash
            Toolbar.Instance.UpdateStatusEnabled = true;
        }


        #region Utils
        /// <summary>
        /// Shows an error UserInteractionWindow.
        /// </summary>
        /// <param name="sHeader">Header</param>
        /// <param name="sMessage">Content</param>
        public void ShowError(String sHeader, String sMessage)
        {
            // Errors are shown modally, and only while the connection is up, so failures after a
            // lost connection produce no dialog.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow uiw = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                uiw.Owner = System.Windows.Application.Current.MainWindow;
                uiw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                uiw.ShowDialog();
            }
        }

        #endregion

    }
}

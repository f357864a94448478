/*
 * Runs the digital encoder test on the online drive from a wizard window, then reports the outcome
 * and a proposed swap mode. The constructor finds the drive by the name left in the main region's
 * context, sets fixed test parameters, and wires the commands and one background worker. Start
 * launches the worker, which stops motion and runs the library test. It turns the result code into
 * a status message and colour, and builds results on the UI thread when the test returns data.
 * Completion restores the buttons and shows the results. Closing saves them, or an empty list
 * after Cancel, through the drive's config saver.
 */
using CONTLIB;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    public class CheckDigitalEncoderWindowViewModel : ViewModelBase
    {
        #region Variables
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// The online drive this wizard acts on; its WizardWindowOpen flag and WizardCloseCommand
        /// are set in the constructor.
        /// </summary>
        private MotionController _myMC;
        private DataTransformer _dt;

        /// <summary>
        /// Test inputs passed unchanged to the encoder test; getParameters sets them to fixed
        /// values.
        /// </summary>
        private int _i32CurrentUsed;
        private uint _u32MaxTestTime;
        private bool _bStartEnabled;
        private bool _bStopEnabled;
        private bool _bButonsEnabled;
        /// <summary>
        /// Null means not run yet, false means success and true means failure; StatusColor picks
        /// its brush from this.
        /// </summary>
        private bool? _bErrorFound;
        private string _sStatusMessage;
        private SolidColorBrush _baseBrush;
        private SolidColorBrush _successBrush;
        private SolidColorBrush _errorBrush;
        private ObservableCollection<WizardResults> _results;
        private Visibility _resultsVisible;

        /// <summary>
        /// Runs the test off the UI thread, because the library test call only returns when the
        /// test has ended.
        /// </summary>
        private BackgroundWorker _bWorkerSwapMode;
        private RadWindow _window;
        /// <summary>
        /// Set by the worker when the test returned payload data; the completion handler shows
        /// results only when it is true.
        /// </summary>
        private bool _bEnable;
        /// <summary>
        /// Set by OK and cleared by Cancel; OnClose keeps the results only when it is true.
        /// </summary>
        private bool _bApplyValues;
        #endregion


        #region Constructor
        public CheckDigitalEncoderWindowViewModel()
        {
            _mcManager = MCManagerClass.Instance;

            // Get corresponding MC instance
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // The drive name is handed over through the region context; clearing it right after
            // reading means a later reader does not see this name.
            String sRegionName = (String)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = "";
            _myMC = _mcManager.getOnlineMCByName(sRegionName);
            _myMC.WizardWindowOpen = true;

            _dt = new DataTransformer();

            // Get parameters from MC
            getParameters();

            // Results
            ResultsVisible = Visibility.Collapsed;

            // Initialize brushes
            string sBaseColor = "#575859";
            string sSuccessColor = "#0a690b";
            string sErrorColor = "#c90000";
            // Base, success and error brushes that StatusColor chooses between.
            _baseBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom(sBaseColor));
            _successBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom(sSuccessColor));
            _errorBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom(sErrorColor));

            // Status bar
            ErrorFound = null;
            StatusMessage = "Not started";

            // Buttons
            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            // Create background workers
            _bWorkerSwapMode = new BackgroundWorker();
            _bWorkerSwapMode.DoWork += WorkerDoWork;
            _bWorkerSwapMode.WorkerSupportsCancellation = true;
            _bWorkerSwapMode.RunWorkerCompleted += WorkerWorkCompleted;

            // Commands
            StartTimerCommand = new DelegateCommand<object>(OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(OnStopTimer);
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);
            // Lets the drive close the wizard through the Cancel path, so any results are
            // discarded when it closes this way.
            _myMC.WizardCloseCommand = CancelCommand;

            
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Must be set by the owning view before OK or Cancel runs, since both close it.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public int CurrentUsed
        {
            get { return _i32CurrentUsed; }
            set
            {
                _i32CurrentUsed = value;
                // Negative values are clamped, so -5 is stored as 0, and the clamped value is what
                // the test receives.
                if (_i32CurrentUsed < 0) { _i32CurrentUsed = 0; }
                OnPropertyChanged("CurrentUsed");
            }
        }

        public uint MaxTestTime
        {
            get { return _u32MaxTestTime; }
            set
            {
                _u32MaxTestTime = value;
                OnPropertyChanged("MaxTestTime");
            }
        }

        public bool StartEnabled
        {
            get { return _bStartEnabled; }
            set
            {
                _bStartEnabled = value;
                OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");
            }
        }

        /// <summary>
        /// Start and Stop are shown one at a time through these derived visibilities; each enabled
        /// setter raises both notifications.
        /// </summary>
        public Visibility StartButtonVisible
        {
            get
            {
                if (_bStartEnabled)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }

        public bool StopEnabled
        {
            get { return _bStopEnabled; }
            set
            {
                _bStopEnabled = value;
                OnPropertyChanged("StopEnabled");
                OnPropertyChanged("StopButtonVisible");
            }
        }

        public Visibility StopButtonVisible
        {
            get
            {
                if (_bStopEnabled)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }

        public bool ButtonsEnabled
        {
            get { return _bButonsEnabled; }
            set
            {
                _bButonsEnabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
        }

        public bool? ErrorFound
        {
            get { return _bErrorFound; }
            set
            {
                _bErrorFound = value;
                OnPropertyChanged("ErrorFound");
                OnPropertyChanged("StatusColor");
            }
        }

        public string StatusMessage
        {
            get { return _sStatusMessage; }
            set
            {
                _sStatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Recomputed whenever ErrorFound changes, because its setter also raises StatusColor. For
        /// example, after a successful test ErrorFound is false and the success brush is returned.
        /// </summary>
        public SolidColorBrush StatusColor
        {
            get
            {
                if (_bErrorFound == null)
                    return _baseBrush;
                else if (_bErrorFound == false)
                {
                    return _successBrush;
                }
                else if (_bErrorFound == true)
                {
                    return _errorBrush;
                }

                return _baseBrush;
            }
        }

        public ObservableCollection<WizardResults> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        public Visibility ResultsVisible
        {
            get { return _resultsVisible; }
            set
            {
                _resultsVisible = value;
                OnPropertyChanged("ResultsVisible");
            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Start button
        /// </summary>
        public ICommand StartTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Hides old results and swaps Start for Stop. The IsBusy check keeps a second click from
        /// starting another run while one is active.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            // Set buttons
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = Visibility.Collapsed;
            // Launch worker
            if (!_bWorkerSwapMode.IsBusy)
                _bWorkerSwapMode.RunWorkerAsync();
        }

        /// <summary>
        /// Stop button
        /// </summary>
        public ICommand StopTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only signals the library to end the test. Buttons and status are updated later, when the
        /// worker's test call returns; library errors are shown in a dialog.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            try
            {
                cCONTLIBBaseClass.Instance.contlibNET_EncoderTestStop();
            }
            catch(Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Ok button
        /// </summary>
        public ICommand OkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// OnClose reads this flag to decide whether the results are kept.
        /// </summary>
        public void OnOk(object arg)
        {
            _bApplyValues = true;
            Window.Close();
        }

        /// <summary>
        /// Cancel button
        /// </summary>
        public ICommand CancelCommand
        {
            get;
            private set;
        }

        public void OnCancel(object arg)
        {
            _bApplyValues = false;
            Window.Close();
        }

        /// <summary>
        /// Save when closing
        /// </summary>
        public void OnClose()
        {
            // Always saves a collection, never null. It saves an empty one when no test produced
            // results, and empties the existing one when the dialog was not confirmed with OK.
            if (_results == null)
                _results = new ObservableCollection<WizardResults>();
            else if (!_bApplyValues)
                _results.Clear();

            _myMC.ConfigSaver.addSavedObject("DigEncoderWizardResult", _results);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets a current of 10 and a maximum test time of 5000, both passed unchanged to the
        /// encoder test.
        /// </summary>
        private void getParameters()
        {
            try
            {
                CurrentUsed = 10;
                MaxTestTime = 5000;

            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Stop motor
                _myMC.StopMovement();

                // Disable buttons
                EnableButtons(false);
                updateStatusMessage(null, "Running...");
                // The library fills this list with output values; the first entry is read as the
                // proposed swap mode.
                List<_tObjValue> oNewPayload = new List<_tObjValue>();

                // Run test
                cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);
                // Tests encoder E1 with the configured current and time limit, returning only when
                // the test has ended, with a RESULT_ERROR code.
                int i32Result = cCONTLIBBaseClass.Instance.contlibNET_EncoderTest(_myMC.OnlineInfo.NodeID, (byte)ENCODER_INDEX.E1, _i32CurrentUsed, _u32MaxTestTime, oNewPayload);

                // Process results
                String sMessageToShow = "";
                bool bIsError = false;
                // Only NO_ERROR counts as success; a user stop and any unknown code are both
                // reported as errors.
                switch (i32Result)
                {
                    case (int)RESULT_ERROR.WIZARD_USER_STOPPED:
                        sMessageToShow = "Test stopped by user.";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.NO_ERROR:
                        sMessageToShow = "Test finished successfully.";
                        bIsError = false;
                        break;
                            
                    case (int)RESULT_ERROR.WIZARD_ERR_CONNECTION_FAILED:
                        sMessageToShow = "Test Error: Encoder connection failed.";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.INTERNAL_ERROR:
                        sMessageToShow = "Error: Internal error";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.STATUS_TRANSITION_NOT_POSSIBLE:
                        sMessageToShow = "Error: Status transition not possible";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.DRIVER_FAULT:
                        sMessageToShow = "Error: Driver fault";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.NOT_AVAILABLE:
                        sMessageToShow = "Error: Not available";
                        bIsError = true;
                        break;
                    case (int)RESULT_ERROR.MOVE_NOT_DETECTED:
                        sMessageToShow = "Error: Movement not detected";
                        bIsError = true;
                        break;
                    default:
                        sMessageToShow = "Error: Undefined error";
                        bIsError = true;
                        break;
                }

                // Called on the worker thread, so these property notifications are raised from
                // there.
                updateStatusMessage(bIsError, sMessageToShow);

                // Process new payload
                if (oNewPayload.Count != 0)
                {
                    // Reads object 0x2311, subindex 0x00, from the drive as a byte; it is passed
                    // to WizardResults ahead of the proposed value.
                    byte u8Swap = _dt.getNumericValueU8(_myMC.readMCObjectFromNetwork("0x2311", "0x00").Value);

                    // The first payload value is cast to byte without a range check. So 1 gives
                    // Inverted, 257 also becomes 1, and 2 is shown as "Invalid value: 2".
                    byte u8SwapProposed = (byte)oNewPayload.ElementAt(0).i64Value;

                    // Values are OK
                    _bEnable = true;
                    // The collection is built on the UI thread that binds it. It is assigned to
                    // the field, so no Results notification is raised until ShowResults runs.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _results = new ObservableCollection<WizardResults>();
                        _results.Add(new WizardResults(getSwapModeString(u8Swap), getSwapModeString(u8SwapProposed)));
                    }));
                }
                else
                {
                    _bEnable = false;
                    _results = null;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from reading the drive object, ends with an error
                // status; the completion handler still runs afterwards.
                _bEnable = false;
                _results = null;
                updateStatusMessage(true, "Error found during execution");
            }

        }



        /// <summary>
        /// Runs after DoWork whether it succeeded or failed. It restores Start and the buttons on
        /// the UI thread and shows results only when the worker set _bEnable.
        /// </summary>
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                // Change buttons to start
                StopEnabled = false;
                StartEnabled = true;
                EnableButtons(true);

                if (_bEnable)
                {
                    ShowResults();
                }
            }));
        }

        private void updateStatusMessage(bool? bErrorFound, String msg)
        {
            ErrorFound = bErrorFound;
            StatusMessage = msg;
        }

        private void EnableButtons(bool bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        /// <summary>
        /// Maps Standard to 0 and every other text, including Inverted, to 1.
        /// </summary>
        private byte getSwapModeByte(String sSwapMode)
        {
            if (sSwapMode == "Standard")
            {
                return 0;
            }
            else if (sSwapMode == "Inverted")
            {
                return 1;
            }

            return 1;
        }

        /// <summary>
        /// Display mapping: 0 is Standard, 1 is Inverted, and anything else becomes "Invalid value:
        /// " followed by the number.
        /// </summary>
        private String getSwapModeString(byte swap_mode)
        {
            if (swap_mode == 0)
                return "Standard";
            else if (swap_mode == 1)
                return "Inverted";
            else
                return "Invalid value: " + swap_mode;
        }


        /// <summary>
        /// Raises Results here because the worker replaced the field without notifying.
        /// </summary>
        private void ShowResults()
        {
            ResultsVisible = Visibility.Visible;
            OnPropertyChanged("Results");
        }

        public void ShowError(String sHeader, String sMessage)
        {
            // Skipped entirely once the connection to the drive is lost. Otherwise a modal message
            // centred on the main window blocks until it is closed.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow infoInteractionWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                infoInteractionWindow.Owner = Application.Current.MainWindow;
                infoInteractionWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                infoInteractionWindow.ShowDialog();
            }
        }
        #endregion
    }
}

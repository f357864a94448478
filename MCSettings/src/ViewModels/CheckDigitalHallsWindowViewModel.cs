/*
 * Runs the drive's digital Hall-sensor test on a BackgroundWorker and reports the outcome in a
 * dialog. The start command swaps the Start and Stop buttons and launches WorkerDoWork. That
 * method stops motion and calls the CONTLIB test for the controller named in the main region's
 * context. It turns the returned code into a status message and colour, and when measurements come
 * back it pairs the stored polarity and offset with the measured ones. WorkerWorkCompleted then
 * restores the buttons and shows the results. The view must set Window before OK or Cancel runs,
 * and OnClose saves the results to the controller's ConfigSaver, emptied unless OK was chosen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;

using CONTLIB;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;

namespace MCSettings.ViewModels
{
    public class CheckDigitalHallsWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Texts for a polarity byte of 0 and 1; getPolarityFromValue returns an empty string for
        /// any other value.
        /// </summary>
        private const string sCPolarityInverted = "Inverted";
        private const string sCPolarityStandard = "Standard";

        private readonly IRegionManager _regionManager;

        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private DataTransformer _dt;

        /// <summary>
        /// Test parameters passed to the library call; getParameters sets them to 10 and 5000, and
        /// CurrentUsed never holds a negative value.
        /// </summary>
        private int _i32CurrentUsed;
        private uint _u32MaxTestTime;

        /// <summary>
        /// The two Visible properties are derived from the first two flags, and ButtonsEnabled is
        /// false from the start of WorkerDoWork until WorkerWorkCompleted.
        /// </summary>
        private bool _bStartEnabled;
        private bool _bStopEnabled;
        private bool _bButonsEnabled;
        
        /// <summary>
        /// Null means no outcome yet (not started or still running), true means an error and false
        /// means success; StatusColor picks its brush from this.
        /// </summary>
        private bool? _bErrorFound;
        private string _sStatusMessage;
        private SolidColorBrush _baseBrush;
        private SolidColorBrush _successBrush;
        private SolidColorBrush _errorBrush;

        /// <summary>
        /// Stays null until a test returns measurements; after that it holds two rows, polarity
        /// first and offset second.
        /// </summary>
        private ObservableCollection<WizardResults> _results;
        private Visibility _resultsVisible;

        /// <summary>
        /// Cancellation is switched on, but WorkerDoWork never reads CancellationPending, so a run
        /// is stopped through the library instead.
        /// </summary>
        private BackgroundWorker _bWorkerCheckDigitalHalls;

        /// <summary>
        /// Set by the hosting window; OnOk and OnCancel call Close on it, so it must be assigned
        /// before either command runs.
        /// </summary>
        private RadWindow _window;
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        /// <summary>
        /// _bEnable records whether the last run produced measurements and decides whether
        /// WorkerWorkCompleted shows them; _bApplyValues is true only after OK and decides in
        /// OnClose whether the results are kept.
        /// </summary>
        private Boolean _bEnable;
        private Boolean _bApplyValues;

        public CheckDigitalHallsWindowViewModel()
        {
            _mcManager = MCManagerClass.Instance;

            // The main region's context carries the name of the online controller this dialog
            // works on; it is read once and then reset to an empty string.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            string sRegionName = (string)(_regionManager.Regions["MainRegion"].Context);
            _regionManager.Regions["MainRegion"].Context = "";
            _myMC = _mcManager.getOnlineMCByName(sRegionName);

            _myMC.WizardWindowOpen = true;

            _dt = new DataTransformer();

            getParameters();

            this.ResultsVisible = Visibility.Collapsed;

            // Brushes for the three states of ErrorFound: base for null, success for false, error
            // for true.
            _baseBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#575859");
            _successBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0a690b");
            _errorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#c90000");

            ErrorFound = null;
            StatusMessage = "Not started";

            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            // WorkerWorkCompleted re-enables the buttons whatever code the test returned.
            _bWorkerCheckDigitalHalls = new BackgroundWorker();
            _bWorkerCheckDigitalHalls.DoWork += this.WorkerDoWork;
            _bWorkerCheckDigitalHalls.WorkerSupportsCancellation = true;
            _bWorkerCheckDigitalHalls.RunWorkerCompleted += WorkerWorkCompleted;

            this.StartTimerCommand = new DelegateCommand<object>(this.OnStartTimer);
            this.StopTimerCommand = new DelegateCommand<object>(this.OnStopTimer);

            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
        }

        /// <summary>
        /// Negative input is clamped, so setting -5 stores 0 and still notifies the view.
        /// </summary>
        public int CurrentUsed
        {
            get { return _i32CurrentUsed; }
            set
            {
                _i32CurrentUsed = value;
                if (_i32CurrentUsed < 0)
                    _i32CurrentUsed = 0;
                this.OnPropertyChanged("CurrentUsed");
            }
        }

        public uint MaxTestTime
        {
            get { return _u32MaxTestTime; }
            set
            {
                _u32MaxTestTime = value;
                this.OnPropertyChanged("MaxTestTime");
            }
        }

        /// <summary>
        /// Also notifies StartButtonVisible, which is derived from this flag; StopEnabled does the
        /// same for StopButtonVisible.
        /// </summary>
        public bool StartEnabled
        {
            get { return _bStartEnabled; }
            set
            {
                _bStartEnabled = value;
                this.OnPropertyChanged("StartEnabled");
                this.OnPropertyChanged("StartButtonVisible");
            }
        }

        public Visibility StartButtonVisible
        {
            get { return (_bStartEnabled) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool StopEnabled
        {
            get { return _bStopEnabled; }
            set
            {
                _bStopEnabled = value;
                this.OnPropertyChanged("StopEnabled");
                this.OnPropertyChanged("StopButtonVisible");
            }
        }

        public Visibility StopButtonVisible
        {
            get { return (_bStopEnabled) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ButtonsEnabled
        {
            get { return _bButonsEnabled; }
            set
            {
                _bButonsEnabled = value;
                this.OnPropertyChanged("ButtonsEnabled");
            }
        }

        public bool? ErrorFound
        {
            get { return _bErrorFound; }
            set
            {
                _bErrorFound = value;
                this.OnPropertyChanged("ErrorFound");
                this.OnPropertyChanged("StatusColor");
            }
        }

        public string StatusMessage
        {
            get { return _sStatusMessage; }
            set
            {
                _sStatusMessage = value;
                this.OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Computed on each read from ErrorFound, whose setter raises the change for this property.
        /// </summary>
        public SolidColorBrush StatusColor
        {
            get
            {
                if (_bErrorFound == null)
                    return _baseBrush;
                else if ((bool)_bErrorFound == true)
                    return _errorBrush;
                else
                    return _successBrush;
            }
        }

        public ObservableCollection<WizardResults> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                this.OnPropertyChanged("Results");
            }
        }

        public Visibility ResultsVisible
        {
            get { return _resultsVisible; }
            set
            {
                _resultsVisible = value;
                this.OnPropertyChanged("ResultsVisible");
            }
        }

        #region Methods

        #region StartCommand

        public ICommand StartTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Swaps Start for Stop and hides the earlier results first; if the worker is still busy,
        /// no new run starts.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;

            ResultsVisible = Visibility.Collapsed;

            if (!_bWorkerCheckDigitalHalls.IsBusy)
                _bWorkerCheckDigitalHalls.RunWorkerAsync();
        }

        #endregion

        #region StopCommand

        public ICommand StopTimerCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Asks the library to end the running test, and the worker finishes when the test call in
        /// WorkerDoWork returns. A library exception is shown in a message box.
        /// </summary>
        public void OnStopTimer(object arg)
        {
            try
            {
                cCONTLIBBaseClass.Instance.contlibNET_DigitalHallsTestStop();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        #endregion

        #region OKCommand

        public ICommand OkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// OnClose reads this flag to keep the measured rows rather than clear them.
        /// </summary>
        public void OnOk(object arg)
        {
            _bApplyValues = true;
            Window.Close();
        }

        #endregion

        #region CancelCommand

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

        #endregion

        /// <summary>
        /// Saves under a fixed key on every close. It stores an empty collection if no run produced
        /// measurements, the same collection emptied if the dialog was not closed with OK, and the
        /// measured rows otherwise.
        /// </summary>
        public void OnClose()
        {
            if (_results == null)
            {
                _results = new ObservableCollection<WizardResults>();
            }
            else if (!_bApplyValues)
            {
                _results.Clear();
            }

            _myMC.ConfigSaver.addSavedObject("DigHallsWizardResult", _results);
        }

        #endregion

        /// <summary>
        /// Sets the fixed parameters, current 10 and maximum time 5000, used by every run of this
        /// dialog.
        /// </summary>
        private void getParameters()
        {
            try
            {
                CurrentUsed = 10;
                MaxTestTime = 5000;
            }
            catch(Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }

        #region Check Digital Halls Implementation

        /// <summary>
        /// Runs on the worker thread; the status and button changes made here go through the
        /// property setters, so the view follows the test while it runs.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Motion is stopped and the buttons are disabled before the library is initialised
                // for this controller's device.
                _myMC.StopMovement();
                EnableButtons(false);
                updateStatusMessage(null, "Running...");

                // Filled by the test call; an empty list after the call means there is nothing to
                // compare.
                List<_tObjValue> oRes = new List<_tObjValue>();

                cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);
                // Returns a status code that the switch below turns into a message. Only 0 counts
                // as success, and any unlisted code is reported with its number, e.g. -99 gives
                // "Undefined error. Code: -99".
                int error = cCONTLIBBaseClass.Instance.contlibNET_DigitalHallsTest(_myMC.OnlineInfo.NodeID, 4, _i32CurrentUsed, _u32MaxTestTime, oRes);

                string sError = "";
                bool bError = false;
                switch (error)
                {
                    case 1:
                        sError = "Test stopped by user";
                        bError = true;
                        break;
                    case 0:
                        sError = "Test performed successfully";
                        bError = false;
                        break;
                    case -1:
                        sError = "Operation Test Fails";
                        bError = true;
                        break;
                    case -2:
                        sError = "Integration Test Fails";
                        bError = true;
                        break;
                    case -10:
                        sError = "Internal library error";
                        bError = true;
                        break;
                    case -11:
                        sError = "Unable to change State Machine State";
                        bError = true;
                        break;
                    case -13:
                        sError = "Test not available";
                        bError = true;
                        break;
                    case -12:
                        sError = "State Machine in Fault reaction State";
                        bError = true;
                        break;
                    case -14:
                        sError = "FW version does not support wizard";
                        bError = true;
                        break;
                    case -15:
                        sError = "Wrong hall combination detected";
                        bError = true;
                        break;
                    case -16:
                        sError = "Wrong hall sequence detected";
                        bError = true;
                        break;
                    case -17:
                        sError = "Motion not detected";
                        bError = true;
                        break;
                    default:
                        sError = "Undefined error. Code: " + error;
                        bError = true;
                        break;
                }
                updateStatusMessage(bError, sError);


                // Rows are built whenever measurements came back, even after an error code. Index
                // 0 holds the polarity and index 1 the offset, so at least two entries are
                // assumed.
                if (oRes.Count != 0)
                {
                    string sOldDHPolarity = "";
                    // The stored value is read from the controller's object list; if the object is
                    // absent, the old column stays empty.
                    MCObject oDHOldPolarity = _myMC.getObjectByIndex("0x2321", "0x01");
                    if (oDHOldPolarity != null)
                    {
                        byte dhOldPolarity = _dt.getNumericValueU8(oDHOldPolarity.Value);
                        sOldDHPolarity = getPolarityFromValue(dhOldPolarity);
                    }
                    // The (byte) cast keeps only the low 8 bits of the 64-bit value before it is
                    // mapped to a polarity text.
                    string sCalDHPolarity = getPolarityFromValue((byte)oRes[0].i64Value);
                    WizardResults polarity = new WizardResults(sOldDHPolarity, sCalDHPolarity);


                    string sOldOffset = "";
                    MCObject oAnHallsOldOffset = _myMC.getObjectByIndex("0x2321", "0x03");
                    if (oAnHallsOldOffset != null)
                    {
                        byte anhallsOldDet = _dt.getNumericValueU8(oAnHallsOldOffset.Value);
                        sOldOffset = getOffsetFromValue(anhallsOldDet);
                    }
                    string sCalOffset = getOffsetFromValue((byte)oRes[1].i64Value);
                    WizardResults offset = new WizardResults(sOldOffset, sCalOffset);

                    _bEnable = true;

                    // The collection is replaced on the UI thread because the view binds to it; no
                    // change is raised here, and ShowResults raises it after completion.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(()  =>
                        {
                            _results = new ObservableCollection<WizardResults>();
                            _results.Add(polarity);
                            _results.Add(offset);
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
                // Any exception, whether from the library, the object lookups or the result
                // indexing, ends as this generic error status.
                _bEnable = false;
                _results = null;
                updateStatusMessage(true, "Error found during execution");
            }
        }

        private string getPolarityFromValue(byte dh_polarity)
        {
            switch (dh_polarity)
            {
                case 0:
                    return sCPolarityInverted;
                case 1:
                    return sCPolarityStandard;
            }

            return "";
        }

        /// <summary>
        /// Reduces values above 6 in steps of 6 until they are at most 6, then multiplies by 60: 8
        /// becomes 2 and gives 120º, 3 gives 180º, and 0 gives 0º.
        /// </summary>
        private string getOffsetFromValue(byte value)
        {

            while (value > 6)
                value -= 6;

            int offset = value * 60;
            return offset.ToString() + "º";
        }

        /// <summary>
        /// Restores Start and the buttons after every run, then shows the results only if this run
        /// produced measurements.
        /// </summary>
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(()  =>
                {
                    StopEnabled = false;
                    StartEnabled = true;
                    EnableButtons(true);
                    
                    if (_bEnable)
                        ShowResults();
                }));
        }

        #endregion

        #region Common private functions

        /// <summary>
        /// Sets the outcome before the message; a null outcome keeps the base brush, as used for
        /// the running state.
        /// </summary>
        private void updateStatusMessage(bool? bErrorFound, string msg)
        {
            ErrorFound = bErrorFound;
            StatusMessage = msg;
        }

        private void EnableButtons(Boolean bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        /// <summary>
        /// Raises Results because WorkerDoWork replaced the collection through the field without
        /// notifying.
        /// </summary>
        private void ShowResults()
        {
            this.ResultsVisible = Visibility.Visible;
            this.OnPropertyChanged("Results");
        }

        /// <summary>
        /// Shows a modal message centred on the main window, and shows nothing once the
        /// controller's connection is lost.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow dlgMessageWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                dlgMessageWindow.Owner = (Application.Current.MainWindow);
                dlgMessageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dlgMessageWindow.ShowDialog();
            }
        }

        #endregion

    }
}

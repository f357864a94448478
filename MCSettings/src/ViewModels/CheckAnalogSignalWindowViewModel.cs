/*
 * Reads a motor phase resistance from an online motion controller and shows it next to a fixed
 * maximum prove time, then runs a timed background pass whose start and stop state and status text
 * are exposed for binding. The constructor takes the controller name from the main region's
 * Context, clears it, looks up the controller, reads the parameters, sets the initial state and
 * wires the worker and commands. Starting disables Start, enables Stop, hides results and runs the
 * worker. When the worker ends, the completion handler resets the buttons on the UI thread. Window
 * must be assigned before Ok or Cancel is used, since both close it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows.Threading;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;

using MCSettings.Models;
using MCManager.Models;
using MCManager.Views;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Each settable property raises OnPropertyChanged with its own name. StartEnabled and
    /// StopEnabled also raise their visibility property, because those getters read them.
    /// </summary>
    public class CheckAnalogSignalWindowViewModel : ViewModelBase
    {
        #region Fields

        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// Set once in the constructor by name lookup; getParameters and ShowError both read from
        /// it.
        /// </summary>
        private MotionController _myMC = null;
        /// <summary>
        /// Converts raw object values into numbers for display, as used in getParameters.
        /// </summary>
        private DataTransformer _dt = null;
        private string _resistance;
        private string _proveTime;
        private bool _startEnabled;
        private bool _stopEnabled;
        private string _statusMessage;
        private ObservableCollection<WizardResults> _results;
        private System.Windows.Visibility _resultsVisible;

        /// <summary>
        /// One worker is reused for every run; the IsBusy check in OnStartTimer keeps two runs from
        /// overlapping.
        /// </summary>
        private BackgroundWorker _bWorkerSwapMode = new BackgroundWorker();
        /// <summary>
        /// Assigned by the code that opens the dialog; OnOk and OnCancel close it.
        /// </summary>
        private RadWindow _window;
        private bool _bEnable;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CheckAnalogSignalWindowViewModel class.
        /// </summary>
        public CheckAnalogSignalWindowViewModel()
        {
            // Access MotionController
            _mcManager = MCManagerClass.Instance;
            // MainRegion's Context must already hold the controller name as a string when this
            // view model is created, or the cast below fails.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // get name of controller from region manager
            string driveName = (string)_regionManager.Regions["MainRegion"].Context;
            // clear region -> put back connect drive page
            _regionManager.Regions["MainRegion"].Context = "";

            // Must run before getParameters, which reads object 0x2701 subindex 0x01 from this
            // controller.
            _myMC = _mcManager.getOnlineMCByName(driveName);

            _dt = new DataTransformer();
            // Called from the constructor, so a read failure opens an error dialog before the
            // window's state is set.
            this.getParameters();
            ResultsVisible = System.Windows.Visibility.Collapsed;
            StatusMessage = "Not started";
            StartEnabled = true;
            StopEnabled = false;

            //----------------------------------------------------------
            // background worker for writing
            //----------------------------------------------------------
            _bWorkerSwapMode.DoWork += new DoWorkEventHandler(WorkerDoWork);
            // BackgroundWorker.CancelAsync throws InvalidOperationException unless this is true,
            // so OnStopTimer depends on it.
            _bWorkerSwapMode.WorkerSupportsCancellation = true;
            // Raised after DoWork returns, whether it finished normally or was cancelled.
            _bWorkerSwapMode.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerWorkCompleted);

            //create new DelegateCommand
            this.StartTimerCommand = new DelegateCommand<object>(this.OnStartTimer);
            this.StopTimerCommand = new DelegateCommand<object>(this.OnStopTimer);

            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
        }

        #endregion // Constructors

        #region Properties
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public string MotorResistance
        {
            get { return _resistance; }
            set
            {
                _resistance = value;
                this.OnPropertyChanged("MotorResistance");
            }
        }
        public string MaxProveTime
        {
            get { return _proveTime; }
            set
            {
                _proveTime = value;
                this.OnPropertyChanged("MaxProveTime");
            }
        }

        public bool StartEnabled
        {
            get { return _startEnabled; }
            set
            {
                _startEnabled = value;
                this.OnPropertyChanged("StartEnabled");
                // StartButtonVisible is computed from StartEnabled, so bindings to it are told to
                // re-read too.
                this.OnPropertyChanged("StartButtonVisible");
            }
        }
        public System.Windows.Visibility StartButtonVisible
        {
            get
            {
                if (this.StartEnabled == true)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        public bool StopEnabled
        {
            get { return _stopEnabled; }
            set
            {
                _stopEnabled = value;
                this.OnPropertyChanged("StopEnabled");
                this.OnPropertyChanged("StopButtonVisible");
            }
        }
        public System.Windows.Visibility StopButtonVisible
        {
            get
            {
                if (this.StopEnabled == true)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                this.OnPropertyChanged("StatusMessage");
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
        public System.Windows.Visibility ResultsVisible
        {
            get { return _resultsVisible; }
            set
            {
                this._resultsVisible = value;
                this.OnPropertyChanged("ResultsVisible");
            }
        }

        #endregion //Properties

        #region Commands

        public ICommand StartTimerCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Flips the buttons before starting, so Stop is available while the worker runs.
        /// </summary>
        public void OnStartTimer(object arg)
        {
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = System.Windows.Visibility.Collapsed;
            // If a run is still in progress, the button states change but no second run starts.
            if (!_bWorkerSwapMode.IsBusy)
            {
                _bWorkerSwapMode.RunWorkerAsync();
            }
        }
        public ICommand StopTimerCommand
        {
            get;
            private set;
        }
        public void OnStopTimer(object arg)
        {
            // The constructor sets this flag to true, so a stop request always reaches
            // CancelAsync, which only sets CancellationPending on the worker.
            if (_bWorkerSwapMode.WorkerSupportsCancellation == true)
            {
                _bWorkerSwapMode.CancelAsync();
            }
        }
        public ICommand OkCommand
        {
            get;
            private set;
        }
        public void OnOk(object arg)
        {
            // Window must be set first; if it is null, this throws NullReferenceException.
            this.Window.Close();
        }

        public ICommand CancelCommand
        {
            get;
            private set;
        }
        public void OnCancel(object arg)
        {
            //Discard data in page and close window
            this.Window.Close();
        }

        #endregion //Commands

        #region Methods

        /// <summary>
        /// request for parameters from the drive
        /// </summary>
        private void getParameters()
        {
            // Any exception from the lookup or the conversion is caught here and shown as a
            // dialog, leaving MotorResistance at its previous value.
            try
            {
                //client
                MaxProveTime = "25000";
                //drive
                MCObject phaseResistanceObj = _myMC.getObjectByIndex("0x2701", "0x01");
                // The 16-bit numeric value becomes the display string; for example, a value of 120
                // shows as "120".
                MotorResistance = (_dt.getNumericValue16(phaseResistanceObj.Value)).ToString();
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }

        /// <summary>
        /// Worker function for writing and reading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, not the UI thread.
            try
            {
                updateStatusMessage("Running...");
                // A fixed blocking wait of 4000 ms, so each run takes about four seconds.
                System.Threading.Thread.Sleep(4000);
            }
            catch (Exception)
            {
                updateStatusMessage("Error found during execution");
            }
        }

        /// <summary>
        /// Worker has been finished, displays data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The status text is set before the dispatcher call, so it changes ahead of the button
            // states.
            updateStatusMessage("Test completed");
            // Dispatcher.Invoke blocks until the delegate has run on the UI thread. Re-enabling
            // Start lets another run begin.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate ()
            {
                StopEnabled = false;
                StartEnabled = true;
                // Results are shown only when _bEnable is true.
                if (_bEnable == true)
                {
                    showResults();
                }
            }));
        }

        /// <summary>
        /// update statusbar
        /// </summary>
        /// <param name="msg"></param>
        private void updateStatusMessage(string msg)
        {
            //update status text on interface
            StatusMessage = msg;
        }

        /// <summary>
        /// Displays swap mode
        /// </summary>
        /// <param name="swap_mode"></param>
        /// <returns></returns>
        private string getSwapModeString(byte swap_mode)
        {
            // Maps 0 to "Standard" and 1 to "Inverted"; any other byte is echoed, so 7 gives
            // "Invalid value: 7".
            if (swap_mode == 0)
            {
                return "Standard";
            }
            else if (swap_mode == 1)
            {
                return "Inverted";
            }
            else
            {
                return "Invalid value: " + swap_mode;
            }
        }

        private void showResults()
        {
            //show result to operator
            ResultsVisible = System.Windows.Visibility.Visible;
            // Raises Results even when the collection instance is unchanged, so bound lists
            // re-read it.
            this.OnPropertyChanged("Results");
        }
        /// <summary>
        /// Show a window containg the error to the user
        /// </summary>
        /// <param name="sHeader"></param>
        /// <param name="sMessage"></param>
        public void ShowError(string sHeader, string sMessage)
        {
            // When ConnectionLost is true, the error is dropped silently and no dialog appears.
            if (_myMC.ConnectionLost == false) //only show error if connection was not lost - avoid popup of error when drive disconnected
            {
                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // ShowDialog blocks the calling thread until the user closes the error window.
                window.ShowDialog();
            }
        }
        #endregion //Methods
    }
}

namespace MCSettings.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CONTLIB;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.ServiceLocation;
    using MCManager.Models;
    using MCSettings.Views;
    using Telerik.Windows.Controls;

    /// <summary>
    /// View Model for the running current calculation and motor phases test
    /// </summary>
    public class CheckMotorPhasesWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Instance of IRegionManager, to deal with regions in the GUI
        /// </summary>
        private readonly IRegionManager _regionManager;

        // Private variables
        #region Private variables

        /// <summary>
        /// Instance of the MCManager
        /// </summary>
        private MCManagerClass _mcManager;

        /// <summary>
        /// Instance of the online motion controller named in the main region context
        /// This is the motion controller that CONTLIB will use for the execution
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Instance of the DataTransformer class
        /// </summary>
        DataTransformer _dt;

        /// <summary>
        /// Tells if the MaxCurrent Calculation process was successful or not
        /// </summary>
        private bool bMaxCurrentSuccess = false;

        /// <summary>
        /// Current level variable
        /// </summary>
        private int _i32CurrentLevel;

        /// <summary>
        /// Maximum current limit
        /// </summary>
        private int _i32MaxCurrentLevel;

        /// <summary>
        /// Minimum current limit
        /// </summary>
        private int _i32MinCurrentLevel;

        /// <summary>
        /// Buttons Enabled
        /// </summary>
        private bool _buttonsEnabled;

        /// <summary>
        /// Start Button Enabled
        /// </summary>
        private bool _startEnabled;

        /// <summary>
        /// Status message from each state
        /// </summary>
        private string _statusMessage;

        /// <summary>
        /// To execute the CalculateMaxCurrent method in a different thread
        /// </summary>
        private BackgroundWorker _bWorkerCalcMaxCurrent;

        /// <summary>
        /// To execute the CheckMotorPhases method in a different thread
        /// </summary>
        private BackgroundWorker _bWorkerCheckPhases;

        /// <summary>
        /// Window
        /// </summary>
        private RadWindow _window;
        #endregion

        // Constructor and Destructors
        #region Constructor and Destructors

        /// <summary>
        /// Initializes a new instance of the CheckMotorPhasesWindowViewModel class.
        /// </summary>
        public CheckMotorPhasesWindowViewModel()
        {
            this._mcManager = MCManagerClass.Instance;

            // Get region manager
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            string MCName = (string)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = ""; // reset the context

            this._myMC = this._mcManager.getOnlineMCByName(MCName);
            this._dt = new DataTransformer();

            CurrentLevel = 50;
            MinCurrentLevel = 0;
            MaxCurrentLevel = 100;
            StatusMessage = "Not started";
            ButtonsEnabled = true;
            StartEnabled = false;

            this._bWorkerCalcMaxCurrent = new BackgroundWorker();
            this._bWorkerCalcMaxCurrent.DoWork += new DoWorkEventHandler(WorkerCalcMaxCurrentDoWork);
            this._bWorkerCalcMaxCurrent.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCalcMaxCurrentWorkCompleted);

            this._bWorkerCheckPhases = new BackgroundWorker();
            this._bWorkerCheckPhases.DoWork += new DoWorkEventHandler(WorkerCheckPhasesDoWork);
            this._bWorkerCheckPhases.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCheckPhasesWorkCompleted);

            this.CalculateMaxCurrentCommand = new DelegateCommand<object>(this.OnCalculateMaxCurrent);
            this.CheckPhasesCommand = new DelegateCommand<object>(this.OnCheckPhases);
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
        }
        #endregion

        // Public properties
        #region Public properties

        /// <summary>
        /// Window
        /// </summary>
        public RadWindow Window
        {
            get { return this._window; }

            set { this._window = value; }
        }

        /// <summary>
        /// Get or sets the current level variable
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                return this._i32CurrentLevel;
            }

            set
            {
                this._i32CurrentLevel = value;
                this.OnPropertyChanged("CurrentLevel");
            }
        }

        /// <summary>
        /// Get or sets the Max Current level
        /// </summary>
        public int MaxCurrentLevel
        {
            get
            {
                return this._i32MaxCurrentLevel;
            }

            set
            {
                this._i32MaxCurrentLevel = value;
                this.OnPropertyChanged("MaxCurrentLevel");
            }
        }

        /// <summary>
        /// Get or sets the Min Current level
        /// </summary>
        public int MinCurrentLevel
        {
            get
            {
                return this._i32MinCurrentLevel;
            }

            set
            {
                this._i32MinCurrentLevel = value;
                this.OnPropertyChanged("MinCurrentLevel");
            }
        }

        /// <summary>
        /// Get or sets the Start Enabled
        /// </summary>
        public bool StartEnabled
        {
            get
            {
                return this._startEnabled;
            }

            set
            {
                this._startEnabled = value;
                this.OnPropertyChanged("StartEnabled");
            }
        }

        /// <summary>
        /// Get or sets the Buttons Enabled
        /// </summary>
        public bool ButtonsEnabled
        {
            get
            {
                return this._buttonsEnabled;
            }

            set
            {
                this._buttonsEnabled = value;
                this.OnPropertyChanged("ButtonsEnabled");
            }
        }

        /// <summary>
        /// Get or sets the Status Message
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return this._statusMessage;
            }

            set
            {
                this._statusMessage = value;
                this.OnPropertyChanged("StatusMessage");
            }
        }
        #endregion

        // Public commands, to be executed from the view
        #region Public commands

        /// <summary>
        /// Gets an ICommand to calculate the maximum current
        /// </summary>
        public ICommand CalculateMaxCurrentCommand { get; private set; }

        /// <summary>
        /// Method executed from the view when user press the Start CalculateMaxCurrentCommand
        /// </summary>
        /// <param name="arg">Parameter received from the view</param>
        public void OnCalculateMaxCurrent(object arg)
        {
            this.bMaxCurrentSuccess = false;

            this.ButtonsEnabled = false;
            this.StartEnabled = false;

            if (!_bWorkerCalcMaxCurrent.IsBusy)
            {
                _bWorkerCalcMaxCurrent.RunWorkerAsync();
            }
        }

        /// <summary>
        /// CalculateMaxCurrent method in the background
        /// </summary>
        /// <param name="sender">Sender of the method</param>
        /// <param name="e">Event arguments</param>
        private void WorkerCalcMaxCurrentDoWork(object sender, DoWorkEventArgs e)
        {
            int iRet = -1;
            double dPhaseResistance;

            try
            {
                updateStatusMessage("Calculating Max Current...");
                dPhaseResistance = 0;
                MCObject phaseResistanceObj;
                MCObjectIOResult oRes;

                phaseResistanceObj = _myMC.getObjectByIndex("0x2701", "0x01");
                oRes = _myMC.readMCObjectFromNetworkConfirmed(phaseResistanceObj);
                dPhaseResistance = this._dt.getNumericValueU16(oRes.Object.Value);

                if (CONTLIB.cCONTLIBBaseClass.Instance.lstContlibInit.ContainsKey(_myMC.OnlineInfo.Port))
                {
                    CONTLIB.cCONTLIBBaseClass.Instance.lstContlibInit.Remove(_myMC.OnlineInfo.Port);
                }

                CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Init(this._myMC.OnlineInfo.Device.Instance);

                double dMaxDuty = 0;
                iRet = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_CalculateMaxDuty(this._myMC.OnlineInfo.NodeID, ref dPhaseResistance, out dMaxDuty);

                if (iRet != 0)
                {
                    throw new Exception();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
                    {
                        MaxCurrentLevel = (int)dMaxDuty;
                        if (CurrentLevel > MaxCurrentLevel)
                        {
                            CurrentLevel = MaxCurrentLevel;
                        }

                        this.bMaxCurrentSuccess = true;
                    });                    
                    updateStatusMessage("Success");
                }

            }
            catch (Exception)
            {
                updateStatusMessage("Error found during execution");
            }
        }

        /// <summary>
        /// CalculateMaxCurrent worker completed
        /// </summary>
        /// <param name="sender">Sender of the method</param>
        /// <param name="e">Event arguments</param>
        private void WorkerCalcMaxCurrentWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                this.ButtonsEnabled = true;
                if (bMaxCurrentSuccess)
                {
                    this.StartEnabled = true;
                }
            });
        }

        /// <summary>
        /// Gets an ICommand to check the motor phases
        /// </summary>
        public ICommand CheckPhasesCommand { get; private set; }

        /// <summary>
        /// Method executed from the view when user press the Start CheckPhasesCommand
        /// </summary>
        /// <param name="arg">Parameter received from the view</param>
        public void OnCheckPhases(object arg)
        {
            this.ButtonsEnabled = false;
            this.StartEnabled = false;

            if (!_bWorkerCheckPhases.IsBusy)
            {
                _bWorkerCheckPhases.RunWorkerAsync();
            }
        }

        /// <summary>
        /// CheckPhases method in the background
        /// </summary>
        /// <param name="sender">Sender of the method</param>
        /// <param name="e">Event arguments</param>
        private void WorkerCheckPhasesDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                updateStatusMessage("Running...");

                uint ui32DetectionTime = 5000;

                CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Init(this._myMC.OnlineInfo.Device.Instance);
                int iRet = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_PhaseDetection(this._myMC.OnlineInfo.NodeID, ui32DetectionTime, _i32CurrentLevel);
                string sRes = "";

                switch (iRet)
                {
                    case 0:	// Solved
                        {
                            sRes = "Phases connection is correct";
                            break;
                        }
                    case -1:	// Not correctly connected
                        {
                            sRes = "Phases bad connection";
                            break;
                        }
                    case -2:	// Phase A not detected
                        {
                            sRes = "Phase A not detected";
                            break;
                        }
                    case -3:	// Phase B not detected
                        {
                            sRes = "Phase B not detected";
                            break;
                        }
                    case -4:	// Phase C not detected
                        {
                            sRes = "Phase C not detected";
                            break;
                        }
                    case -10:	// Error: Internal library error
                        {
                            sRes = "Internal library error";
                            break;
                        }
                    case -11:	// Error: Unable to change State Machine State
                        {
                            sRes = "Unable to change State Machine State";
                            break;
                        }
                    case -12:	// Error: State Machine in Fault reaction State
                        {
                            sRes = "State Machine in Fault reaction State";
                            break;
                        }
                    default:    // Undefined error
                        {
                            sRes = "Undefined error";
                            break;
                        }
                }
                updateStatusMessage("Result: " + sRes);
            }
            catch (Exception)
            {
                updateStatusMessage("Error found during execution");
            }
        }

        /// <summary>
        /// CheckPhases worker completed
        /// </summary>
        /// <param name="sender">Sender of the method</param>
        /// <param name="e">Event arguments</param>
        private void WorkerCheckPhasesWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                this.ButtonsEnabled = true;
                this.StartEnabled = true;
            });
        }

        /// <summary>
        /// Gets an ICommand to close the window
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Method executed from the view when user press the Ok Command
        /// </summary>
        /// <param name="arg">Parameter received from the view</param>
        public void OnOk(object arg)
        {
            this.Window.Close();
        }
        #endregion

        // Private methods
        #region Private methods

        /// <summary>
        /// Updates the value in the status message
        /// </summary>
        /// <param name="msg">Message to update</param>
        private void updateStatusMessage(string msg)
        {
            this.StatusMessage = msg;
        }
        #endregion
    }
}

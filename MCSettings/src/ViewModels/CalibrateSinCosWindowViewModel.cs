/*
 * Runs one sine/cosine calibration on the online controller whose name is passed through the main
 * region's context, and exposes the run's state for a dialog to bind to. Start resets the chart
 * collections and starts a background worker. The worker attaches status, sample and parameter
 * handlers to the device test object, writes the duration and voltage settings, then waits in Run
 * while the handlers push data onto the UI dispatcher. When Run returns, the worker builds
 * tolerance rings and old-versus-proposed rows, and the completion handler re-enables Start and
 * shows the rows. Closing stops the test and saves the rows, which are emptied unless OK was
 * chosen.
 */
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
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCSettings.ViewModels
{
    public class CalibrateSinCosWindowViewModel : ViewModelBase
    {
        private const uint TEST_STATUS_FACILITY_MASK = 0xF0000000;

        /// <summary>
        /// Status codes that arrive through the test's status event. The worker's switch matches
        /// them exactly, so any other code, including a bare facility value, is shown as an unknown
        /// state in the error color.
        /// </summary>
        private const uint FACILITY_GENERIC_TEST_STATUS = 0x10000000;
        private const uint TEST_STATUS_PREPARING = 0x10000001;

        private const uint FACILITY_SINCOS_CALIBRATION_TEST_STATUS = 0x20000000;
        private const uint SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA = 0x20000001;
        private const uint SINCOS_CALIBRATION_TEST_STATUS_PROCESSING_SENSOR_DATA = 0x20000002;
        private const uint SINCOS_CALIBRATION_TEST_STATUS_VERIFYING_CALCULATED_VALUES = 0x20000003;

        #region Fields

        private readonly IRegionManager _regionManager;

        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private DataTransformer _dt;
        /// <summary>
        /// Start and Stop are toggled as a pair: one is true while the other is false, and each
        /// also drives the matching button's visibility.
        /// </summary>
        private bool _bStartEnabled;
        private bool _bStopEnabled;
        private bool _bButonsEnabled;

        /// <summary>
        /// Three states: null means neutral or in progress, true means failure and false means
        /// success; StatusColor maps each to one of the three brushes.
        /// </summary>
        private bool? _bErrorFound;
        private string _sStatusMessage;
        private SolidColorBrush _baseBrush;
        private SolidColorBrush _successBrush;
        private SolidColorBrush _errorBrush;

        private System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Rows of old value, proposed value and object name. The worker fills them after a run;
        /// OnClose saves them, or saves an empty collection when the dialog is cancelled.
        /// </summary>
        private ObservableCollection<WizardResults> _results;
        private Visibility _resultsVisible;

        /// <summary>
        /// Runs the blocking calibration off the UI thread. IsBusy in OnStartTimer keeps a second
        /// run from starting while one is active.
        /// </summary>
        private BackgroundWorker _bWorkerAutoCalibrateSinCos;
        private RadWindow _window;
        /// <summary>
        /// Set to true only when the device proposed exactly four objects and the result rows were
        /// built; set to false when the run throws. The completion handler shows the results only
        /// when it is true.
        /// </summary>
        private bool _bEnable;

        /// <summary>
        /// Raw curve points computed here. The Paint methods copy them into the chart collections
        /// that are bound to the view.
        /// </summary>
        private ObservableCollection<SinCosValue> _idealSinCosValues;
        private ObservableCollection<SinCosValue> _outterSinCosToleranceValues;
        private ObservableCollection<SinCosValue> _innerSinCosToleranceValues;

        private RadObservableCollection<SinCosChartValue> _sinCosChartValues;
        /// <summary>
        /// Samples collected since the last flush to the chart. The data handler adds to it, and it
        /// is copied to SinCosChartValues in batches so the bound chart is not redrawn for every
        /// sample.
        /// </summary>
        private RadObservableCollection<SinCosChartValue> _sinCosChartValuesToAdd;
        private RadObservableCollection<SinCosChartValue> _idealSinCosChartValues;
        private RadObservableCollection<SinCosChartValue> _outterSinCosToleranceChartValues;
        private RadObservableCollection<SinCosChartValue> _innerSinCosToleranceChartValues;
        private RadObservableCollection<SinCosChartValue> _theoreticalSinCosToleranceChartValues;

        private COMMNETAPI.cCOMMNETAPISinCosCalibrationTest _sinCosCalibrationTest;

        /// <summary>
        /// Kept from the ideal-parameters event so the tolerance rings can be built after Run
        /// returns. If that event never fired, both stay at their earlier values, which are zero on
        /// the first run.
        /// </summary>
        private double _dIdealAmplitude;
        private double _dIdealOffset;

        /// <summary>
        /// Set by OnOk or OnCancel just before the window closes. OnClose reads it to decide
        /// whether the result rows are kept.
        /// </summary>
        private bool _bApplyValues;
        #endregion

        #region Constructor

        public CalibrateSinCosWindowViewModel()
        {
            // The main region's context carries the controller name only once. It is read and then
            // blanked, so a later reader gets an empty string instead of a stale name.
            _mcManager = MCManagerClass.Instance;

            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            string mcName = (string)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = "";

            _myMC = _mcManager.getOnlineMCByName(mcName);
            _myMC.WizardWindowOpen = true;

            // _myMC must be resolved first, because the test object is found through its device,
            // first channel and node ID. All later settings and handlers use this instance.
            _sinCosCalibrationTest = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cSinCosCalibrationTest;

            _dt = new DataTransformer();

            // Raises change notifications for the duration and voltage range properties. Their
            // getters read the test object directly, so any binding reads the device's current
            // values.
            getParameters();

            ResultsVisible = Visibility.Collapsed;

            _baseBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#575859");
            _successBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0a690b");
            _errorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#c90000");

            ErrorFound = null;
            StatusMessage = "Not started";

            StartEnabled = true;
            StopEnabled = false;
            ButtonsEnabled = true;

            _bWorkerAutoCalibrateSinCos = new BackgroundWorker();
            _bWorkerAutoCalibrateSinCos.DoWork += new DoWorkEventHandler(AutoCalibrateSinCosWorkerDoWork);
            _bWorkerAutoCalibrateSinCos.WorkerSupportsCancellation = true;
            _bWorkerAutoCalibrateSinCos.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoCalibrateSinCosWorkerWorkCompleted);

            _stopwatch = new Stopwatch();

            StartTimerCommand = new DelegateCommand<object>(this.OnStartTimer);
            StopTimerCommand = new DelegateCommand<object>(this.OnStopTimer);
            OkCommand = new DelegateCommand<object>(this.OnOk);
            CancelCommand = new DelegateCommand<object>(this.OnCancel);

            // The controller's own wizard-close path runs Cancel, so closing that way clears
            // _bApplyValues and discards the results.
            _myMC.WizardCloseCommand = CancelCommand;

            _sinCosChartValuesToAdd = new RadObservableCollection<SinCosChartValue>();
        }
        #endregion

        #region Properties
        public RadWindow Window
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }

        public bool StartEnabled
        {
            get
            {
                return _bStartEnabled;
            }

            set
            {
                _bStartEnabled = value;
                OnPropertyChanged("StartEnabled");
                OnPropertyChanged("StartButtonVisible");
            }
        }

        public Brush LegendBackground
        {
            get
            {
                // A new semi-transparent brush is built on every read, from the configured scope
                // background color with 70% opacity.
                return new SolidColorBrush
                {
                    Opacity = 0.7,
                    Color = (Color)ConfigParametersManager.Instance.GetValue("scope_background_color")
                };
            }
        }

        public Visibility StartButtonVisible
        {
            get
            {
                if (_bStartEnabled) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public bool StopEnabled
        {
            get
            {
                return _bStopEnabled;
            }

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
                if (_bStopEnabled) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public bool ButtonsEnabled
        {
            get
            {
                return _bButonsEnabled;
            }

            set
            {
                _bButonsEnabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
        }

        public bool? ErrorFound
        {
            get
            {
                return _bErrorFound;
            }

            set
            {
                _bErrorFound = value;
                OnPropertyChanged("ErrorFound");
                OnPropertyChanged("StatusColor");
            }
        }

        public string StatusMessage
        {
            get
            {
                return _sStatusMessage;
            }

            set
            {
                _sStatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public SolidColorBrush StatusColor
        {
            get
            {
                // Compares with true and false explicitly so that null falls through to the
                // neutral brush.
                if (_bErrorFound == true) return _errorBrush;
                if (_bErrorFound == false) return _successBrush;
                return _baseBrush;
            }
        }

        public ObservableCollection<WizardResults> Results
        {
            get
            {
                return _results;
            }

            set
            {
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        public Visibility ResultsVisible
        {
            get
            {
                return _resultsVisible;
            }

            set
            {
                _resultsVisible = value;
                OnPropertyChanged("ResultsVisible");
                // IsApplyButtonEnabled is derived from this value, so its change is raised here as
                // well; Apply is enabled only while the results are shown.
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }

        public bool IsApplyButtonEnabled
        {
            get
            {
                if (_resultsVisible == Visibility.Visible)
                    return true;

                return false;
            }
        }

        public RadObservableCollection<SinCosChartValue> SinCosChartValues
        {
            get
            {
                return _sinCosChartValues;
            }

            set
            {
                _sinCosChartValues = value;
                OnPropertyChanged("SinCosChartValues");
            }
        }

        public RadObservableCollection<SinCosChartValue> IdealSinCosChartValues
        {
            get
            {
                return _idealSinCosChartValues;
            }

            set
            {
                _idealSinCosChartValues = value;
                OnPropertyChanged("IdealSinCosChartValues");
            }
        }

        public RadObservableCollection<SinCosChartValue> OutterSinCosToleranceChartValues
        {
            get
            {
                return _outterSinCosToleranceChartValues;
            }

            set
            {
                _outterSinCosToleranceChartValues = value;
                OnPropertyChanged("OutterSinCosToleranceChartValues");
            }
        }

        public RadObservableCollection<SinCosChartValue> InnerSinCosToleranceChartValues
        {
            get
            {
                return _innerSinCosToleranceChartValues;
            }

            set
            {
                _innerSinCosToleranceChartValues = value;
                OnPropertyChanged("InnerSinCosToleranceChartValues");
            }
        }

        public RadObservableCollection<SinCosChartValue> TheoreticalSinCosToleranceChartValues
        {
            get
            {
                return _theoreticalSinCosToleranceChartValues;
            }

            set
            {
                _theoreticalSinCosToleranceChartValues = value;
                OnPropertyChanged("TheoreticalSinCosToleranceChartValues");
            }
        }

        public uint TestDuration
        {
            get
            {
                // The value lives on the test object rather than in a field, so every read returns
                // the current device value.
                return _sinCosCalibrationTest.GetTestDuration();
            }
            set
            {
                // A value the test rejects is ignored. The following change notification makes
                // bindings read the getter again, so the view shows the value the test still
                // holds.
                try
                {
                    _sinCosCalibrationTest.SetTestDuration(value);
                }
                catch { };
                OnPropertyChanged("TestDuration");
            }
        }

        public uint MinTestDuration
        {
            get { return _sinCosCalibrationTest.u32MinTestDuration; }
        }

        public uint MaxTestDuration
        {
            get { return _sinCosCalibrationTest.u32MaxTestDuration; }
        }

        public byte RatedCurrentPercentageUsed
        {
            get
            {
                // This property reads and writes the test's rated-voltage percentage setting. Its
                // limits come from the test's u8 minimum and maximum fields.
                return _sinCosCalibrationTest.GetRatedVoltagePercentageUsed();
            }
            set
            {
                try
                {
                    _sinCosCalibrationTest.SetRatedVoltagePercentageUsed(value);
                }
                catch { };
                OnPropertyChanged("RatedCurrentPercentageUsed");
            }
        }

        public uint MinRatedCurrentPercentageUsed
        {
            get { return _sinCosCalibrationTest.u8MinRatedVoltagePercentageUsed; }
        }

        public uint MaxRatedCurrentPercentageUsed
        {
            get { return _sinCosCalibrationTest.u8MaxRatedVoltagePercentageUsed; }
        }
        #endregion

        #region Commands

        public ICommand StartTimerCommand { get; private set; }
        public void OnStartTimer(object arg)
        {
            // The order matters: the buttons are swapped and the results hidden first, then
            // ResetCharts creates or empties the chart collections. The data handler reads
            // _sinCosChartValues.Count, so these collections must exist before the worker starts.
            StartEnabled = false;
            StopEnabled = true;
            ResultsVisible = Visibility.Collapsed;
            ResetCharts();
            // A click while a run is still active only swaps the buttons and clears the charts; no
            // second run starts.
            if (!_bWorkerAutoCalibrateSinCos.IsBusy)
            {
                _bWorkerAutoCalibrateSinCos.RunWorkerAsync();
            }
        }

        public ICommand StopTimerCommand { get; private set; }
        public void OnStopTimer(object arg)
        {
            try
            {
                // The test object is looked up again through the device chain rather than taken
                // from the field. Any exception is reported through ShowError, which stays silent
                // once the connection is lost.
                _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cSinCosCalibrationTest.Stop();
            }
            catch (Exception ex)
            {
                this.ShowError("Error", ex.Message);
            }
        }

        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            // The flag must be set before Close, because the close path reaches OnClose, which
            // reads it.
            _bApplyValues = true;
            Window.Close();
        }

        public ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            _bApplyValues = false;
            Window.Close();
        }

        public void OnClose()
        {
            // Stops any run still in progress before the results are saved.
            OnStopTimer(null);

            // The saved collection is never null. If no run completed it is empty, and after
            // Cancel it is cleared, so rows remain only after OK.
            if (_results == null)
            {
                _results = new ObservableCollection<WizardResults>();
            }
            else
            {
                if (!_bApplyValues) _results.Clear();
            }

            // Stores the rows under a fixed key on the controller's config saver. The same
            // collection instance that the dialog displays is handed over.
            _myMC.ConfigSaver.addSavedObject("AutoCalibrateSinCosWizardResults", _results);
        }
        #endregion

        #region Methods
        private void getParameters()
        {
            OnPropertyChanged("MinRatedCurrentPercentageUsed");
            OnPropertyChanged("MaxRatedCurrentPercentageUsed");
            OnPropertyChanged("RatedCurrentPercentageUsed");

            OnPropertyChanged("MinTestDuration");
            OnPropertyChanged("MaxTestDuration");
            OnPropertyChanged("TestDuration");
        }

        private void AutoCalibrateSinCosWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Handlers are attached at the start of every run. Each one changes bound
                // collections only through the application dispatcher, except status updates,
                // which set the status properties directly.
                _sinCosCalibrationTest.AttachTestStatusEventHandler(
                    delegate (UInt32 newTestStatus)
                    {
                        switch (newTestStatus)
                        {
                            case TEST_STATUS_PREPARING:
                                {
                                    updateStatusMessage(null, "Preparing test ...");
                                    // Starting the stopwatch here and emptying the pending buffer
                                    // makes each test begin with a fresh batch timer and no
                                    // samples left over from an earlier run.
                                    _stopwatch.Restart();
                                    _sinCosChartValuesToAdd.Clear();
                                    break;
                                }

                            case SINCOS_CALIBRATION_TEST_STATUS_COLLECTING_SENSOR_DATA:
                                {
                                    updateStatusMessage(null, "Collecting SinCos sensor data from motor movements ...");
                                    break;
                                }

                            case SINCOS_CALIBRATION_TEST_STATUS_PROCESSING_SENSOR_DATA:
                                {
                                    updateStatusMessage(null, "Processing the collected SinCos sensor data ...");
                                    break;
                                }

                            case SINCOS_CALIBRATION_TEST_STATUS_VERIFYING_CALCULATED_VALUES:
                                {
                                    updateStatusMessage(null, "Moving motor to verify the new SinCos calibration parameters ...");
                                    // Invoke is synchronous, so the measured plot is already empty
                                    // before the timer and buffer are reset. The chart then shows
                                    // only the points collected during verification.
                                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        _sinCosChartValues.Clear();
                                        OnPropertyChanged("SinCosChartValues");
                                    }));
                                    _stopwatch.Restart();
                                    _sinCosChartValuesToAdd.Clear();
                                    break;
                                }

                            default:
                                {
                                    // The message turns red but the run continues; the next known
                                    // status restores the neutral color.
                                    updateStatusMessage(true, "Unknown test state");
                                    break;
                                }
                        }
                    }
                );

                _sinCosCalibrationTest.AttachRealSinCosDataReceivedEventHandler(
                    delegate (Int16 sinusValue, Int16 cosinusValue)
                    {
                        this._sinCosChartValuesToAdd.Add(new SinCosChartValue(sinusValue, cosinusValue));
                        // Batches are flushed once the elapsed time exceeds min(500, plotted count
                        // / 2) ms. With 0 points plotted the threshold is 0, so the first sample
                        // after any elapsed millisecond is flushed. With 400 points the threshold
                        // is 200 ms, and from 1000 points on it stays at 500 ms, so redraws become
                        // less frequent as the chart grows.
                        if (_stopwatch.ElapsedMilliseconds > Math.Min(500, (_sinCosChartValues.Count > 0 ? _sinCosChartValues.Count / 2 : 0)))
                        {
                            // Invoke blocks until AddRange has copied the buffer. That is why
                            // clearing the buffer right after cannot lose samples that were
                            // already queued for the chart.
                            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                _sinCosChartValues.AddRange(_sinCosChartValuesToAdd);
                                OnPropertyChanged("SinCosChartValues");
                            }));
                            _stopwatch.Restart();
                            _sinCosChartValuesToAdd.Clear();
                        }
                    }
                );

                _sinCosCalibrationTest.AttachIdealSinCosParametersCalculatedEventHandlerDelegate(
                    delegate (double dIdealAmplitude, double dIdealOffset)
                    {
                        // Runs asynchronously at Normal priority. Because the dispatcher handles
                        // same-priority items in order, an event raised before Run returns sets
                        // the ideal fields before the final block builds the tolerance rings from
                        // them.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke
                        (
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                _dIdealAmplitude = dIdealAmplitude;
                                _dIdealOffset = dIdealOffset;
                                CalculateIdealSinCosChart(dIdealAmplitude, dIdealOffset);
                                PaintIdealSinCosChart();
                            }
                            )
                        );
                    }
                );

                _sinCosCalibrationTest.AttachEstimatedSinCosParametersCalculatedEventHandlerDelegate(
                    delegate (double dEstimatedSinusGain, double dEstimatedCosinusGain, double dEstimatedSinusOffset, double dEstimatedCosinusOffset)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke
                        (
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                // Each plotted point is corrected as value * gain - offset and
                                // truncated to short. For example, sinus 1000 with gain 1.1 and
                                // offset 50 becomes 1050. Only points already flushed to the chart
                                // are used; samples still in the pending buffer are not.
                                var theoreticalMeasures = new List<SinCosValue>();
                                foreach (var realValue in this._sinCosChartValues)
                                {
                                    theoreticalMeasures.Add(new SinCosValue(
                                        (short)((realValue.Sinus * dEstimatedSinusGain) - dEstimatedSinusOffset),
                                        (short)((realValue.Cosinus * dEstimatedCosinusGain) - dEstimatedCosinusOffset)));
                                }
                                if (_theoreticalSinCosToleranceChartValues == null)
                                {
                                    _theoreticalSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
                                }
                                else
                                {
                                    _theoreticalSinCosToleranceChartValues.Clear();
                                }
                                foreach (var theoreticalValue in theoreticalMeasures)
                                {
                                    _theoreticalSinCosToleranceChartValues.Add(new SinCosChartValue(theoreticalValue.Sinus, theoreticalValue.Cosinus));
                                }
                                OnPropertyChanged("TheoreticalSinCosToleranceChartValues");
                            }
                            )
                        );
                    }
                );

                // The current settings are written again just before the run. An exception here or
                // from Run skips straight to the catch and shows its message as an error.
                _sinCosCalibrationTest.SetRatedVoltagePercentageUsed(RatedCurrentPercentageUsed);
                _sinCosCalibrationTest.SetTestDuration(TestDuration);

                // Run returns only when the test is over, so the success message and the result
                // building below run after the test has finished.
                _sinCosCalibrationTest.Run();

                updateStatusMessage(false, "Calibration finished successfully!");

                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Outer and inner rings scale the ideal amplitude by 1 plus or minus the
                    // percentage. With amplitude 10000, offset 0 and 10%, the rings have radii
                    // 11000 and 9000.
                    CalculateTolranceSinCosChart(_sinCosCalibrationTest.u8TolerancePercentage);
                    PaintToleranceSinCosChart();

                    if (_results == null)
                    {
                        _results = new ObservableCollection<WizardResults>();
                    }
                    else
                    {
                        _results.Clear();
                    }

                    List<COMMNETAPI.tProposedObjectManaged> proposedObjects = this._sinCosCalibrationTest.ProposedObjects;
                    // Exactly four proposed objects are expected: sinus, cosinus, sinus gain and
                    // cosinus gain, in that order. With any other count no rows are added and
                    // _bEnable stays false.
                    _bEnable = false;
                    if (proposedObjects.Count == 4)
                    {
                        MCObject objSinusOld = this._myMC.getObjectByIndex("0x" + proposedObjects[0].u32ObjectIndex.ToString("X"), "0x" + proposedObjects[0].u8ObjectSubindex.ToString("X"));
                        MCObject objCosinusOld = this._myMC.getObjectByIndex("0x" + proposedObjects[1].u32ObjectIndex.ToString("X"), "0x" + proposedObjects[1].u8ObjectSubindex.ToString("X"));
                        MCObject objSinusGainOld = this._myMC.getObjectByIndex("0x" + proposedObjects[2].u32ObjectIndex.ToString("X"), "0x" + proposedObjects[2].u8ObjectSubindex.ToString("X"));
                        MCObject objCosinusGainOld = this._myMC.getObjectByIndex("0x" + proposedObjects[3].u32ObjectIndex.ToString("X"), "0x" + proposedObjects[3].u8ObjectSubindex.ToString("X"));

                        // Each value is shown as a percentage of the 16-bit range with one
                        // decimal: round(v * 1000 / 65535) / 10. For example, 32768 gives
                        // round(500.0076) / 10 = 50.0, and 65535 gives 100.0. The proposed value
                        // is cast to UInt16, which keeps only the low 16 bits of the 64-bit value.
                        _results.Add(new WizardResults((Math.Round(_dt.getNumericValueU16(objSinusOld.SyncValue) * 1000.0 / 65535.0) / 10.0).ToString(), (Math.Round((UInt16)proposedObjects[0].i64ObjectValue * 1000.0 / 65535.0) / 10.0).ToString(), objSinusOld.Name));
                        _results.Add(new WizardResults((Math.Round(_dt.getNumericValueU16(objCosinusOld.SyncValue) * 1000.0 / 65535.0) / 10.0).ToString(), (Math.Round((UInt16)proposedObjects[1].i64ObjectValue * 1000.0 / 65535.0) / 10.0).ToString(), objCosinusOld.Name));
                        _results.Add(new WizardResults((Math.Round(_dt.getNumericValueU16(objSinusGainOld.SyncValue) * 1000.0 / 65535.0) / 10.0).ToString(), (Math.Round((UInt16)proposedObjects[2].i64ObjectValue * 1000.0 / 65535.0) / 10.0).ToString(), objSinusGainOld.Name));
                        _results.Add(new WizardResults((Math.Round(_dt.getNumericValueU16(objCosinusGainOld.SyncValue) * 1000.0 / 65535.0) / 10.0).ToString(), (Math.Round((UInt16)proposedObjects[3].i64ObjectValue * 1000.0 / 65535.0) / 10.0).ToString(), objCosinusGainOld.Name));

                        _bEnable = true;
                    }
                }));
            }
            catch (Exception ex)
            {
                _bEnable = false;
                _results = null;
                updateStatusMessage(true, ex.Message);
            }
            // Reached after both success and failure, so the batch timer never keeps running
            // between runs.
            _stopwatch.Stop();
        }

        /// <summary>
        /// Existing collection instances are emptied rather than replaced, so chart bindings keep
        /// the same objects; a collection is created only on first use. No change notification is
        /// raised here.
        /// </summary>
        private void ResetCharts()
        {
            _sinCosChartValuesToAdd.Clear();

            if (_sinCosChartValues == null)
            {
                _sinCosChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _sinCosChartValues.Clear();
            }

            if (_idealSinCosChartValues == null)
            {
                _idealSinCosChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _idealSinCosChartValues.Clear();
            }

            if (_outterSinCosToleranceChartValues == null)
            {
                _outterSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _outterSinCosToleranceChartValues.Clear();
            }

            if (_innerSinCosToleranceChartValues == null)
            {
                _innerSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _innerSinCosToleranceChartValues.Clear();
            }

            if (_theoreticalSinCosToleranceChartValues == null)
            {
                _theoreticalSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _theoreticalSinCosToleranceChartValues.Clear();
            }
        }

        private void CalculateIdealSinCosChart(double dIdealAmplitude, double dIdealOffset)
        {
            // Builds 100 points around one circle: sinus uses sin(2πi/100), and cosinus uses the
            // same sine shifted by a quarter period (i + 25), which equals cos(2πi/100). With
            // amplitude 1000 and offset 0, i = 25 gives (1000, 0), since the cast truncates tiny
            // residues toward zero.
            int numPoints = 100;
            if (_idealSinCosValues == null)
            {
                _idealSinCosValues = new ObservableCollection<SinCosValue>();
            }
            else
            {
                _idealSinCosValues.Clear();
            }

            double dRatio = 100;
            for (int i = 1; i <= numPoints; i++)
            {
                _idealSinCosValues.Add(new SinCosValue((Int16)(dIdealOffset + dIdealAmplitude * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(dIdealOffset + dIdealAmplitude * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                // On the last point the loop adds the point for i = 1 again to close the curve,
                // then sets i to 100 so the increment ends the loop. The list therefore holds 101
                // points, and its last point repeats its first.
                if (i == numPoints)
                {
                    i = 1;
                    _idealSinCosValues.Add(new SinCosValue((Int16)(dIdealOffset + dIdealAmplitude * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(dIdealOffset + dIdealAmplitude * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                    i = (int)dRatio;
                }
            }
        }

        /// <summary>
        /// Uses the ideal offset and amplitude fields instead of parameters, so the
        /// ideal-parameters event must have set them first. Otherwise both rings collapse to the
        /// offset point.
        /// </summary>
        private void CalculateTolranceSinCosChart(byte tolerancePercentage)
        {
            int numPoints = 100;
            if (_outterSinCosToleranceValues == null)
            {
                _outterSinCosToleranceValues = new ObservableCollection<SinCosValue>();
            }
            else
            {
                _outterSinCosToleranceValues.Clear();
            }
            if (_innerSinCosToleranceValues == null)
            {
                _innerSinCosToleranceValues = new ObservableCollection<SinCosValue>();
            }
            else
            {
                _innerSinCosToleranceValues.Clear();
            }

            double dRatio = 100;
            for (int i = 1; i <= numPoints; i++)
            {
                _outterSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + _dIdealAmplitude * (1 + tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(_dIdealOffset + _dIdealAmplitude * (1 + tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                _innerSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + _dIdealAmplitude * (1 - tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(_dIdealOffset + _dIdealAmplitude * (1 - tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                // Same closing step as the ideal curve: each ring gets 101 points, and its last
                // point repeats its first.
                if (i == numPoints)
                {
                    i = 1;
                    _outterSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + _dIdealAmplitude * (1 + tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(_dIdealOffset + _dIdealAmplitude * (1 + tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                    _innerSinCosToleranceValues.Add(new SinCosValue((Int16)(_dIdealOffset + _dIdealAmplitude * (1 - tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * i)), (Int16)(_dIdealOffset + _dIdealAmplitude * (1 - tolerancePercentage / 100.0) * Math.Sin(2 * Math.PI * (1.0 / dRatio) * (i + dRatio / 4)))));
                    i = (int)dRatio;
                }
            }
        }

        private void PaintIdealSinCosChart()
        {
            // The bound collection is reused and refilled from _idealSinCosValues. If no ideal
            // curve has been calculated, it stays empty but the change is still raised.
            if (_idealSinCosChartValues == null)
            {
                _idealSinCosChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _idealSinCosChartValues.Clear();
            }

            if(_idealSinCosValues != null)
            {
                foreach (SinCosValue point in _idealSinCosValues)
                {
                    _idealSinCosChartValues.Add(new SinCosChartValue(point.Sinus, point.Cosinus));
                }
            }

            OnPropertyChanged("IdealSinCosChartValues");
        }

        /// <summary>
        /// Refills both bound ring collections from the calculated tolerance lists, then raises
        /// both change notifications so the chart redraws the two rings together.
        /// </summary>
        private void PaintToleranceSinCosChart()
        {
            if (_outterSinCosToleranceChartValues == null)
            {
                _outterSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _outterSinCosToleranceChartValues.Clear();
            }

            if (_innerSinCosToleranceChartValues == null)
            {
                _innerSinCosToleranceChartValues = new RadObservableCollection<SinCosChartValue>();
            }
            else
            {
                _innerSinCosToleranceChartValues.Clear();
            }

            if (_outterSinCosToleranceValues != null)
            {
                foreach (SinCosValue point in _outterSinCosToleranceValues)
                {
                    _outterSinCosToleranceChartValues.Add(new SinCosChartValue(point.Sinus, point.Cosinus));
                }
            }

            if (_innerSinCosToleranceValues != null)
            {
                foreach (SinCosValue point in _innerSinCosToleranceValues)
                {
                    _innerSinCosToleranceChartValues.Add(new SinCosChartValue(point.Sinus, point.Cosinus));
                }
            }

            OnPropertyChanged("OutterSinCosToleranceChartValues");
            OnPropertyChanged("InnerSinCosToleranceChartValues");
        }

        private void AutoCalibrateSinCosWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restores Start, hides Stop and re-enables the buttons on both success and failure.
            // The result rows appear only when the worker marked them complete through _bEnable.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                StopEnabled = false;
                StartEnabled = true;

                EnableButtons(true);

                if (_bEnable) ShowResults();
            }));
        }
        #endregion

        #region Auxiliar_methods
        private void updateStatusMessage(bool? bErrorFound, string msg)
        {
            // The color state is set before the text, so the message and its color change together
            // for the binding.
            ErrorFound = bErrorFound;
            StatusMessage = msg;
        }

        private void EnableButtons(bool bButtonsEnabled)
        {
            ButtonsEnabled = bButtonsEnabled;
        }

        private void ShowResults()
        {
            // Results is also raised because the worker may have assigned _results directly
            // without notifying, so bindings need to pick up the current collection.
            ResultsVisible = Visibility.Visible;
            OnPropertyChanged("Results");
        }

        public void ShowError(string sHeader, string sMessage)
        {
            // Suppressed once the connection is lost. Otherwise the error opens as a modal box
            // centered over the main window and blocks until it is dismissed.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow error = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                error.Owner = Application.Current.MainWindow;
                error.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                error.ShowDialog();
            }
        }
        #endregion
    }
}

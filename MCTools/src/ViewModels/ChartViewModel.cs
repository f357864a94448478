/*
 * Drives one named scope chart. The constructor hands nine callbacks to a shared registry through
 * addDelegateCommand, and the scope then pushes label, cursor, zoom, X-limit, channel and state
 * updates into them, which land in bindable properties. UpdateChannels keeps only the channels
 * whose SelectedChart equals this chart's name, and the zoom and X-limit callbacks ignore input
 * until that list is non-empty, so channels must arrive first. Zoom changes made here are sent
 * back out through callDelegateCommand. EditAxis opens a modal axis editor for the matching chart,
 * owned by Window, which is set after construction.
 */
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows;
using MCTools.Models;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCManager.Views;
using MCTools.Views;

namespace MCTools.ViewModels
{
    /// <summary>
    /// ViewModel for the Chart user control.
    /// </summary>
    public class ChartViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sChartName">Name of the chart.</param>
        /// <param name="verticalLinearAxis">Vertical linear axis in the chart.</param>
        /// <param name="addDelegateCommand">Add delegate command.</param>
        /// <param name="callDelegateCommand">Call delegate command.</param>
        public ChartViewModel(string sChartName, LinearAxis verticalLinearAxis, ICommand addDelegateCommand, ICommand callDelegateCommand)
        {
            _sChartName = sChartName;
            _verticalLinearAxis = verticalLinearAxis;
            // Only the call command is kept; the add command is used just inside this constructor.
            _callDelegateCommand = callDelegateCommand;
            _sXAxisLabel = "Time (s)";
            _scopeCursor = Cursors.Arrow;
            // The X axis starts at 0 to 10 and stays there until SetXLimits runs while at least
            // one channel is present.
            _decMinX = 0;
            _decMaxX = 10;

            // Busy Indicator
            BusyIndicatorVisibility = Visibility.Collapsed;
            // Empty grid content text
            EmptyContentText = "";

            // One DelegateParam is reused for all nine registrations, so addDelegateCommand has to
            // read Type and DelegateObject while each Execute runs; every later block overwrites
            // both fields.
            DelegateParam delegateParam = new DelegateParam();
            
            // Set X-Axis Label
            delegateParam.Type = ChartDelegates.SetXAxisLabel;
            delegateParam.DelegateObject = new SetXAxisLabelDelegate(SetXAxisLabel);
            addDelegateCommand.Execute(delegateParam);

            // Set Cursor
            delegateParam.Type = ChartDelegates.SetCursor;
            delegateParam.DelegateObject = new SetCursorDelegate(SetCursor);
            addDelegateCommand.Execute(delegateParam);

            // Set Zoom Bar Selection Start
            delegateParam.Type = ChartDelegates.SetZoomBarSelectionStart;
            delegateParam.DelegateObject = new SetZoomBarSelectionStartDelegate(SetZoomBarSelectionStart);
            addDelegateCommand.Execute(delegateParam);

            // Set Zoom Bar Selection End
            delegateParam.Type = ChartDelegates.SetZoomBarSelectionEnd;
            delegateParam.DelegateObject = new SetZoomBarSelectionEndDelegate(SetZoomBarSelectionEnd);
            addDelegateCommand.Execute(delegateParam);

            // Set X-Axis Limits
            delegateParam.Type = ChartDelegates.SetXLimits;
            delegateParam.DelegateObject = new SetXLimitsDelegate(SetXLimits);
            addDelegateCommand.Execute(delegateParam);

            // Update Channels
            delegateParam.Type = ChartDelegates.UpdateChannels;
            delegateParam.DelegateObject = new UpdateChannelsDelegate(UpdateChannels);
            addDelegateCommand.Execute(delegateParam);

            // Close Scope
            delegateParam.Type = ChartDelegates.CloseScope;
            delegateParam.DelegateObject = new CloseScopeDelegate(CloseScope);
            addDelegateCommand.Execute(delegateParam);

            // Scope state changed
            delegateParam.Type = ChartDelegates.ScopeStateChanged;
            delegateParam.DelegateObject = new ScopeStateChangedDelegate(ScopeStateChanged);
            addDelegateCommand.Execute(delegateParam);

            // Edit axis
            delegateParam.Type = ChartDelegates.EditAxis;
            delegateParam.DelegateObject = new EditAxisDelegate(EditAxis);
            addDelegateCommand.Execute(delegateParam);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Scope Window, owner for futher windows
        /// This Windows should be set when ChartViewModel is created
        /// </summary>
        public RadWindow Window
        {
            // Used as Owner, with CenterOwner placement, by both dialogs this class opens; it
            // stays null until assigned.
            get { return _window; }
            set { _window = value; }
        }

        /// <summary>
        /// Empty content text
        /// </summary>
        public string EmptyContentText
        {
            get { return _sEmptyContentText; }
            set
            {
                _sEmptyContentText = value;
                OnPropertyChanged("EmptyContentText");
            }
        }

        /// <summary>
        /// Busy indicator visibility.
        /// </summary>
        public Visibility BusyIndicatorVisibility
        {
            get { return _busyIndicatorVisibility; }
            set
            {
                _busyIndicatorVisibility = value;
                OnPropertyChanged("BusyIndicatorVisibility");
            }
        }
        /// <summary>
        /// Initial offset of the zoom rectangle in sec.
        /// </summary>
        public double SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                // The inequality check ends a round trip. This chart's own
                // SetZoomBarSelectionStart is registered under the same delegate type, so if the
                // broadcast comes back with the same value it stops here without another Execute.
                if (_selectionStart != value)
                {
                    _selectionStart = value;
                    OnPropertyChanged("SelectionStart");

                    // After bindings are notified, the new start is broadcast through the call
                    // command with Type SetZoomBarSelectionStart and the number in Value. For
                    // example, a selection moved to 2.5 s sends Value 2.5.
                    DelegateParam parameters = new DelegateParam();
                    parameters.Type = ChartDelegates.SetZoomBarSelectionStart;
                    parameters.Value = _selectionStart;
                    _callDelegateCommand.Execute(parameters);
                }
            }
        }

        /// <summary>
        /// Final offset of the zoom rectangle in sec.
        /// </summary>
        public double SelectionEnd
        {
            get { return _selectionEnd; }
            set
            {
                // Same guarded notify-then-broadcast sequence as SelectionStart, using
                // SetZoomBarSelectionEnd.
                if (_selectionEnd != value)
                {
                    _selectionEnd = value;
                    OnPropertyChanged("SelectionEnd");

                    DelegateParam parameters = new DelegateParam();
                    parameters.Type = ChartDelegates.SetZoomBarSelectionEnd;
                    parameters.Value = _selectionEnd;
                    _callDelegateCommand.Execute(parameters);
                }
            }
        }
        /// <summary>
        /// Name of the chart.
        /// </summary>
        public string ChartName
        {
            get { return _sChartName; }
            set
            {
                _sChartName = value;
                OnPropertyChanged("ChartName");
            }
        }
        /// <summary>
        /// X-Axis label.
        /// For instance, Time (s).
        /// </summary>
        public string XAxisLabel
        {
            get { return _sXAxisLabel; }
            set
            {
                _sXAxisLabel = value;
                OnPropertyChanged("XAxisLabel");
            }
        }

        /// <summary>
        /// Scope cursor.
        /// </summary>
        public Cursor ScopeCursor
        {
            get { return _scopeCursor; }
            set
            {
                _scopeCursor = value;
                OnPropertyChanged("ScopeCursor");
            }
        }
        /// <summary>
        /// Maximum X value of the horizontal axis of the chart.
        /// </summary>
        public decimal MaxX
        {
            get { return _decMaxX; }
            set
            {
                // Stored as given, with no comparison against MinX; SetXLimits writes this before
                // MinX.
                _decMaxX = value;
                OnPropertyChanged("MaxX");
            }
        }
        /// <summary>
        /// Minimum X value of the horizontal axis of the chart.
        /// </summary>
        public decimal MinX
        {
            get { return _decMinX; }
            set
            {
                _decMinX = value;
                OnPropertyChanged("MinX");
            }
        }

        /// <summary>
        /// Scope channels.
        /// </summary>
        public ObservableCollection<IScopeChannel> Channels
        {
            get { return _chartChannels; }
            set
            {
                _chartChannels = value;
                OnPropertyChanged("Channels");
            }
        }
        #endregion

        #region Private Methods for delegates
        internal void SetXAxisLabel(string sXAxisLabel)
        {
            this.XAxisLabel = sXAxisLabel;
        }

        internal void SetCursor(Cursor cursor)
        {
            this.ScopeCursor = cursor;
        }

        internal void SetZoomBarSelectionStart(double dSelectionStart)
        {
            // Zoom values that arrive while this chart has no channels are dropped rather than
            // stored. The list is null before the first UpdateChannels, or empty after one that
            // matched nothing.
            if (( _chartChannels != null) && (_chartChannels.Count > 0))
            {
                this.SelectionStart = dSelectionStart;
            }
        }

        internal void SetZoomBarSelectionEnd(double dSelectionEnd)
        {
            if ((_chartChannels != null) && (_chartChannels.Count > 0))
            {
                this.SelectionEnd = dSelectionEnd;
            }
        }

        internal void SetXLimits(decimal decMaxX, decimal decMinX)
        {
            if ((_chartChannels != null) && (_chartChannels.Count > 0))
            {
                // Arguments come max first, then min. MaxX is set and announced before MinX, so
                // bindings briefly see the new maximum with the old minimum. For example, going
                // from 0..10 with SetXLimits(25, 15) passes through 0..25 before reaching 15..25.
                this.MaxX = decMaxX;
                this.MinX = decMinX;
            }
        }

        internal void UpdateChannels(ObservableCollection<IScopeChannel> scopeChannels)
        {
            // The collection is created once and afterwards cleared and refilled in place, so
            // anything holding the same instance sees the change through its collection events.
            if (_chartChannels == null)
            {
                _chartChannels = new ObservableCollection<IScopeChannel>();
            }
            else
            {
                _chartChannels.Clear();
            }
            // Just keep the channels that belong to this chart
            foreach (IScopeChannel chn in scopeChannels)
            {
                // Equality here is ordinal and case-sensitive, unlike EditAxis, so a channel whose
                // SelectedChart differs from ChartName only in case is left out. A null
                // scopeChannels throws in the foreach after the list has already been cleared.
                if (chn.SelectedChart == this.ChartName)
                {
                    _chartChannels.Add(chn);
                }
            }

            // Raised explicitly because the backing field is written directly; on the first call
            // this is what announces the newly created collection.
            OnPropertyChanged("Channels");
        }

        internal void CloseScope()
        {
        }

        internal void ScopeStateChanged(Models.Scope.Enums.ScopeState newScopeState)
        {
            // With no channels the incoming state is ignored. The busy indicator is hidden and the
            // stopped-without-channels text is shown, even while recording or fetching.
            if ((Channels == null) || (Channels.Count == 0))
            {
                BusyIndicatorVisibility = Visibility.Collapsed;
                EmptyContentText = MCLocalization.Resources.ResourceTexts.ScopeEmptyContentStoppedWithoutChannelsText;
            }
            else
            {
                // Recording and FetchingData show the busy indicator, and Running clears the text.
                // A state not listed here leaves both properties as they were.
                switch (newScopeState)
                {
                    case Models.Scope.Enums.ScopeState.Stopped:
                        BusyIndicatorVisibility = Visibility.Collapsed;
                        EmptyContentText = MCLocalization.Resources.ResourceTexts.ScopeEmptyContentStoppedWithChannelsText;
                        break;
                    case Models.Scope.Enums.ScopeState.Running:
                        BusyIndicatorVisibility = Visibility.Collapsed;
                        EmptyContentText = string.Empty;
                        break;
                    case Models.Scope.Enums.ScopeState.Recording:
                        BusyIndicatorVisibility = Visibility.Visible;
                        EmptyContentText = MCLocalization.Resources.ResourceTexts.ScopeEmptyContentRecordingText;
                        break;
                    case Models.Scope.Enums.ScopeState.FetchingData:
                        BusyIndicatorVisibility = Visibility.Visible;
                        EmptyContentText = MCLocalization.Resources.ResourceTexts.ScopeEmptyContentFetchingDataText;
                        break;
                }
            }
        }
        internal void EditAxis(string chartName)
        {
            // Every chart receives the EditAxis broadcast, and only the one whose name matches
            // opens the editor. The match ignores case under the invariant culture, so "chart1"
            // matches "Chart1".
            if (string.Equals(_sChartName, chartName, StringComparison.InvariantCultureIgnoreCase))
            {
                ShowAxisConfigureWindow();
            }
        }
        #endregion

        #region Public Methods for delegates
        /// <summary>
        /// Show an error window upon an existing error in the operation.
        /// </summary>
        /// <param name="sHeader">Error Header.</param>
        /// <param name="sMessage">Error Message.</param>
        private void ShowError(string sHeader, string sMessage)
        {
            // Modal: blocks until dismissed and is centred on Window.
            UserInteractionWindow uiwMessage = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            uiwMessage.Owner = Window;
            uiwMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            uiwMessage.ShowDialog();
        }
        public void ShowAxisConfigureWindow()
        {
            try
            {
                // The editor receives the vertical axis given to the constructor, together with
                // this chart's name.
                RadWindow showAxisWindow = new EditAxisWindow(_verticalLinearAxis, _sChartName);
                showAxisWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                showAxisWindow.Owner = Window;
                showAxisWindow.HideMaximizeButton = true;
                showAxisWindow.HideMinimizeButton = true;
                showAxisWindow.ShowDialog();
            }
            catch (Exception)
            {
                // Any exception from creating or showing the editor is replaced by this fixed
                // error dialog; its details are neither shown nor rethrown.
                ShowError("Error found", "Unable to open edit axis window");
            }
        }
        #endregion

        #region Attributes
        private string _sChartName;
        private string _sXAxisLabel;
        private Cursor _scopeCursor;
        private decimal _decMaxX;
        private decimal _decMinX;
        /// <summary>
        /// Null until the first UpdateChannels; afterwards holds only the channels assigned to this
        /// chart.
        /// </summary>
        private ObservableCollection<IScopeChannel> _chartChannels;
        private double _selectionStart;
        private double _selectionEnd;
        private ICommand _callDelegateCommand;

        private Visibility _busyIndicatorVisibility;

        private string _sEmptyContentText;

        private RadWindow _window;

        /// <summary>
        /// Passed unchanged to EditAxisWindow; this class never reads it itself.
        /// </summary>
        private LinearAxis _verticalLinearAxis;
        #endregion        
    }
}

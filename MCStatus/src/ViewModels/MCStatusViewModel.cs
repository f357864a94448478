/*
 * Drives the status page for one online drive. On navigation it looks up the drive from the "ID"
 * parameter, adds the drive's toolbar buttons, subscribes to status word reads and loads the
 * drive's stored errors. Each status word that arrives through StatusWordDelegate goes through the
 * StatusWord setter, which refreshes the hex/binary text and flags the matching row in States. The
 * toolbar commands switch the drive's state machine and keep the Enable and Fault Reset buttons
 * consistent, finding them by name in the shared Toolbar. Leaving the page restores the toolbar
 * saved on entry and drops the subscription, so entering and leaving must pair up.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Regions;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using MCManager.Models;

using Telerik.Windows.Controls;
using System.Windows;
using MCLocalization.Resources;
using COMMNETAPI;

namespace MCStatus.ViewModels
{
    /// <summary>
    /// Contains the data of the Module and is in charge 
    /// of expose its data and commands to the view.
    /// </summary>
    public class MCStatusViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Shared manager singleton, used to find online drives by name and to record the current
        /// drive name.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Drive shown by this page; it stays null until OnNavigatedTo finds it, and most actions
        /// do nothing while it is null.
        /// </summary>
        private MotionController _myMC = null;
        
        private UInt16 _u16StatusWord;
        private string _sStatusWord;
        private ObservableCollection<Models.MCState> _states;
        private ObservableCollection<ErrorInfo> _errorsList;
        /// <summary>
        /// Set only when the subscription succeeds, so RemoveStatusWordDelegate never tries to
        /// remove a handler that was not added.
        /// </summary>
        private bool _bDelegateAdded;
        private MCObject _statusword_mcObj;
        /// <summary>
        /// Kept so that the same delegate instance that was registered is the one passed for
        /// removal.
        /// </summary>
        private cCOMMNETAPINode.NodeEventHandlerDelegate _statusEvHandler = null;
        /// <summary>
        /// Live reference to the toolbar's UpperItems, which this page appends to.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItems;
        /// <summary>
        /// Copy of UpperItems taken before this page's buttons are added; removeToolbarIcons puts
        /// it back.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItemsBak;

        /// <summary>
        /// Constructor method.
        /// Creates a ViewModel instance including all the necessary commands.
        /// </summary>
        public MCStatusViewModel()
        {
            _mcManager = MCManagerClass.Instance;

            _sStatusWord = "";

            // States must exist before any status word arrives, because setActiveState iterates
            // over them.
            createStates();

            // _myMC is still null here, so this call only creates an empty error list for the grid
            // to bind to.
            UpdateErrorsList();

            ToolbarEnableCommand =
                new DelegateCommand<object>(OnToolbarEnable);

            FaultResetCommand =
                new DelegateCommand<object>(OnFaultReset);
        }

        public string HeaderImage
        {
            get
            {
                // Passes the image key as the converter parameter and casts the converted result
                // to a string path.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "status_48.png", null);
            }
        }

        public string RefreshImage
        {
            get
            {
                return "../Resources/refresh.png";
            }
        }

        public string InfoImage
        {
            get
            {
                return "../Resources/info_small.png";
            }
        }

        /// <summary>
        /// Property of the status word as UInt16
        /// </summary>
        public UInt16 StatusWord
        {
            get
            {
                return _u16StatusWord;
            }

            set
            {
                _u16StatusWord = value;
                // The raw value is stored first because the StatusWordStr setter builds its binary
                // part from _u16StatusWord, not from the text it receives; the hex text is
                // lowercase and unpadded, e.g. 0x0237 gives "237".
                StatusWordStr = Convert.ToString(_u16StatusWord, 16);
                // Example: 0x0237 masked with 0x006F is 0x0027, so only OPERATION ENABLED becomes
                // active.
                setActiveState();
                OnPropertyChanged("StatusWord");
            }
        }

        /// <summary>
        /// Property of the status word as a string expressed in hexa and in a binary representation.
        /// This one is directly proportional to StatusWord, and both inform about the same, but
        /// using a different format.
        /// </summary>
        public string StatusWordStr
        {
            get
            {
                return _sStatusWord;
            }

            set
            {
                _sStatusWord = value;

                // Example: given "237" with status word 0x0237, the result is "0x237 ( 0000 0010
                // 0011 0111 )".
                _sStatusWord = "0x" + _sStatusWord + " ( ";

                // Padding to 16 digits keeps the leading zeros, so the four groups of four line up
                // with bits 15 down to 0.
                string sAux = Convert.ToString(_u16StatusWord, 2).PadLeft(16, '0');

                if (sAux.Length == 16)
                {
                    _sStatusWord += sAux.Substring(0, 4) + " " + sAux.Substring(4, 4) + " " + sAux.Substring(8, 4) + " " + sAux.Substring(12, 4);
                }

                _sStatusWord += " )";

                OnPropertyChanged("StatusWordStr");
            }
        }

        /// <summary>
        /// Property for the collection of states
        /// </summary>
        public ObservableCollection<Models.MCState> States
        {
            get
            {
                return _states;
            }
        }

        /// <summary>
        /// Property for the collection of errors registered in the drive
        /// </summary>
        public ObservableCollection<ErrorInfo> ErrorsList
        {
            get
            {
                return _errorsList;
            }
            set
            {
                // Both notifications are raised because ErrorsListVisible is computed from this
                // collection.
                _errorsList = value;
                OnPropertyChanged("ErrorsList");
                OnPropertyChanged("ErrorsListVisible");
            }
        }

        /// <summary>
        /// Property: visibility of the list of errors.
        /// The list is only shown when it contains at least one element.
        /// </summary>
        public Visibility ErrorsListVisible
        {
            get
            {
                // A null list and an empty list both collapse the errors grid.
                if ((_errorsList != null) && (_errorsList.Count > 0))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Indicates whether a navigation target is this module
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepts every navigation request, whatever its parameters, when this view is already
            // in the region.
            return true;
        }

        /// <summary>
        /// Occurs when the module is reopened. Reads all the errors registered in the drive to be shown at this moment.
        /// It also subscribes to the delegates of Status Word reading.
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is loaded, and the page keeps its empty state.
            if (navigationContext.Parameters["ID"] != null)
            {
                string sDriveName = navigationContext.Parameters["ID"];

                _myMC = _mcManager.getOnlineMCByName(sDriveName);

                _mcManager.CurrentDriveInfo.Name = sDriveName;

                // Order matters: the toolbar buttons and the subscription both use _myMC, and the
                // error read replaces the empty list made by the constructor.
                addToolbarIcons();

                AddStatusWordDelegate();

                UpdateErrorsList();
            }
        }

        /// <summary>
        /// Occurs before this module is unloaded. Unsubscribes to the delegates of Status Word reading.
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Restores the toolbar from the backup taken in addToolbarIcons, then stops status
            // word updates.
            removeToolbarIcons();

            RemoveStatusWordDelegate();
        }

        /// <summary>
        /// Property: returns false, so this module is not kept alive.
        /// </summary>
        public bool KeepAlive
        {
            // With false, Prism removes the view from its region when the user navigates away, so
            // the next visit builds a new view and view model.
            get { return false; }
        }

        /// <summary>
        /// Defines an action to perform when the Toolbar "Enable/Disable" icon is clicked.
        /// </summary>
        public ICommand ToolbarEnableCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the Toolbar "Enable/Disable" action.
        /// </summary>
        /// <param name="arg"></param>
        public void OnToolbarEnable(object arg)
        {
            // The button is looked up by the name given in addToolbarIcons, so the two names must
            // stay in sync.
            ToolbarButton button = ((ToolbarButton)Toolbar.Instance.getElementByName("EnableButton"));
            if (button != null)
            {
                try
                {
                    // The button's current text holds the toggle state: Enable text means a click
                    // enables the motor, Disable text means a click disables it, and text that
                    // matches neither does nothing.
                    if (button.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // If setStateMachine throws, the button's text, image and tooltip stay
                            // unchanged and the error is shown.
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                            button.setText(ResourceTexts.DisableMotorText);
                            button.setImage("../Resources/toolbar_disable.png");
                            button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (button.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);

                            button.setText(ResourceTexts.EnableMotorText);
                            button.setImage("../Resources/toolbar_enable.png");
                            button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch(Exception e)
                {
                    ShowError("Error found", e.Message);
                }
            }
        }

        /// <summary>
        /// Defines an action to perform when the Toolbar "Fault Reset" icon is clicked.
        /// </summary>
        public ICommand FaultResetCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Executes the Toolbar "Fault Reset" action.
        /// </summary>
        /// <param name="arg"></param>
        public void OnFaultReset(object arg)
        {
            ToolbarButton buttonFaultReset = ((ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton"));
            ToolbarButton buttonEnable = ((ToolbarButton)Toolbar.Instance.getElementByName("EnableButton"));

            // All three are needed; if any one is missing, the click has no effect.
            if ((buttonFaultReset != null) && (buttonEnable != null) && (_myMC != null))
            {
                try
                {
                    // On success Fault Reset is greyed out and Enable/Disable becomes clickable,
                    // the reverse of the FAULT branch in addToolbarIcons; the Enable button's text
                    // is not changed.
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled); // the fault reset leads to Switch On Disabled

                    // Disable Fault Reset
                    buttonFaultReset.IsEnabled = false;

                    // Enable "Enable/Disable"
                    buttonEnable.IsEnabled = true;
                }
                catch
                {
                    // Any exception from the reset ends here with a fixed message, and both
                    // buttons keep their previous enabled states.
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");     
                }
            }
        }

        /// <summary>
        /// Subscribes to the Status Word reading delegate.
        /// </summary>
        private void AddStatusWordDelegate()
        {
            // Cleared first so that a failed object lookup leaves the flag false and removal is
            // skipped; _myMC must already be set by OnNavigatedTo.
            _bDelegateAdded = false;

            //set status word reading subscription
            _statusword_mcObj = (_myMC != null) ? _myMC.getObjectByIndex("0x6041", "0x00") : null;
            if (_statusword_mcObj != null)
            {
                // The handler is stored in a field so that deleteEventReaderDelegate receives the
                // very instance registered here.
                _statusEvHandler = this.StatusWordDelegate;

                _myMC.addEventReaderDelegate(_statusword_mcObj, _statusEvHandler);
                _bDelegateAdded = true;
            }
        }

        /// <summary>
        /// Removes the subscription of the Status Word reading delegate.
        /// </summary>
        private void RemoveStatusWordDelegate()
        {
            //remove status word reading subscription
            if (_statusword_mcObj != null && _bDelegateAdded == true)
            {
                // Uses the drive and object captured when the subscription was made.
                _myMC.deleteEventReaderDelegate(_statusword_mcObj, _statusEvHandler);
            }
        }

        /// <summary>
        /// Delegate method that is executed when a new Status Word value is read.
        /// </summary>
        /// <param name="u8ID"></param>
        /// <param name="u32Index"></param>
        /// <param name="u8SubIndex"></param>
        /// <param name="dwObjSize"></param>
        /// <param name="i64Data"></param>
        /// <param name="isReadOperation"></param>
        public void StatusWordDelegate(byte u8ID, uint u32Index, byte u8SubIndex, uint dwObjSize, long i64Data, bool isReadOperation)
        {
            // The reported value is narrowed to UInt16 and assigned through the property, so the
            // text and the active state refresh together; the other parameters are not used.
            StatusWord = (UInt16)i64Data;
        }

        /// <summary>
        /// Creates the states for the drive Status Word. They are listed in the designed Status Word.
        /// </summary>
        private void createStates()
        {
            // A state matches when the status word ANDed with Mask equals Value; the order here is
            // the row order in the grid.
            _states = new ObservableCollection<Models.MCState>();

            Models.MCState state1 = new Models.MCState("NOT READY TO SWITCH ON", 0x004F, 0x0000);
            // SetOperations takes brake, low power, high power, drive functions, configuration
            // allowed and shunt control in that order; e.g. OPERATION ENABLED allows drive
            // functions and shunt control but not configuration.
            state1.SetOperations(true, true, true, false, true, false);
            _states.Add(state1);

            Models.MCState state2 = new Models.MCState("SWITCH ON DISABLED", 0x004F, 0x0040);
            state2.SetOperations(true, true, true, false, true, false);
            _states.Add(state2);

            Models.MCState state3 = new Models.MCState("READY TO SWITCH ON", 0x006F, 0x0021);
            state3.SetOperations(true, true, true, false, true, false);
            _states.Add(state3);

            Models.MCState state4 = new Models.MCState("SWITCHED ON", 0x006F, 0x0023);
            state4.SetOperations(true, true, true, false, true, false);
            _states.Add(state4);

            Models.MCState state5 = new Models.MCState("OPERATION ENABLED", 0x006F, 0x0027);
            state5.SetOperations(true, true, true, true, false, true);
            _states.Add(state5);

            Models.MCState state6 = new Models.MCState("QUICK STOP ACTIVE", 0x006F, 0x0007);
            state6.SetOperations(true, true, true, true, false, true);
            _states.Add(state6);

            Models.MCState state7 = new Models.MCState("FAULT REACTION ACTIVE", 0x004F, 0x000F);
            state7.SetOperations(true, true, true, true, false, true);
            _states.Add(state7);

            Models.MCState state8 = new Models.MCState("FAULT", 0x004F, 0x0008);
            state8.SetOperations(true, true, true, false, true, false);
            _states.Add(state8);
        }

        /// <summary>
        /// Changes the active flag of the State that matches with the Status Word.
        /// </summary>
        private void setActiveState()
        {
            // Every row is re-evaluated on each update, so a row switches off as soon as the
            // status word stops matching; if nothing matches, no row is active.
            foreach (Models.MCState state in _states)
            {
                if ((_u16StatusWord & state.Mask) == state.Value)
                {
                    state.Active = true;
                }
                else
                {
                    state.Active = false;
                }
            }
        }

        /// <summary>
        /// Reads the errors from the drives in a list in order to be shown to the user.
        /// </summary>
        private void UpdateErrorsList()
        {
            try
            {
                // Created once and cleared on later calls, so repeated loads never pile up old
                // entries.
                if (_errorsList == null)
                {
                    _errorsList = new ObservableCollection<ErrorInfo>();
                }
                else
                {
                    _errorsList.Clear();
                }

                if (_myMC != null)
                {
                    DataTransformer dataTransformer = new DataTransformer();

                    // Read number of registerd errors (Index 0x1003, SubIndex 0x00)
                    MCObject mcObj = _myMC.getObjectByIndex("0x1003", "0x00");
                    if (mcObj != null)
                    {
                        MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(mcObj);
                        if (result.ErrorFound == true)
                        {
                            // Thrown only to reach the catch, which shows one generic message for
                            // any read failure; an unknown object just skips reading.
                            throw new Exception();
                        }

                        // The count is read as an unsigned byte; zero means the loop adds nothing
                        // and the grid stays collapsed.
                        byte u8NumErr = dataTransformer.getNumericValueU8(result.Object.Value);

                        for (byte n = 1; n <= u8NumErr; n++)
                        {
                            // Read error detail from 0x1003 - SubIndex n
                            MCObjectIOResult errorResult = _myMC.readMCObjectFromNetworkConfirmed("0x1003", ("0x0" + n.ToString("X")));
                            // The subindex text is "0x0" followed by the hex of n, e.g. n = 3
                            // gives "0x03"; entries whose read fails are skipped without a
                            // message.
                            if (errorResult.ErrorFound == false)
                            {
                                uint u32Error = dataTransformer.getNumericValueU32(errorResult.Object.Value);

                                // Only the low 16 bits are shown, as uppercase unpadded hex, e.g.
                                // 0x00015A10 gives "0x5A10", while the full 32-bit value is used
                                // for the description lookup.
                                string sAux = "0x" + (u32Error & 0xFFFF).ToString("X");
                                _errorsList.Add(new ErrorInfo(sAux, _myMC.GetErrorDescription(u32Error)));
                            }
                        }
                    }
                }

                // Raised by hand because the collection was filled through the field rather than
                // through the ErrorsList setter.
                OnPropertyChanged("ErrorsList");
                OnPropertyChanged("ErrorsListVisible");
            }
            catch (Exception)
            {
                // Any exception, including a failed count read, is reported through ShowError,
                // which stays silent while the drive connection is lost.
                ShowError("Error", "Unable to read errors info");
            }
        }

        /// <summary>
        /// Adds the Toolbar icons relative to this module.
        /// </summary>
        private void addToolbarIcons()
        {
            // Toolbar status updates are paused while items change and resumed at the end.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _toolbarItems = Toolbar.Instance.UpperItems;
            // The snapshot is taken before any button is added, so restoring it removes exactly
            // this page's additions.
            _toolbarItemsBak = new ObservableCollection<IToolbarElement>(_toolbarItems);

            if (_toolbarItems == null)
            {
                _toolbarItems = new ObservableCollection<IToolbarElement>();
            }

            // Without a drive no buttons are added, and the toolbar keeps only its earlier items.
            if (_myMC != null)
            {
                // These four tool buttons get no command here.
                ToolbarButton motionButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _toolbarItems.Add(motionButton);

                ToolbarButton scopeButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _toolbarItems.Add(scopeButton);

                ToolbarButton composerButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _toolbarItems.Add(composerButton);

                ToolbarButton unitsButton = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _toolbarItems.Add(unitsButton);

                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _toolbarItems.Add(toolsSeparator);

                // If the state read fails, Unknown falls into the default branch: Enable is
                // shown and clickable, and Fault Reset is disabled.
                EStateMachineStatusManaged currentState = EStateMachineStatusManaged.Unknown;

                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                try
                {
                    // These button names must match the ones looked up by OnToolbarEnable and
                    // OnFaultReset.
                    ToolbarButton enableButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // In OperationEnabled the Enable button is rebuilt with the Disable text,
                    // image and tooltip, so the first click disables the motor; in FAULT only
                    // Fault Reset is clickable.
                    if (currentState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (currentState == EStateMachineStatusManaged.Fault)
                    {
                        enableButton.IsEnabled = false;
                        faultResetButton.IsEnabled = true;
                    }
                    else
                    {
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }

                    // Resulting toolbar order: four tool buttons, separator, Enable/Disable,
                    // separator, Fault Reset, separator.
                    _toolbarItems.Add(enableButton);
                    ToolbarSeparator enableSeparator = new ToolbarSeparator("EnableSeparator");
                    _toolbarItems.Add(enableSeparator);

                    _toolbarItems.Add(faultResetButton);
                    ToolbarSeparator faultResetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _toolbarItems.Add(faultResetSeparator);
                }
                catch (Exception)
                {
                }
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Removes the Toolbar icons relative to this module.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            // UpperItems is the same collection this page appended to, so clearing it drops the
            // added buttons before the saved copy replaces it; this relies on addToolbarIcons
            // having run first.
            if (_toolbarItemsBak != null)
            {
                Toolbar.Instance.UpperItems.Clear();
                Toolbar.Instance.UpperItems = _toolbarItemsBak;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Creates an alert window with the specified header and message.
        /// </summary>
        /// <param name="sHeader"></param>
        /// <param name="sMessage"></param>
        public void ShowError(string sHeader, string sMessage)
        {
            // Alerts are suppressed while the drive reports a lost connection.
            if (_myMC.ConnectionLost == false)
            {
                DialogParameters dialogParameters = new DialogParameters();
                dialogParameters.Header = sHeader;
                dialogParameters.Content = sMessage;
                // The alert is owned by the application's main window and centred on it.
                dialogParameters.Owner = System.Windows.Application.Current.MainWindow;
                dialogParameters.DialogStartupLocation = WindowStartupLocation.CenterOwner;
                RadWindow.Alert(dialogParameters);
            }
        }
    }
}

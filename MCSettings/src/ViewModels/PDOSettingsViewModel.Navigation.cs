/*
 * Exposes the selected PDO's editable fields as bindable properties, derives brushes that mark
 * where a working PDO differs from its synchronized copy, and handles Prism region navigation and
 * the toolbar commands. Each setter writes into _currentPDO, raises change notifications for the
 * value and its color, and calls UpdatePDOColor so the summary colors also refresh. Every color
 * getter compares a working object (_currentPDO, _tpdo1…_rpdo4) with its matching "Sync" object
 * and returns either _modified or _base. OnNavigatedTo sets _myMC, registers the get and save
 * delegates with MCMenu, adds the toolbar icons and reads the parameters. OnNavigatedFrom offers a
 * review of unsynced values, saves, and then removes the toolbar icons and calls the delegate
 * registration with null.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.Regions;
using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Data;
using MCLocalization.Resources;
using COMMNETAPI;
using MCManager.Views;
using MCSettings.Models;
using MCSettings.Views;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Public Properties

        /// <summary>
        /// Changing the event time also changes what EventTimeColor returns, so that notification
        /// is raised too, and UpdatePDOColor refreshes the per-PDO summary brushes. The ushort type
        /// bounds the value to 0–65535.
        /// </summary>
        public ushort CurrentPDOEventTime
        {
            set
            {
                _currentPDO.EventTime = value;
                OnPropertyChanged("CurrentPDOEventTime");
                OnPropertyChanged("EventTimeColor"); 
                UpdatePDOColor();
            }
            get { return this._currentPDO.EventTime; }
        }
        // Capacity properties
        public int CurrentPDOMaximumMappingCapacity
        {
            // Read-only view of the model's capacity; this property raises no change notification
            // of its own.
            get { return this._currentPDO.MaximumMappingCapacity; }
        }

        public byte CurrentPDOUsedMappingCapacity
        {
            get { return this._currentPDO.UsedMappingCapacity; }
            set
            {
                // Only the property's own notification is raised here; no color or UpdatePDOColor
                // call follows a change of used capacity.
                _currentPDO.UsedMappingCapacity = value;
                OnPropertyChanged("CurrentPDOUsedMappingCapacity");
            }
        }

        //visibility properties
        public Visibility TPDOTransmissionTypesVisibility
        {
            get
            {
                // The TPDO-only transmission choices are shown only when the selected PDO is a
                // TPDO; any other PDOType collapses them.
                if (this._currentPDO.PDOType !=  PDOType.TPDO)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility RPDOTransmissionTypesVisibility
        {
            get
            {
                // Mirror of the TPDO check: the RPDO choices are visible only for an RPDO.
                if (this._currentPDO.PDOType != PDOType.RPDO)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Translates between the TransmissionType enum and the position in a six-entry selector
        /// list (0–5). The getter and the setter must list the types in the same order, or a
        /// selection would read back as a different entry.
        /// </summary>
        public int CurrentPDOTransmissionTypeIndex
        {
            get 
            {
                // The enum is cast to int so the case labels can be the int values of the enum
                // members.
                switch ((int)_currentPDO.TransmissionType)
                {
                    case ((int)PDOTransmissionType.AcyclicUncSynchronous):
                        return 0;
                    case ((int)PDOTransmissionType.CyclicSynchronous):
                        return 1;
                    case ((int)PDOTransmissionType.FirstEventRemote):
                        return 2;
                    case ((int)PDOTransmissionType.FirstEventMC):
                        return 3;
                    case ((int)PDOTransmissionType.CyclicSemiSynchronous):
                        return 4;
                    case ((int)PDOTransmissionType.CyclicAsynchronous):
                        return 5;
                    default:
                        // Any transmission type outside the six listed maps to 0, so it displays
                        // the same as AcyclicUncSynchronous. For example, CyclicSemiSynchronous
                        // gives 4, while an unlisted type gives 0.
                        return 0;
                }
            }
            set 
            {
                int ind = value;
                // An index outside 0–5 matches no case and leaves TransmissionType unchanged, but
                // the notifications and UpdatePDOColor below still run.
                switch (ind)
                {
                    case 0:
                        _currentPDO.TransmissionType = PDOTransmissionType.AcyclicUncSynchronous;
                        break;
                    case 1:
                        _currentPDO.TransmissionType = PDOTransmissionType.CyclicSynchronous;
                        break;
                    case 2:
                        _currentPDO.TransmissionType = PDOTransmissionType.FirstEventRemote;
                        break;
                    case 3:
                        _currentPDO.TransmissionType = PDOTransmissionType.FirstEventMC;
                        break;
                    case 4:
                        _currentPDO.TransmissionType = PDOTransmissionType.CyclicSemiSynchronous;
                        break;
                    case 5:
                        _currentPDO.TransmissionType = PDOTransmissionType.CyclicAsynchronous;
                        break;
                }
                OnPropertyChanged("CurrentPDOTransmissionTypeIndex");
                OnPropertyChanged("TransmissionTypeColor");
                UpdatePDOColor();
            }
        }

        /// <summary>
        /// The event mode is not stored; it is derived from the two times each time it is read.
        /// </summary>
        public int CurrentPDOEventModeIndex
        {
            get
            {
                // The zero check comes first, so EventTime 0 with InhibitTime 0 gives mode 0, not
                // 1. EventTime 10 with InhibitTime 10 gives 1, and EventTime 10 with InhibitTime 5
                // gives 2.
                if (_currentPDO.EventTime == 0)
                {
                    return 0;
                }
                else if(_currentPDO.EventTime == _currentPDO.InhibitTime)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            set
            {
                int ind = value;
                // Mode 0 clears EventTime, and mode 1 copies EventTime into InhibitTime so the
                // getter's equality test holds. Mode 2 changes no field, so the mode read back is
                // still whatever the current times imply.
                switch (ind)
                {
                    case 0:
                        _currentPDO.EventTime = 0;
                        break;
                    case 1:
                        _currentPDO.InhibitTime = _currentPDO.EventTime;
                        break;
                    case 2:
                        break;
                }
                // Either time may have changed, so both time colors are notified along with the
                // index.
                OnPropertyChanged("CurrentPDOEventModeIndex");
                OnPropertyChanged("EventTimeColor");
                OnPropertyChanged("InhibitTimeColor");
                UpdatePDOColor();
            }
        }

        # region Colors

        /// <summary>
        /// Each brush below returns _modified when the working value differs from the last
        /// synchronized value and _base when it matches, which lets the view highlight unsaved
        /// edits field by field.
        /// </summary>
        public Brush PDOActiveColor
        {
            get
            {
                if (_currentPDO.IsActive != _currentPDOSync.IsActive)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush COBIdColor
        {
            get
            {
                if (_currentPDO.COB_ID != _currentPDOSync.COB_ID)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush TransmissionTypeColor
        {
            get
            {
                if (_currentPDO.TransmissionType != _currentPDOSync.TransmissionType)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush NumberOfSYNCToSendPDOColor
        {
            get
            {
                if (_currentPDO.NumberOfSYNCToSendPDO != _currentPDOSync.NumberOfSYNCToSendPDO)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush EventTimeColor
        {
            get
            {
                if (_currentPDO.EventTime != _currentPDOSync.EventTime)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush InhibitTimeColor
        {
            get
            {
                if (_currentPDO.InhibitTime != _currentPDOSync.InhibitTime)
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        /// <summary>
        /// The summary for the selected PDO checks the six scalar fields and then
        /// IsNotMappedParametersSynched for the mapping. Because || stops at the first true, the
        /// mapping check runs only when all six scalars match.
        /// </summary>
        public Brush CurrentPDOColor
        {
            get
            {
                if ((_currentPDO.IsActive != _currentPDOSync.IsActive) ||
                       (_currentPDO.COB_ID != _currentPDOSync.COB_ID) ||
                       (_currentPDO.TransmissionType != _currentPDOSync.TransmissionType) ||
                       (_currentPDO.NumberOfSYNCToSendPDO != _currentPDOSync.NumberOfSYNCToSendPDO) ||
                       (_currentPDO.EventTime != _currentPDOSync.EventTime) ||
                       (_currentPDO.InhibitTime != _currentPDOSync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_currentPDO)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        /// <summary>
        /// TPDO1Color and the seven getters after it repeat the summary test against one fixed
        /// working/sync pair each, so every PDO entry can show pending changes even when it is not
        /// the selected one. A newly compared field has to be added to all nine summary tests.
        /// </summary>
        public Brush TPDO1Color
        {
            get
            {
                if ((_tpdo1.IsActive != _tpdo1Sync.IsActive) ||
                       (_tpdo1.COB_ID != _tpdo1Sync.COB_ID) ||
                       (_tpdo1.TransmissionType != _tpdo1Sync.TransmissionType) ||
                       (_tpdo1.NumberOfSYNCToSendPDO != _tpdo1Sync.NumberOfSYNCToSendPDO) ||
                       (_tpdo1.EventTime != _tpdo1Sync.EventTime) ||
                       (_tpdo1.InhibitTime != _tpdo1Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_tpdo1)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush TPDO2Color
        {
            get
            {
                if ((_tpdo2.IsActive != _tpdo2Sync.IsActive) ||
                       (_tpdo2.COB_ID != _tpdo2Sync.COB_ID) ||
                       (_tpdo2.TransmissionType != _tpdo2Sync.TransmissionType) ||
                       (_tpdo2.NumberOfSYNCToSendPDO != _tpdo2Sync.NumberOfSYNCToSendPDO) ||
                       (_tpdo2.EventTime != _tpdo2Sync.EventTime) ||
                       (_tpdo2.InhibitTime != _tpdo2Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_tpdo2)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush TPDO3Color
        {
            get
            {
                if ((_tpdo3.IsActive != _tpdo3Sync.IsActive) ||
                       (_tpdo3.COB_ID != _tpdo3Sync.COB_ID) ||
                       (_tpdo3.TransmissionType != _tpdo3Sync.TransmissionType) ||
                       (_tpdo3.NumberOfSYNCToSendPDO != _tpdo3Sync.NumberOfSYNCToSendPDO) ||
                       (_tpdo3.EventTime != _tpdo3Sync.EventTime) ||
                       (_tpdo3.InhibitTime != _tpdo3Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_tpdo3)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush TPDO4Color
        {
            get
            {
                if ((_tpdo4.IsActive != _tpdo4Sync.IsActive) ||
                       (_tpdo4.COB_ID != _tpdo4Sync.COB_ID) ||
                       (_tpdo4.TransmissionType != _tpdo4Sync.TransmissionType) ||
                       (_tpdo4.NumberOfSYNCToSendPDO != _tpdo4Sync.NumberOfSYNCToSendPDO) ||
                       (_tpdo4.EventTime != _tpdo4Sync.EventTime) ||
                       (_tpdo4.InhibitTime != _tpdo4Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_tpdo4)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush RPDO1Color
        {
            get
            {
                if ((_rpdo1.IsActive != _rpdo1Sync.IsActive) ||
                       (_rpdo1.COB_ID != _rpdo1Sync.COB_ID) ||
                       (_rpdo1.TransmissionType != _rpdo1Sync.TransmissionType) ||
                       (_rpdo1.NumberOfSYNCToSendPDO != _rpdo1Sync.NumberOfSYNCToSendPDO) ||
                       (_rpdo1.EventTime != _rpdo1Sync.EventTime) ||
                       (_rpdo1.InhibitTime != _rpdo1Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_rpdo1)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush RPDO2Color
        {
            get
            {
                if ((_rpdo2.IsActive != _rpdo2Sync.IsActive) ||
                       (_rpdo2.COB_ID != _rpdo2Sync.COB_ID) ||
                       (_rpdo2.TransmissionType != _rpdo2Sync.TransmissionType) ||
                       (_rpdo2.NumberOfSYNCToSendPDO != _rpdo2Sync.NumberOfSYNCToSendPDO) ||
                       (_rpdo2.EventTime != _rpdo2Sync.EventTime) ||
                       (_rpdo2.InhibitTime != _rpdo2Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_rpdo2)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush RPDO3Color
        {
            get
            {
                if ((_rpdo3.IsActive != _rpdo3Sync.IsActive) ||
                       (_rpdo3.COB_ID != _rpdo3Sync.COB_ID) ||
                       (_rpdo3.TransmissionType != _rpdo3Sync.TransmissionType) ||
                       (_rpdo3.NumberOfSYNCToSendPDO != _rpdo3Sync.NumberOfSYNCToSendPDO) ||
                       (_rpdo3.EventTime != _rpdo3Sync.EventTime) ||
                       (_rpdo3.InhibitTime != _rpdo3Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_rpdo3)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }
        public Brush RPDO4Color
        {
            get
            {
                if ((_rpdo4.IsActive != _rpdo4Sync.IsActive) ||
                       (_rpdo4.COB_ID != _rpdo4Sync.COB_ID) ||
                       (_rpdo4.TransmissionType != _rpdo4Sync.TransmissionType) ||
                       (_rpdo4.NumberOfSYNCToSendPDO != _rpdo4Sync.NumberOfSYNCToSendPDO) ||
                       (_rpdo4.EventTime != _rpdo4Sync.EventTime) ||
                       (_rpdo4.InhibitTime != _rpdo4Sync.InhibitTime) ||
                       (IsNotMappedParametersSynched(_rpdo4)))
                {
                    return this._modified;
                }
                else
                {
                    return this._base;
                }
            }
        }


        #endregion

        #endregion

        #region Interface methods

        // Gets if the viewmodel can be populated in a region                             
        public Boolean IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism hand any navigation request for this view to an existing
            // instance in the region instead of creating a new one.
            return true;
        }

        // When navigating into this viemwodel, parameters and delegates are trigered
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is set up: _myMC is not assigned, no delegates or
            // toolbar icons are added, and no parameters are read.
            if (navigationContext.Parameters["ID"] != null)
            {
                String id = navigationContext.Parameters["ID"];

                // _myMC is the drive used by the toolbar commands and by the connection check in
                // OnNavigatedFrom.
                _myMC = _mcManager.getOnlineMCByName(id);
                _mcManager.CurrentDriveInfo.Name = id; 


                // The menu's get and save actions are routed to this view model's GetParameters
                // and SaveParameters.
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                addToolbarIcons();
                // Parameters are read only after the delegates and toolbar icons are in place.
                GetParameters();
            }
        }

        // When navigating from this viewmodel, some things must be restored
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                // When the connection is lost, both the review and the save are skipped, but the
                // finally block still removes the icons and calls the delegate registration with
                // null.
                if (_myMC.ConnectionLost == false)
                {
                    //se compara si hay valores para salvar
                    if (AreNotSynchedValues())
                    {
                        // CreateSavingValues(true) builds the list of pending values, and
                        // SaveValuesCommand is passed along with it. The review becomes the
                        // context of MainRegion before the modal window opens, and ShowDialog
                        // blocks until that window closes.
                        var review = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = review;
                        LeaveSettingWindow reviewWindow = new LeaveSettingWindow { Header = "Values Review", WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = (ContentControl)Application.Current.MainWindow, ResizeMode = ResizeMode.NoResize };
                        reviewWindow.ShowDialog();
                    }

                    // SaveParameters runs whether or not the review window was shown.
                    SaveParameters();
                }

                


            }
            catch (System.Exception error)
            {
                // Any exception from the review, the dialog or the save is shown to the user
                // instead of stopping navigation.
                ShowError("Error found", error.Message);
            }
            finally
            {
                // This cleanup sits in finally so it runs even when the save or the dialog throws.
                removeToolbarIcons();

                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }

        }

        // Gets if the viewmodel must be unloaded when be inactive                         
        public bool KeepAlive{ get { return false; } }
        #endregion

        #region Toolbar Commands Implementation

        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// The button's current text is the only state: if it reads EnableMotorText, the drive is
        /// moved to OperationEnabled and the button switches to the disable text, image and
        /// tooltip; if it reads DisableMotorText, the drive goes back to SwitchOn. The button is
        /// updated only after setStateMachine returns, so when that call throws, the button keeps
        /// its old look and the error is shown.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            //Search for the ToolbarButton that called us            
            ToolbarButton b = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (b != null)
            {
                try
                {
                    //Depending of the text, it works different
                    if (b.Text == ResourceTexts.EnableMotorText)
                    {
                        // With no drive assigned, the click does nothing and the button is left
                        // unchanged.
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            b.setText(ResourceTexts.DisableMotorText);
                            b.setImage("../Resources/toolbar_disable.png");
                            b.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (b.Text == ResourceTexts.DisableMotorText && _myMC != null)
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                        b.setText(ResourceTexts.EnableMotorText);
                        b.setImage("../Resources/toolbar_enable.png");
                        b.setToolTip(ResourceTexts.EnableMotorDescriptionText);

                    }
                }
                catch (Exception error)
                {
                    ShowError("Error found", error.Message);
                }
            }


        }

        public ICommand FaultResetCommand { get; private set; }

        /// <summary>
        /// Moving the drive to SwitchOnDisabled acts as the fault reset. Afterwards the fault
        /// button is disabled and the enable button is re-enabled. Nothing happens unless both
        /// buttons and _myMC exist.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            //Search for the ToolbarButton that called us            
            ToolbarButton faultButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (faultButton != null && enableButton != null && _myMC != null)
            {
                //Fault reset sent and switch to on disable
                try
                {
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    faultButton.IsEnabled = false;
                    enableButton.IsEnabled = true;
                }
                catch
                {
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }

        public ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// Reading from the drive would overwrite edited values, so when values are unsynced the
        /// user is asked first with a Yes/No window. When nothing is pending, the read goes ahead
        /// directly.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                string title = "Upload from drive";
                string msg  = "Actual modified values will be lost.\nContinue anyway?";
                //Cuadro de dijalogo
                UserInteractionWindow userWindow = new UserInteractionWindow(UserWindowType.YesNo, title, msg);
                userWindow.Owner = (ContentControl)Application.Current.MainWindow;
                userWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The handler is attached before ShowDialog so it runs when the window closes,
                // whichever choice the user makes.
                userWindow.Closed += this.OnClosedRead;
                userWindow.ShowDialog();
            }
            else
            {
                // Called directly with null sender and args, so OnClosedRead has to work with both
                // being null.
                OnClosedRead(null, null);
            }
        }
        #endregion
    }
}

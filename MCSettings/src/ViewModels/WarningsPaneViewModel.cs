/*
 * Keeps the warning list of the controller that last reported warnings and navigates the main
 * region to a warning's detail page. The constructor registers UpdateWarningsList as the current
 * drive's warnings delegate. Each call with a controller name replaces the list with that
 * controller's ConfigHelper.Warnings, or sets it to null when the controller is not online.
 * GoToPage builds a relative URI from the message's PageUri and a query holding the current
 * drive's name and type.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows.Threading;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;

using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// ViewModel for listing warnings
    /// </summary>
    public class WarningsPaneViewModel : ViewModelBase
    {
        #region Fields
        private readonly IRegionManager _regionManager;

        private MCManagerClass _mcManager;

        private ObservableCollection<WarningMessage> _warningMessages;

        #endregion //Fields

        #region Constructor
        public WarningsPaneViewModel()
        {
            //Region manager to navigate to tool tabs for detailed warning info
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Access MotionController
            _mcManager = MCManagerClass.Instance;

            // The list stays null until the first warnings update arrives.
            _warningMessages = null;
            // Assigned with "=", so this replaces any delegate set earlier on CurrentDriveInfo.
            _mcManager.CurrentDriveInfo.WarningsDelegate = new UpdateWarningsDelegate(UpdateWarningsList);
        }
        #endregion //Constructor
        #region Properties
        public string WarningImage
        {
            // A relative resource path for the warning icon, the same for every message.
            get { return "../Resources/warning_small.png"; }
        }

        public ObservableCollection<WarningMessage> WarningMessages
        {
            get { return _warningMessages; }
            set
            {
                _warningMessages = value;
                this.OnPropertyChanged("WarningMessages");
            }
        }
        #endregion // Properties
        #region Private Methods
        public void UpdateWarningsList(string sControllerName)
        {
            //Get the MotionController instance for which the warning is received
            MotionController drive = _mcManager.getOnlineMCByName(sControllerName);
            //If drive is not found (not online), just return
            if (drive == null)
            {
                // Set to null rather than to an empty collection, so a binding sees no source at
                // all.
                WarningMessages = null;
                return;
            }
            //Update warning list
            WarningMessages = drive.ConfigHelper.Warnings;
        }
        #endregion //Private Methods - On Event

        #region Internal Methods

        internal void GoToPage(WarningMessage message)
        {
            //Construct URI with default parameters
            UriQuery navQuery = new UriQuery();
            //Add Controller name and controller type
            navQuery.Add("ID", MCManagerClass.Instance.CurrentDriveInfo.Name);
            // Type is always XLR8, whatever kind of drive is current.
            navQuery.Add("Type", MotionControllerType.XLR8.ToString());

            // The query text is appended directly to PageUri, so PageUri must not already carry a
            // query, and the result must be a valid relative URI.
            _regionManager.RequestNavigate("MainRegion", new Uri(message.PageUri + navQuery.ToString(), UriKind.Relative));
        }

        #endregion //Internal Methods
    }
}

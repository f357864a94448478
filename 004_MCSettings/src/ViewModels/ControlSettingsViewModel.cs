using System;
using System.Windows;
using MCManager.Models;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// View model of the Control Functions page: it tells the view whether position and velocity
    /// units can be estimated from the drive's feedbacks, for the warning tooltips of its boxes.
    /// </summary>
    public class ControlSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private Visibility _positionUnitsWarningVisibility = Visibility.Collapsed;
        private Visibility _velocityUnitsWarningVisibility = Visibility.Collapsed;

        public ControlSettingsViewModel()
        {
            _mcManager = MCManagerClass.Instance;
        }

        #region Properties

        public string PositionUnitsWarningMessage
        {
            get { return "Position units cannot be estimated from Feedback"; }
        }

        public string VelocityUnitsWarningMessage
        {
            get { return "Velocity units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Visible when no position feedback is active.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get { return _positionUnitsWarningVisibility; }
            set
            {
                _positionUnitsWarningVisibility = value;
                OnPropertyChanged("PositionUnitsWarningVisibility");
            }
        }

        /// <summary>
        /// Visible when no velocity feedback is active.
        /// </summary>
        public Visibility VelocityUnitsWarningVisibility
        {
            get { return _velocityUnitsWarningVisibility; }
            set
            {
                _velocityUnitsWarningVisibility = value;
                OnPropertyChanged("VelocityUnitsWarningVisibility");
            }
        }

        public UpdateTooltipsDelegate UpdateTooltips { get; set; }

        public DisableTooltipsDelegate DisableTooltips { get; set; }

        #endregion

        #region INavigationAware Members

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string ID = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(ID);
                _mcManager.CurrentDriveInfo.Name = ID;

                PositionUnitsWarningVisibility = _myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC) ? Visibility.Collapsed : Visibility.Visible;
                VelocityUnitsWarningVisibility = _myMC.ConfigHelper.FeedbacksSettings.IsVelocityFeedBackActive(_myMC) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (DisableTooltips != null)
            {
                DisableTooltips();
            }
        }

        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion
    }
}

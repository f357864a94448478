/*
 * The control functions page: following error window (0x6065), position window (0x6067),
 * velocity window (0x606D) and velocity threshold (0x606F). The drive holds them in native units
 * (counts); the page shows them in the drive's position and velocity units, and its view warns on
 * their boxes while those units can't be estimated from the feedbacks.
 */
using System.Windows;
using System.Windows.Media;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    public class ControlSettingsViewModel : SettingsPageViewModel
    {
        private const string sCErrorWindow = "Following error window";
        private const string sCPositionWindow = "Position window";
        private const string sCVelocityWindow = "Velocity window";
        private const string sCVelocityThreshold = "Velocity threshold";

        // Values in native units, as the drive objects' text.
        private string _errorWindow;
        private string _positionWindow;
        private string _velocityWindow;
        private string _velocityThreshold;

        #region Properties

        public double ErrorWindow
        {
            get { return positionToUser(_errorWindow); }
            set { _errorWindow = positionToNative(value); OnValueEdited("ErrorWindow"); }
        }

        public Brush ErrorWindowColor
        {
            get { return ValueColor(sCErrorWindow); }
        }

        public double PositionWindow
        {
            get { return positionToUser(_positionWindow); }
            set { _positionWindow = positionToNative(value); OnValueEdited("PositionWindow"); }
        }

        public Brush PositionWindowColor
        {
            get { return ValueColor(sCPositionWindow); }
        }

        public double VelocityWindow
        {
            get { return velocityToUser(_velocityWindow); }
            set { _velocityWindow = velocityToNative(value); OnValueEdited("VelocityWindow"); }
        }

        public Brush VelocityWindowColor
        {
            get { return ValueColor(sCVelocityWindow); }
        }

        public double VelocityThreshold
        {
            get { return velocityToUser(_velocityThreshold); }
            set { _velocityThreshold = velocityToNative(value); OnValueEdited("VelocityThreshold"); }
        }

        public Brush VelocityThresholdColor
        {
            get { return ValueColor(sCVelocityThreshold); }
        }

        public string PositionUnits
        {
            get { return (_myMC != null) ? _myMC.ConfigHelper.UnitsSettings.PositionUnit : ""; }
        }

        public string VelocityUnits
        {
            get { return (_myMC != null) ? _myMC.ConfigHelper.UnitsSettings.VelocityUnit : ""; }
        }

        public string PositionUnitsWarningMessage
        {
            get { return "Position units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Visible when no position feedback is active.
        /// </summary>
        public Visibility PositionUnitsWarningVisibility
        {
            get { return ((_myMC != null) && !_myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string VelocityUnitsWarningMessage
        {
            get { return "Velocity units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Visible when no velocity feedback is active.
        /// </summary>
        public Visibility VelocityUnitsWarningVisibility
        {
            get { return ((_myMC != null) && !_myMC.ConfigHelper.FeedbacksSettings.IsVelocityFeedBackActive(_myMC)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Control Functions"; }
        }

        protected override void CreateValues()
        {
            _myMC.UnitsConverter.calculateResolution();
            AddValue(sCErrorWindow, "0x6065", "0x00", PositionUnits, () => _errorWindow, v => _errorWindow = v, v => positionToUser(v).ToString());
            AddValue(sCPositionWindow, "0x6067", "0x00", PositionUnits, () => _positionWindow, v => _positionWindow = v, v => positionToUser(v).ToString());
            AddValue(sCVelocityWindow, "0x606D", "0x00", VelocityUnits, () => _velocityWindow, v => _velocityWindow = v, v => velocityToUser(v).ToString());
            AddValue(sCVelocityThreshold, "0x606F", "0x00", VelocityUnits, () => _velocityThreshold, v => _velocityThreshold = v, v => velocityToUser(v).ToString());
        }

        private double positionToUser(string value)
        {
            return (_myMC != null) ? _myMC.UnitsConverter.positionNativeToUser(ToNumber(value), PositionUnits) : ToNumber(value);
        }

        private string positionToNative(double value)
        {
            return FromNumber((_myMC != null) ? _myMC.UnitsConverter.positionUserToNative(value, PositionUnits) : value, DataTypeValue.UNSIGNED32);
        }

        private double velocityToUser(string value)
        {
            return (_myMC != null) ? _myMC.UnitsConverter.velocityNativeToUser(ToNumber(value), VelocityUnits) : ToNumber(value);
        }

        private string velocityToNative(double value)
        {
            return FromNumber((_myMC != null) ? _myMC.UnitsConverter.velocityUserToNative(value, VelocityUnits) : value, DataTypeValue.UNSIGNED16);
        }
    }
}

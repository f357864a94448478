/*
 * The control functions page: following error window (0x6065), position window (0x6067),
 * velocity window (0x606D) and velocity threshold (0x606F). The drive holds them in native units
 * (counts); the page shows them in the drive's position and velocity units, and its view warns on
 * their boxes while those units can't be estimated from the feedbacks.
 */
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
            get { return PositionToUser(_errorWindow); }
            set { _errorWindow = PositionToNative(value, DataTypeValue.UNSIGNED32); OnValueEdited("ErrorWindow"); }
        }

        public Brush ErrorWindowColor
        {
            get { return ValueColor(sCErrorWindow); }
        }

        public double PositionWindow
        {
            get { return PositionToUser(_positionWindow); }
            set { _positionWindow = PositionToNative(value, DataTypeValue.UNSIGNED32); OnValueEdited("PositionWindow"); }
        }

        public Brush PositionWindowColor
        {
            get { return ValueColor(sCPositionWindow); }
        }

        public double VelocityWindow
        {
            get { return VelocityToUser(_velocityWindow); }
            set { _velocityWindow = VelocityToNative(value, DataTypeValue.UNSIGNED16); OnValueEdited("VelocityWindow"); }
        }

        public Brush VelocityWindowColor
        {
            get { return ValueColor(sCVelocityWindow); }
        }

        public double VelocityThreshold
        {
            get { return VelocityToUser(_velocityThreshold); }
            set { _velocityThreshold = VelocityToNative(value, DataTypeValue.UNSIGNED16); OnValueEdited("VelocityThreshold"); }
        }

        public Brush VelocityThresholdColor
        {
            get { return ValueColor(sCVelocityThreshold); }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Control Functions"; }
        }

        protected override void CreateValues()
        {
            _myMC.UnitsConverter.calculateResolution();
            AddValue(sCErrorWindow, "0x6065", "0x00", PositionUnits, () => _errorWindow, v => _errorWindow = v, v => PositionToUser(v).ToString());
            AddValue(sCPositionWindow, "0x6067", "0x00", PositionUnits, () => _positionWindow, v => _positionWindow = v, v => PositionToUser(v).ToString());
            AddValue(sCVelocityWindow, "0x606D", "0x00", VelocityUnits, () => _velocityWindow, v => _velocityWindow = v, v => VelocityToUser(v).ToString());
            AddValue(sCVelocityThreshold, "0x606F", "0x00", VelocityUnits, () => _velocityThreshold, v => _velocityThreshold = v, v => VelocityToUser(v).ToString());
        }
    }
}

/*
 * The command sources page: the source of the motion command (0x2430) among the sources the drive
 * supports, the values of the analog input and PWM quick tests, and the ways to the IO, motion and
 * system limits pages, where the inputs and the motion range are configured.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using COMMNETAPI;
using MCManager.Models;
using MCManager.Models.Enums;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;

namespace MCSettings.ViewModels
{
    public class SourcesSettingsViewModel : SettingsPageViewModel
    {
        private const string sCCommandSource = "Command source";

        private SettingsSources _settings;
        private double _analogInputQuickTest;
        private double _pwmQuickTest;

        public SourcesSettingsViewModel()
        {
            _settings = new SettingsSources();
            IONavigationCommand = new DelegateCommand<object>(arg => navigate("IO", "IOSettings"));
            MotionSettingNavigationCommand = new DelegateCommand<object>(arg => navigate("Motion", "MotionSettings"));
            SystemLimitsSettingNavigationCommand = new DelegateCommand<object>(arg => navigate("System Limits", "LimitsSettings"));
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.SourcesImage, null); }
        }

        public CommandSources CommandSource
        {
            get { return (CommandSources)(int)ToNumber(_settings.CommandSource); }
            set
            {
                _settings.CommandSource = ((int)value).ToString();
                OnValueEdited("CommandSource");
            }
        }

        public Brush CommandSourceColor
        {
            get { return ValueColor(sCCommandSource); }
        }

        /// <summary>
        /// The command sources the drive supports (all of them when it can't tell).
        /// </summary>
        public IEnumerable<CommandSources> SupportedCommandSourcesGet()
        {
            List<ECommandSourcesManaged> supported = null;
            try
            {
                supported = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cDriveCapabilities.SupportedCommandSources;
            }
            catch (Exception)
            {
                supported = null;
            }
            foreach (CommandSources source in Enum.GetValues(typeof(CommandSources)))
            {
                if ((supported == null) || supported.Contains((ECommandSourcesManaged)(int)source))
                {
                    yield return source;
                }
            }
        }

        /// <summary>
        /// Analog input of the quick test, in % of its range.
        /// </summary>
        public double AnalogInputQuickTest
        {
            get { return _analogInputQuickTest; }
            set { _analogInputQuickTest = value; UpdateAnalogInputQuickTest(); }
        }

        /// <summary>
        /// PWM duty of the quick test, in %.
        /// </summary>
        public double PWMQuickTest
        {
            get { return _pwmQuickTest; }
            set { _pwmQuickTest = value; UpdatePWMQuickTest(); }
        }

        #endregion

        #region Commands

        public ICommand IONavigationCommand { get; private set; }

        public ICommand MotionSettingNavigationCommand { get; private set; }

        public ICommand SystemLimitsSettingNavigationCommand { get; private set; }

        public void UpdateAnalogInputQuickTest()
        {
            OnPropertyChanged("AnalogInputQuickTest");
        }

        public void UpdatePWMQuickTest()
        {
            OnPropertyChanged("PWMQuickTest");
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Command Source"; }
        }

        protected override void CreateValues()
        {
            _settings = _myMC.ConfigHelper.SourcesSettings;
            AddValue(sCCommandSource, "0x2430", "0x00", "-", () => _settings.CommandSource, v => _settings.CommandSource = v, v => ((CommandSources)(int)ToNumber(v)).ToString());
        }

        protected override void OnValuesChanged()
        {
            base.OnValuesChanged();
            OnPropertyChanged("SupportedCommandSources");
        }

        /// <summary>
        /// Selects the page's node under the drive's settings in the tree and opens the page.
        /// </summary>
        private void navigate(string node, string view)
        {
            Tree.Instance.SelectNode("Online Drives/" + _myMC.Name + "/Settings/" + node);
            UriQuery uri = new UriQuery();
            uri.Add("ID", _myMC.NavInfo.object_id);
            uri.Add("Type", _myMC.NavInfo.type.ToString());
            _regionManager.RequestNavigate("MainRegion", new Uri(view + uri.ToString(), UriKind.Relative));
        }
    }
}

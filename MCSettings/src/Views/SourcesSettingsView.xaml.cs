/*
 * Code-behind for the command-sources settings view. It exposes the view model's supported command
 * sources through an ObjectDataProvider resource and refreshes that resource when the view model
 * reports a change. Clicks forward to navigation commands, and slider changes forward to
 * quick-test updates. One shared RadToolTip shows motion warnings and is closed by a one-second
 * timer after the pointer leaves. A separate ToolTip on StepValueBox is opened or closed in code
 * to match the view model's position-units warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MCSettings.ViewModels;
using System.ComponentModel;
using Telerik.Windows;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SourcesSettingsView.xaml
    /// </summary>
    public partial class SourcesSettingsView : UserControl
    {
        /// <summary>
        /// Key used to store and look up the StepValueBox tooltip in _tooltips; it is also assigned
        /// as that ToolTip's Name.
        /// </summary>
        private const string sCStepValueTooltip = "StepValueTooltip";

        // View Model
        private SourcesSettingsViewModel _vm;

        /// <summary>
        /// One tooltip is reused for both motion-warning images and is retargeted to whichever
        /// image the pointer enters.
        /// </summary>
        private Telerik.Windows.Controls.RadToolTip _radToolTip;
        /// <summary>
        /// Enabled when the pointer leaves an image or the tooltip, and disabled when it enters
        /// either. Moving the pointer from an image onto the tooltip therefore keeps the tooltip
        /// open.
        /// </summary>
        private System.Timers.Timer _toolTipTimer;

        /// <summary>
        /// Tooltips keyed by name, so DisableAllTooltips can close every one of them.
        /// </summary>
        private Dictionary<string, ToolTip> _tooltips;

        public SourcesSettingsView()
        {
            InitializeComponent();
            ((ObjectDataProvider)this.FindResource("supportedCommandSources")).ObjectInstance = this;

            _vm = new SourcesSettingsViewModel();
            _vm.PropertyChanged += new PropertyChangedEventHandler(_vm_PropertyChanged);

            this.DataContext = _vm;

            // CreateTooltips reads _vm.PositionUnitsWarningMessage, so it must run after the view
            // model is created.
            CreateTooltips();

            InitializeInteractiveToolTips();
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the view model reports a new supported-sources list, the provider is refreshed
            // so its consumers requery it. Other property changes are ignored.
            if (String.Equals(e.PropertyName, "SupportedCommandSources"))
            {
                ((ObjectDataProvider)this.FindResource("supportedCommandSources")).Refresh();
            }
        }

        /// <summary>
        /// Enumerates lazily: the view model is queried only when the result is iterated. A null
        /// view model or a null list yields an empty sequence. SupportedCommandSourcesGet is called
        /// twice, once for the null check and once to iterate.
        /// </summary>
        public IEnumerable<MCManager.Models.Enums.CommandSources> GetSupportedCommandSources()
        {
            if (_vm != null && _vm.SupportedCommandSourcesGet() != null)
            {
                foreach (var commandSource in _vm.SupportedCommandSourcesGet())
                {
                    yield return commandSource;
                }
            }
        }

        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("http://doc.example/display/i02201/Command+Sources");
        }


        #region Mouse Events
        /// <summary>
        /// Launch event to open IO Settings view
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Mouse Button Event Args
        /// </param>
        private void Configure_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.IONavigationCommand.Execute(null);
        }

        /// <summary>
        /// Launch event to open Motion Settings view
        /// </summary>
        /// <param name="sender">
        /// Sender object
        /// </param>
        /// <param name="e">
        /// Mouse Button Event Args
        /// </param>
        private void ConfigureMotion_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.MotionSettingNavigationCommand.Execute(null);
        }
        #endregion

        #region Events
        /// <summary>
        /// The null check covers slider events raised before the constructor assigns _vm, for
        /// example during InitializeComponent.
        /// </summary>
        private void quickTestSlider_SelectionChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_vm != null)
            {
                 _vm.UpdateAnalogInputQuickTest();
            }
        }

        private void quickTestPWMSlider_SelectionChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.UpdatePWMQuickTest();
            }
        }
        #endregion

        #region Helpers
        private void InitializeInteractiveToolTips()
        {  
            this.Unloaded += new RoutedEventHandler(SourcesSettingsView_Unloaded);

            // New Tooltip - WARNING MOTION
            _radToolTip = new Telerik.Windows.Controls.RadToolTip();
            // Relative placement combined with a HorizontalOffset equal to the image width puts
            // the tooltip just right of its target image.
            _radToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;

            _radToolTip.MouseEnter += new MouseEventHandler(_radToolTip_MouseEnter);
            _radToolTip.MouseLeave += new MouseEventHandler(_radToolTip_MouseLeave);

            // ViewModel
            _radToolTip.Content = _vm;
            // The content is the view model itself, rendered by the WarningMotionToolTipTemplate
            // resource; if that resource is missing, the as-cast leaves ContentTemplate null.
            _radToolTip.ContentTemplate = this.Resources["WarningMotionToolTipTemplate"] as DataTemplate;

            // Timer
            _toolTipTimer = new System.Timers.Timer();
            _toolTipTimer.Elapsed += new System.Timers.ElapsedEventHandler(_toolTipTimer_Elapsed);
            // With AutoReset and a 1000 ms interval, the close runs every second while the timer
            // is enabled. Only the mouse-enter handlers and Unloaded stop it.
            _toolTipTimer.AutoReset = true;
            _toolTipTimer.Interval = 1000;
            _toolTipTimer.Enabled = false;
        }

        // Motion Range
        private void motionRangeClickablePanel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Motion range, motion offset and the system-limits panel all open the same system
            // limits settings.
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        // Motion Offset
        private void motionOffsetClickablePanel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        private void systemLimitsPanel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _vm.SystemLimitsSettingNavigationCommand.Execute(null);
        }

        private void _toolTipTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so closing the WPF
            // tooltip is marshalled to the UI thread with a blocking Dispatcher.Invoke.
            this.Dispatcher.Invoke(new System.Action(() =>
                {
                    _radToolTip.IsOpen = false;
                }
            ));
        }

        private void _radToolTip_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }

        private void _radToolTip_MouseEnter(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = false;
        }

        private void SourcesSettingsView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer when the view is unloaded, so Elapsed no longer fires.
            _toolTipTimer.Enabled = false;
        }

        private void analogInputMotionWarningImage_MouseEnter(object sender, MouseEventArgs e)
        {
            // Closing before retargeting and reopening moves the shared tooltip to this image even
            // while it is showing beside the PWM image.
            _radToolTip.IsOpen = false;
            _radToolTip.PlacementTarget = analogInputMotionWarningImage;
            _radToolTip.HorizontalOffset = analogInputMotionWarningImage.Width;
            _radToolTip.IsOpen = true;

            // Cancels any close countdown started by leaving the other image or the tooltip.
            _toolTipTimer.Enabled = false;
        }

        private void analogInputMotionWarningImage_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }

        /// <summary>
        /// Same as the analog handler, but retargets the shared tooltip to the PWM warning image.
        /// </summary>
        private void pwmMotionWarningImage_MouseEnter(object sender, MouseEventArgs e)
        {
            _radToolTip.IsOpen = false;
            _radToolTip.PlacementTarget = pwmMotionWarningImage;
            _radToolTip.HorizontalOffset = pwmMotionWarningImage.Width;
            _radToolTip.IsOpen = true;

            _toolTipTimer.Enabled = false;
        }

        private void pwmMotionWarningImage_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTipTimer.Enabled = true;
        }

        private void CreateTooltips()
        {
            _tooltips = new System.Collections.Generic.Dictionary<string, ToolTip>();

            ToolTip positionUnitsTooltip = new ToolTip();
            positionUnitsTooltip.Content = _vm.PositionUnitsWarningMessage;
            positionUnitsTooltip.Name = sCStepValueTooltip;
            positionUnitsTooltip.PlacementTarget = StepValueBox;
            positionUnitsTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            // Shifts the tooltip right by StepValueBox's Width, so it appears beside the box.
            positionUnitsTooltip.HorizontalOffset = StepValueBox.Width;

            StepValueBox.PreviewKeyDown += new KeyEventHandler(StepValueBox_PreviewKeyDown);
            StepValueBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(StepValueBox_LostKeyboardFocus);
            StepValueBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(StepValueBox_GotKeyboardFocus);
            StepValueBox.MouseEnter += new MouseEventHandler(StepValueBox_MouseEnter);

            StepValueBox.ToolTip = positionUnitsTooltip;
            _tooltips[positionUnitsTooltip.Name] = positionUnitsTooltip;
            // Disables hover display, so this tooltip opens and closes only through code:
            // UpdateStepValueTooltip and the focus and mouse handlers.
            ToolTipService.SetIsEnabled(StepValueBox, false);
        }

        private void StepValueBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering closes the tooltip and disables hover display again, so the warning is
            // shown only through keyboard focus and key presses.
            ToolTipService.SetIsEnabled(StepValueBox, false);
            _tooltips[sCStepValueTooltip].IsOpen = false;
        }

        private void StepValueBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Runs on the tunnelling PreviewKeyDown, before the key reaches the box, so it
            // reflects the warning state as it stood before this key.
            UpdateStepValueTooltip();
        }

        private void StepValueBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateStepValueTooltip();
        }

        private void StepValueBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Losing keyboard focus always hides the tooltip, whatever the warning state.
            _tooltips[sCStepValueTooltip].IsOpen = false;
        }

        /// <summary>
        /// Closes only the tooltips registered in _tooltips; the shared motion-warning RadToolTip
        /// is not among them.
        /// </summary>
        public void DisableAllTooltips()
        {
            foreach (var tooltip in _tooltips)
            {
                tooltip.Value.IsOpen = false;
            }
        }

        public void UpdateAllTooltips()
        {
            UpdateStepValueTooltip();
        }

        public void UpdateStepValueTooltip()
        {
            // The tooltip is open exactly when the view model shows the position-units warning;
            // Hidden and Collapsed both close it.
            if (_vm.PositionUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCStepValueTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCStepValueTooltip].IsOpen = false;
            }
        }
        #endregion
    }
}

/*
 * Code-behind for a settings view with three numeric boxes (velocity, acceleration, deceleration),
 * each carrying a warning tooltip that is driven by hand rather than by hover. Automatic tooltip
 * display is turned off on each box, so a tooltip opens or closes only when code sets IsOpen: on
 * focus, on key presses, on Enter in a numeric box, and through two delegates handed to the view
 * model. All tooltips live in one dictionary keyed by the name constants, filled in the
 * constructor before those delegates are given out. For each box, a visible profile warning wins
 * over a visible units warning, and hovering the mouse dismisses the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Telerik.Windows.Controls;

using MCManager.Models;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for ProfileSettingsView.xaml
    /// </summary>
    public partial class ProfileSettingsView : UserControl
    {
        #region Constants
        /// <summary>
        /// These strings are both the dictionary keys and each ToolTip's Name, so renaming one
        /// means keeping both uses in step.
        /// </summary>
        private const string sCProfileVelocityTooltip = "ProfileVelocityTooltip";
        private const string sCProfileAccelerationTooltip = "ProfileAccelerationTooltip";
        private const string sCProfileDecelerationTooltip = "ProfileDecelerationTooltip";
        #endregion

        #region Private vars
        private ProfileSettingsViewModel _vm;

        /// <summary>
        /// Filled by CreateTooltips; every handler and update method indexes it directly, so all
        /// three keys must exist or a KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<string, ToolTip> _tooltips;
        #endregion

        public ProfileSettingsView()
        {
            InitializeComponent();
            _vm = new ProfileSettingsViewModel();
            DataContext = _vm;

            // Tooltips
            CreateTooltips();
            // Assigned after CreateTooltips, so by the time the view model can invoke either
            // delegate the dictionary already holds all three tooltips.
            _vm.DisableTooltips = DisableAllTooltips;
            _vm.UpdateTooltips = UpdateAllTooltips;
        }

        /// <summary>
        /// On Enter, writes the typed text into the control's Value, selects the text for the next
        /// entry, stops the key and refreshes the warnings; any exception, for example a sender
        /// that is not a RadNumericUpDown, is swallowed.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Blank text clears the Value to null instead of being parsed.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        // The displayed text is turned into a double through DataTransformer and
                        // then written back as the control's Value.
                        DataTransformer oGuiDataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = oGuiDataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown numeric = (RadNumericUpDown)sender;
                    // Takes the first TextBox inside the control; if none is found, SelectAll
                    // throws and the catch ends the handler silently, skipping the tooltip
                    // refresh.
                    TextBox itemTextBox = numeric.ChildrenOfType<TextBox>().FirstOrDefault();
                    itemTextBox.SelectAll();
                    // Stops Enter from routing further up the element tree.
                    e.Handled = true;

                    // Re-checks all three tooltips against the view model's warning state now that
                    // a new value has been set.
                    UpdateAllTooltips();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands the fixed help address to Process.Start, which opens it with the system's default
        /// handler.
        /// </summary>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Text blocks can never subscribe to Click events so MouseUp is used instead
            Process.Start("http://doc.example/display/i02201/Profiler");
        }

        /// <summary>
        /// Builds one tooltip per box in the same way: seeded with a units warning, placed relative
        /// to the box and shifted right by its Width, wired to the box's key, focus and mouse
        /// events, stored under its name, and then kept out of automatic hover display.
        /// </summary>
        private void CreateTooltips()
        {
            _tooltips = new Dictionary<string, ToolTip>();

            //
            // Profile Velocity
            //

            ToolTip oProfileVelocityTooltip = new ToolTip() { Content = _vm.VelocityUnitsWarningMessage };
            // Name matches the dictionary key used below.
            oProfileVelocityTooltip.Name = sCProfileVelocityTooltip;
            oProfileVelocityTooltip.PlacementTarget = ProfileVelocityBox;
            oProfileVelocityTooltip.Placement = PlacementMode.Relative;
            // The offset equals the box width, so the tooltip starts at the box's right edge; for
            // a 120-wide box it sits 120 units right of the box's left edge.
            oProfileVelocityTooltip.HorizontalOffset = ProfileVelocityBox.Width;

            // Key presses and gaining focus re-check the warning, losing focus closes it, and
            // mouse entry dismisses it.
            ProfileVelocityBox.PreviewKeyDown += new KeyEventHandler(ProfileVelocityBox_PreviewKeyDown);
            ProfileVelocityBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileVelocityBox_LostKeyboardFocus);
            ProfileVelocityBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileVelocityBox_GotKeyboardFocus);
            ProfileVelocityBox.MouseEnter += new MouseEventHandler(ProfileVelocityBox_MouseEnter);

            ProfileVelocityBox.ToolTip = oProfileVelocityTooltip;
            _tooltips[sCProfileVelocityTooltip] = oProfileVelocityTooltip;

            // Turns off ToolTipService's hover display for this box; the tooltip shows only when
            // IsOpen is set in code.
            ToolTipService.SetIsEnabled(ProfileVelocityBox, false);

            //
            // Profile Acceleration
            //

            ToolTip oProfileAccelerationTooltip = new ToolTip() { Content = _vm.AccelerationUnitsWarningMessage };
            oProfileAccelerationTooltip.Name = sCProfileAccelerationTooltip;
            oProfileAccelerationTooltip.PlacementTarget = ProfileAccelerationBox;
            oProfileAccelerationTooltip.Placement = PlacementMode.Relative;
            oProfileAccelerationTooltip.HorizontalOffset = ProfileAccelerationBox.Width;

            ProfileAccelerationBox.PreviewKeyDown += new KeyEventHandler(ProfileAccelerationBox_PreviewKeyDown);
            ProfileAccelerationBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileAccelerationBox_LostKeyboardFocus);
            ProfileAccelerationBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileAccelerationBox_GotKeyboardFocus);
            ProfileAccelerationBox.MouseEnter += new MouseEventHandler(ProfileAccelerationBox_MouseEnter);

            ProfileAccelerationBox.ToolTip = oProfileAccelerationTooltip;
            _tooltips[sCProfileAccelerationTooltip] = oProfileAccelerationTooltip;

            ToolTipService.SetIsEnabled(ProfileAccelerationBox, false);

            //
            // Profile Deceleration
            //

            ToolTip oProfileDecelerationTooltip = new ToolTip() { Content = _vm.AccelerationUnitsWarningMessage };
            // The deceleration tooltip is seeded with the acceleration units message, the same
            // message its update method falls back to.
            oProfileDecelerationTooltip.Name = sCProfileDecelerationTooltip;
            oProfileDecelerationTooltip.PlacementTarget = ProfileDecelerationBox;
            oProfileDecelerationTooltip.Placement = PlacementMode.Relative;
            oProfileDecelerationTooltip.HorizontalOffset = ProfileDecelerationBox.Width;

            ProfileDecelerationBox.PreviewKeyDown += new KeyEventHandler(ProfileDecelerationBox_PreviewKeyDown);
            ProfileDecelerationBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileDecelerationBox_LostKeyboardFocus);
            ProfileDecelerationBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(ProfileDecelerationBox_GotKeyboardFocus);
            ProfileDecelerationBox.MouseEnter += new MouseEventHandler(ProfileDecelerationBox_MouseEnter);

            ProfileDecelerationBox.ToolTip = oProfileDecelerationTooltip;
            _tooltips[sCProfileDecelerationTooltip] = oProfileDecelerationTooltip;

            ToolTipService.SetIsEnabled(ProfileDecelerationBox, false);
        }

        /// <summary>
        /// Hovering closes an open warning and disables hover display again, so mouse entry
        /// dismisses the tooltip rather than showing it; focus or typing opens it again.
        /// </summary>
        private void ProfileVelocityBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileVelocityBox, false);
            _tooltips[sCProfileVelocityTooltip].IsOpen = false;
        }

        /// <summary>
        /// Every key press in the box re-checks its warning.
        /// </summary>
        private void ProfileVelocityBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileVelocityTooltip();
        }

        /// <summary>
        /// Focusing the box shows its warning at once if one is active.
        /// </summary>
        private void ProfileVelocityBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileVelocityTooltip();
        }

        /// <summary>
        /// Leaving the box closes its tooltip whatever the warning state.
        /// </summary>
        private void ProfileVelocityBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileVelocityTooltip].IsOpen = false;
        }

        /// <summary>
        /// Same dismiss-on-hover behaviour as the velocity box.
        /// </summary>
        private void ProfileAccelerationBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileAccelerationBox, false);
            _tooltips[sCProfileAccelerationTooltip].IsOpen = false;
        }

        private void ProfileAccelerationBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileAccelerationTooltip();
        }

        private void ProfileAccelerationBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileAccelerationTooltip();
        }

        private void ProfileAccelerationBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileAccelerationTooltip].IsOpen = false;
        }

        /// <summary>
        /// Same dismiss-on-hover behaviour as the velocity box.
        /// </summary>
        private void ProfileDecelerationBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileDecelerationBox, false);
            _tooltips[sCProfileDecelerationTooltip].IsOpen = false;
        }

        private void ProfileDecelerationBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileDecelerationTooltip();
        }

        private void ProfileDecelerationBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileDecelerationTooltip();
        }

        private void ProfileDecelerationBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileDecelerationTooltip].IsOpen = false;
        }

        /// <summary>
        /// Closes every tooltip while leaving content and ToolTipService settings unchanged; the
        /// view model reaches it through its DisableTooltips delegate.
        /// </summary>
        public void DisableAllTooltips()
        {
            foreach (KeyValuePair<string, ToolTip> item in _tooltips)
            {
                item.Value.IsOpen = false;
            }
        }

        /// <summary>
        /// Given to the view model as UpdateTooltips and also called after Enter; refreshes the
        /// three boxes in a fixed order.
        /// </summary>
        public void UpdateAllTooltips()
        {
            UpdateProfileVelocityTooltip();
            UpdateProfileAccelerationTooltip();
            UpdateProfileDecelerationTooltip();
        }

        /// <summary>
        /// A visible profile velocity warning takes priority over a visible units warning: if both
        /// are Visible only the profile message shows, and if neither is, the tooltip closes.
        /// Content is replaced each time because the tooltip may still hold the other message.
        /// </summary>
        private void UpdateProfileVelocityTooltip()
        {
            if (_vm.ProfileVelocityWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileVelocityTooltip].Content = _vm.ProfileVelocityWarningMessage;
                _tooltips[sCProfileVelocityTooltip].IsOpen = true;
            }
            else if (_vm.VelocityUnitsWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileVelocityTooltip].Content = _vm.VelocityUnitsWarningMessage;
                _tooltips[sCProfileVelocityTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCProfileVelocityTooltip].IsOpen = false;
            }
        }

        /// <summary>
        /// Same priority as velocity: profile acceleration warning first, then the acceleration
        /// units warning, otherwise closed.
        /// </summary>
        private void UpdateProfileAccelerationTooltip()
        {
            if (_vm.ProfileAccelerationWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileAccelerationTooltip].Content = _vm.ProfileAccelerationWarningMessage;
                _tooltips[sCProfileAccelerationTooltip].IsOpen = true;
            }
            else if (_vm.AccelerationUnitsWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileAccelerationTooltip].Content = _vm.AccelerationUnitsWarningMessage;
                _tooltips[sCProfileAccelerationTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCProfileAccelerationTooltip].IsOpen = false;
            }
        }

        /// <summary>
        /// Profile deceleration warning first; the fallback checks and shows the acceleration units
        /// warning, matching the content the tooltip was seeded with.
        /// </summary>
        private void UpdateProfileDecelerationTooltip()
        {
            if (_vm.ProfileDecelerationWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileDecelerationTooltip].Content = _vm.ProfileDecelerationWarningMessage;
                _tooltips[sCProfileDecelerationTooltip].IsOpen = true;
            }
            else if (_vm.AccelerationUnitsWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCProfileDecelerationTooltip].Content = _vm.AccelerationUnitsWarningMessage;
                _tooltips[sCProfileDecelerationTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCProfileDecelerationTooltip].IsOpen = false;
            }
        }
    }
}

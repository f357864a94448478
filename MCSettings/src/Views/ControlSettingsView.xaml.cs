/*
 * Runs the control settings screen: it creates its own ControlSettingsViewModel as data context
 * and attaches a warning tooltip to each of four input boxes, kept in a dictionary keyed by name
 * constants. Gaining focus or a key press opens a box's tooltip when the view model's matching
 * units-warning visibility is Visible and closes it otherwise. Losing focus closes it, and mouse
 * entry closes it while keeping hover display off. The view model holds DisableAllTooltips and
 * UpdateAllTooltips as delegates so it can close or re-evaluate all four from its side. Numeric
 * boxes commit their text on Return, and a help text opens a documentation page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using MCManager.Models;
using System.Windows.Threading;
using System.Diagnostics;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for ControlSettingsView.xaml
    /// </summary>
    public partial class ControlSettingsView : UserControl
    {
        #region Constants
        /// <summary>
        /// Each name is both the ToolTip's Name and its key in _tooltips; the Update methods look
        /// tooltips up by these keys.
        /// </summary>
        private const string sCErrorWindowTooltip = "ErrorWindowTooltip";
        private const string sCPositionWindowTooltip = "PositionWindowTooltip";
        private const string sCVelocityWindowTooltip = "VelocityWindowTooltip";
        private const string sCVelocityThresholdTooltip = "VelocityThresholdTooltip";
        #endregion

        #region Private Variables
        /// <summary>
        /// Created by the constructor and used as the data context; its warning messages and
        /// visibilities drive every tooltip.
        /// </summary>
        private ControlSettingsViewModel _vm;

        /// <summary>
        /// Filled by CreateTooltips with exactly four entries, one per constant; the tooltip
        /// handlers all index it, so it must be built before any of them runs.
        /// </summary>
        private Dictionary<string, ToolTip> _tooltips;
        #endregion

        #region Constructors
        public ControlSettingsView()
        {
            this.InitializeComponent();
            _vm = new ControlSettingsViewModel();
            DataContext = _vm;

            // Must come after InitializeComponent, which creates the boxes, and after _vm is
            // assigned, because the tooltips read its warning messages.
            CreateTooltips();
            // The view model gets these two methods as delegates only once the dictionary exists,
            // so its calls can close or re-evaluate all four tooltips.
            _vm.DisableTooltips = DisableAllTooltips;
            _vm.UpdateTooltips = UpdateAllTooltips;
        }

        /// <summary>
        /// Commits a numeric box's text on Return: empty text sets Value to null, other text is
        /// converted with DataTransformer.getNumericValueDouble, then the inner text is selected
        /// and the key marked handled.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception, including one from a sender that is not a RadNumericUpDown, is
            // swallowed, leaving the key unhandled.
            try
            {
                RadNumericUpDown numeric = null;

                // Other keys leave before e.Handled is set, so ordinary typing reaches the control
                // unchanged.
                if (e.Key != Key.Return)
                    return;

                if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    (sender as RadNumericUpDown).Value = null;
                else
                {
                    DataTransformer _dataTransformer = new DataTransformer();
                    (sender as RadNumericUpDown).Value = _dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                }

                numeric = (RadNumericUpDown)sender;
                // Selecting the whole text lets the next typed value replace the committed one; if
                // the control has no TextBox child this throws after Value is already set.
                numeric.ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the control functions help page through Process.Start on mouse-up.
        /// </summary>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://doc.example/display/i02201/Control+Functions");
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Builds one tooltip per input box: two carry the position-units warning and two the
        /// velocity-units warning, each placed relative to its box and shifted right by the box's
        /// Width.
        /// </summary>
        private void CreateTooltips()
        {
            ToolTip tt;

            // Content is assigned the message string at this moment, not bound, so a later change
            // to the view model's message does not reach the tooltips.
            _tooltips = new Dictionary<string, ToolTip>();

            //Create error window tool tip
            tt = new ToolTip()
            {
                Content = _vm.PositionUnitsWarningMessage,
                Name = sCErrorWindowTooltip,
                PlacementTarget = this.ErrorWindowBox,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                HorizontalOffset = this.ErrorWindowBox.Width,
            };
            // Key presses and gaining focus re-evaluate the warning, losing focus closes it, and
            // mouse entry keeps hover display off.
            this.ErrorWindowBox.PreviewKeyDown += ErrorWindowBox_PreviewKeyDown;
            this.ErrorWindowBox.LostKeyboardFocus += ErrorWindowBox_LostKeyboardFocus;
            this.ErrorWindowBox.GotKeyboardFocus += ErrorWindowBox_GotKeyboardFocus;
            this.ErrorWindowBox.MouseEnter += new MouseEventHandler(ErrorWindowBox_MouseEnter);
            this.ErrorWindowBox.ToolTip = tt;
            _tooltips[sCErrorWindowTooltip] = tt;
            // With the service disabled, hovering never opens the tooltip; it shows only when code
            // sets IsOpen.
            ToolTipService.SetIsEnabled(this.ErrorWindowBox, false);

            //Create position window tool tip
            tt = new ToolTip()
            {
                Content = _vm.PositionUnitsWarningMessage,
                Name = sCPositionWindowTooltip,
                PlacementTarget = this.PositionWindowBox,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                HorizontalOffset = this.PositionWindowBox.Width,
            };
            this.PositionWindowBox.PreviewKeyDown += PositionWindowBox_PreviewKeyDown;
            this.PositionWindowBox.LostKeyboardFocus += PositionWindowBox_LostKeyboardFocus;
            this.PositionWindowBox.GotKeyboardFocus += PositionWindowBox_GotKeyboardFocus;
            this.PositionWindowBox.MouseEnter += new MouseEventHandler(PositionWindowBox_MouseEnter);
            this.PositionWindowBox.ToolTip = tt;
            _tooltips[sCPositionWindowTooltip] = tt;
            ToolTipService.SetIsEnabled(this.PositionWindowBox, false);

            //Create velocity window tooltip
            tt = new ToolTip()
            {
                Content = _vm.VelocityUnitsWarningMessage,
                Name = sCVelocityWindowTooltip,
                PlacementTarget = this.VelocityWindowBox,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                HorizontalOffset = this.VelocityWindowBox.Width,
            };
            this.VelocityWindowBox.PreviewKeyDown += VelocityWindowBox_PreviewKeyDown;
            this.VelocityWindowBox.LostKeyboardFocus += VelocityWindowBox_LostKeyboardFocus;
            this.VelocityWindowBox.GotKeyboardFocus += VelocityWindowBox_GotKeyboardFocus;
            this.VelocityWindowBox.MouseEnter += new MouseEventHandler(VelocityWindowBox_MouseEnter);
            this.VelocityWindowBox.ToolTip = tt;
            _tooltips[sCVelocityWindowTooltip] = tt;
            ToolTipService.SetIsEnabled(this.VelocityWindowBox, false);

            //Create velocity threshold tooltip
            tt = new ToolTip()
            {
                Content = _vm.VelocityUnitsWarningMessage,
                Name = sCVelocityThresholdTooltip,
                PlacementTarget = this.VelocityThresholdBox,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                HorizontalOffset = this.VelocityThresholdBox.Width,
            };
            this.VelocityThresholdBox.PreviewKeyDown += VelocityThresholdBox_PreviewKeyDown;
            this.VelocityThresholdBox.LostKeyboardFocus += VelocityThresholdBox_LostKeyboardFocus;
            this.VelocityThresholdBox.GotKeyboardFocus += VelocityThresholdBox_GotKeyboardFocus;
            this.VelocityThresholdBox.MouseEnter += new MouseEventHandler(VelocityThresholdBox_MouseEnter);
            this.VelocityThresholdBox.ToolTip = tt;
            _tooltips[sCVelocityThresholdTooltip] = tt;
            ToolTipService.SetIsEnabled(this.VelocityThresholdBox, false);
        }

        /// <summary>
        /// Re-disables hover display and closes the tooltip, so moving the mouse onto the box hides
        /// a warning opened by focus or typing.
        /// </summary>
        private void ErrorWindowBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(this.ErrorWindowBox, false);
            _tooltips[sCErrorWindowTooltip].IsOpen = false;
        }

        /// <summary>
        /// PreviewKeyDown fires for every key, including navigation keys, so the warning is
        /// re-checked on each press.
        /// </summary>
        private void ErrorWindowBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateErrorWindowTooltip();
        }

        private void ErrorWindowBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateErrorWindowTooltip();
        }

        /// <summary>
        /// Closing on focus loss keeps a warning visible only for the focused box, unless
        /// UpdateAllTooltips opens several.
        /// </summary>
        private void ErrorWindowBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCErrorWindowTooltip].IsOpen = false;
        }

        /// <summary>
        /// The position, velocity and velocity threshold boxes repeat the error window box's four
        /// handlers, each against its own dictionary key.
        /// </summary>
        private void PositionWindowBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(this.PositionWindowBox, false);
            _tooltips[sCPositionWindowTooltip].IsOpen = false;
        }

        private void PositionWindowBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdatePositionWindowTooltip();
        }

        private void PositionWindowBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdatePositionWindowTooltip();
        }

        private void PositionWindowBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCPositionWindowTooltip].IsOpen = false;
        }

        private void VelocityWindowBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(this.VelocityWindowBox, false);
            _tooltips[sCVelocityWindowTooltip].IsOpen = false;
        }

        private void VelocityWindowBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateVelocityWindowTooltip();
        }

        private void VelocityWindowBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateVelocityWindowTooltip();
        }

        private void VelocityWindowBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCVelocityWindowTooltip].IsOpen = false;
        }

        private void VelocityThresholdBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(this.VelocityThresholdBox, false);
            _tooltips[sCVelocityThresholdTooltip].IsOpen = false;
        }

        private void VelocityThresholdBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateVelocityThresholdTooltip();
        }

        private void VelocityThresholdBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateVelocityThresholdTooltip();
        }

        private void VelocityThresholdBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCVelocityThresholdTooltip].IsOpen = false;
        }

        /// <summary>
        /// Closes all four tooltips without changing their ToolTipService setting; the view model
        /// calls it through DisableTooltips.
        /// </summary>
        public void DisableAllTooltips()
        {
            foreach (KeyValuePair<string, ToolTip> pair in _tooltips)
            {
                pair.Value.IsOpen = false;
            }
        }

        /// <summary>
        /// Re-evaluates all four regardless of focus, so every box whose warning flag is Visible
        /// gets its tooltip opened at once.
        /// </summary>
        public void UpdateAllTooltips()
        {
            UpdateErrorWindowTooltip();
            UpdatePositionWindowTooltip();
            UpdateVelocityWindowTooltip();
            UpdateVelocityThresholdTooltip();
        }

        private void UpdateErrorWindowTooltip()
        {
            // Hidden and Collapsed both close the tooltip.
            if (_vm.PositionUnitsWarningVisibility == Visibility.Visible)
                _tooltips[sCErrorWindowTooltip].IsOpen = true;
            else
                _tooltips[sCErrorWindowTooltip].IsOpen = false;
        }

        private void UpdatePositionWindowTooltip()
        {
            // Shares PositionUnitsWarningVisibility with the error window box, so these two open
            // and close together when updated together.
            if (_vm.PositionUnitsWarningVisibility == Visibility.Visible)
                _tooltips[sCPositionWindowTooltip].IsOpen = true;
            else
                _tooltips[sCPositionWindowTooltip].IsOpen = false;
        }

        private void UpdateVelocityWindowTooltip()
        {
            // The velocity window and velocity threshold boxes both follow
            // VelocityUnitsWarningVisibility.
            if (_vm.VelocityUnitsWarningVisibility == Visibility.Visible)
                _tooltips[sCVelocityWindowTooltip].IsOpen = true;
            else
                _tooltips[sCVelocityWindowTooltip].IsOpen = false;
        }

        private void UpdateVelocityThresholdTooltip()
        {
            if (_vm.VelocityUnitsWarningVisibility == Visibility.Visible)
                _tooltips[sCVelocityThresholdTooltip].IsOpen = true;
            else
                _tooltips[sCVelocityThresholdTooltip].IsOpen = false;
        }
        #endregion
    }
}

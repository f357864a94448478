/*
 * Binds the limits form to a new LimitsSettingsViewModel and uses seven WPF tooltips as warning
 * pop-ups beside its numeric input boxes. CreateTooltips builds each tooltip, turns off its normal
 * hover display and wires four events per box. Key presses and keyboard focus then call a per-box
 * Update method, which opens or closes that tooltip from the view model's warning visibility;
 * losing focus or the mouse entering the box closes it. The view model is handed
 * DisableAllTooltips and UpdateAllTooltips as delegates, so it can close or re-check every warning
 * itself. Pressing Enter in a RadNumericUpDown wired to Numeric_KeyDown commits the typed text and
 * re-checks all warnings.
 */
using MCSettings.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for LimitsSettingsView.xaml
    /// </summary>
    public partial class LimitsSettingsView : UserControl
    {
        /// <summary>
        /// These are the keys into _tooltips and also the Name given to each tooltip; every lookup
        /// below uses these constants, so each value only has to be distinct from the others.
        /// </summary>
        const string sCMaxCurrentTooltip = "MaxCurrentTooltip";
        const string sCMinPositionLimitTooltip = "MinPositionLimitTooltip";
        const string sCMaxPositionLimitTooltip = "MaxPositionLimitTooltip";
        const string sCMaxTorqueTooltip = "MaxTorqueTooltip";
        const string sCMaxProfVelocityTooltip = "MaxProfVelocityTooltip";
        const string sCMaxAccelerationTooltip = "MaxAccelerationTooltip";
        const string sCMaxDecelerationTooltip = "MaxMaxDecelerationTooltip";

        /// <summary>
        /// Created in the constructor and used as the DataContext; every Update method reads its
        /// warning visibility properties.
        /// </summary>
        LimitsSettingsViewModel _vm;
        /// <summary>
        /// Holds the seven warning tooltips, keyed by the constants above. CreateTooltips fills it
        /// once and attaches the handlers that index it in the same pass, so their keys exist
        /// whenever they run.
        /// </summary>
        Dictionary<string, ToolTip> _tooltips;

        

        public LimitsSettingsView()
        {
            // Must run first, because CreateTooltips uses the named boxes declared in the XAML.
            InitializeComponent();
            // The view model has to exist before CreateTooltips, which reads its warning messages
            // for the starting tooltip content.
            _vm = new LimitsSettingsViewModel();
            DataContext = _vm;
            CreateTooltips();
            // These delegates let the view model close or re-check every warning tooltip without
            // holding the view. They are set after CreateTooltips, so the dictionary is already
            // filled when the view model calls them.
            _vm.DisableTooltips = DisableAllTooltips;
            _vm.UpdateTooltips = UpdateAllTooltips;
        }
        

        /// <summary>
        /// Commits a numeric box's typed text when Enter is pressed. Empty text sets Value to null;
        /// any other text is parsed by DataTransformer.getNumericValueDouble and stored as Value.
        /// It then selects all text in the inner TextBox, marks the key handled and re-checks every
        /// warning tooltip against the new value.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception is swallowed, for example when the sender is not a RadNumericUpDown
            // (the as-casts then yield null) or it has no inner TextBox. A failure before
            // e.Handled leaves the key unhandled and the tooltips un-refreshed.
            try
            {
                //if the received key is the enter
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    (sender as RadNumericUpDown).ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                    // This is set only after the value has been written and the text selected, so
                    // Enter is consumed only when both steps succeeded.
                    e.Handled = true;
                    UpdateAllTooltips();
                }
            }
            catch (Exception) { }

        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the system limits help page through the shell's default handler for the
            // address.
            Process.Start("http://doc.motion-docs.example/display/i02201/System+limits");
        }

        /// <summary>
        /// Repeats the same steps for each of the seven boxes: a tooltip holding the starting
        /// warning message, relative placement, four event handlers, an entry in _tooltips, and
        /// ToolTipService disabled. With the service disabled, WPF does not show the tooltip on
        /// hover, so it appears only when code sets IsOpen.
        /// </summary>
        private void CreateTooltips()
        {
            _tooltips = new Dictionary<string, ToolTip>();
            ToolTip newToolTip;

            //MaxCurrent
            newToolTip = new ToolTip { Content = _vm.MaxCurrentWarningMessage };
            // Content was read once from the view model above. Of the seven tooltips, only the
            // velocity tooltip's content is set again later, in UpdateMaxProfVelocityTooltip.
            newToolTip.Name = sCMaxCurrentTooltip;
            newToolTip.PlacementTarget = MaxCurrentBox;
            // Relative placement with HorizontalOffset equal to the box's Width puts the tooltip's
            // left edge at the box's right edge, beside the input rather than over it.
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxCurrentBox.Width;
            // PreviewKeyDown and GotKeyboardFocus re-check the warning and LostKeyboardFocus
            // closes it; MouseEnter closes it and keeps hover display disabled.
            MaxCurrentBox.PreviewKeyDown += MaxCurrentBox_PreviewKeyDown;
            MaxCurrentBox.LostKeyboardFocus += MaxCurrentBox_LostKeyboardFocus;
            MaxCurrentBox.GotKeyboardFocus += MaxCurrentBox_GotKeyboardFocus;
            MaxCurrentBox.MouseEnter += MaxCurrentBox_MouseEnter;
            MaxCurrentBox.ToolTip = newToolTip;
            _tooltips[sCMaxCurrentTooltip] = newToolTip;
            // Disabled after being set as the box's ToolTip, so hovering never pops it up; each
            // block below follows the same pattern.
            ToolTipService.SetIsEnabled(MaxCurrentBox, false);


            //MinPositionLimit
            newToolTip = new ToolTip { Content = _vm.PositionUnitsWarningMessage };
            // The minimum and maximum position tooltips share PositionUnitsWarningMessage and open
            // and close together, because both read PositionUnitsWarningVisibility.
            newToolTip.Name = sCMinPositionLimitTooltip;
            newToolTip.PlacementTarget = MinPositionLimitBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MinPositionLimitBox.Width;
            MinPositionLimitBox.PreviewKeyDown += MinPositionLimitBox_PreviewKeyDown;
            MinPositionLimitBox.LostKeyboardFocus += MinPositionLimitBox_LostKeyboardFocus;
            MinPositionLimitBox.GotKeyboardFocus += MinPositionLimitBox_GotKeyboardFocus;
            MinPositionLimitBox.MouseEnter += MinPositionLimitBox_MouseEnter;
            MinPositionLimitBox.ToolTip = newToolTip;
            _tooltips[sCMinPositionLimitTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MinPositionLimitBox, false);


            //MaxPositionLimit
            newToolTip = new ToolTip { Content = _vm.PositionUnitsWarningMessage };
            newToolTip.Name = sCMaxPositionLimitTooltip;
            newToolTip.PlacementTarget = MaxPositionLimitBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxPositionLimitBox.Width;
            MaxPositionLimitBox.PreviewKeyDown += MaxPositionLimitBox_PreviewKeyDown;
            MaxPositionLimitBox.LostKeyboardFocus += MaxPositionLimitBox_LostKeyboardFocus;
            MaxPositionLimitBox.GotKeyboardFocus += MaxPositionLimitBox_GotKeyboardFocus;
            MaxPositionLimitBox.MouseEnter += MaxPositionLimitBox_MouseEnter;
            MaxPositionLimitBox.ToolTip = newToolTip;
            _tooltips[sCMaxPositionLimitTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MaxPositionLimitBox, false);


            //MaxTorque
            newToolTip = new ToolTip { Content = _vm.MaxTorqueWarningMessage };
            newToolTip.Name = sCMaxTorqueTooltip;
            newToolTip.PlacementTarget = MaxTorqueBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxTorqueBox.Width;
            MaxTorqueBox.PreviewKeyDown += MaxTorqueBox_PreviewKeyDown;
            MaxTorqueBox.LostKeyboardFocus += MaxTorqueBox_LostKeyboardFocus;
            MaxTorqueBox.GotKeyboardFocus += MaxTorqueBox_GotKeyboardFocus;
            MaxTorqueBox.MouseEnter += MaxTorqueBox_MouseEnter;
            MaxTorqueBox.ToolTip = newToolTip;
            _tooltips[sCMaxTorqueTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MaxTorqueBox, false);


            //MaxProfVelocity
            newToolTip = new ToolTip { Content = _vm.VelocityUnitsWarningMessage };
            // Starts with the units message; UpdateMaxProfVelocityTooltip may replace it with
            // MaxProfVelocityWarningMessage.
            newToolTip.Name = sCMaxProfVelocityTooltip;
            newToolTip.PlacementTarget = MaxProfVelocityBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxProfVelocityBox.Width;
            MaxProfVelocityBox.PreviewKeyDown += MaxProfVelocityBox_PreviewKeyDown;
            MaxProfVelocityBox.LostKeyboardFocus += MaxProfVelocityBox_LostKeyboardFocus;
            MaxProfVelocityBox.GotKeyboardFocus += MaxProfVelocityBox_GotKeyboardFocus;
            MaxProfVelocityBox.MouseEnter += MaxProfVelocityBox_MouseEnter;
            MaxProfVelocityBox.ToolTip = newToolTip;
            _tooltips[sCMaxProfVelocityTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MaxProfVelocityBox, false);


            //MaxAcceleration
            newToolTip = new ToolTip { Content = _vm.AccelerationUnitsWarningMessage };
            // The acceleration and deceleration tooltips share the acceleration units message and
            // visibility flag, so they open and close together.
            newToolTip.Name = sCMaxAccelerationTooltip;
            newToolTip.PlacementTarget = MaxAccelerationBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxAccelerationBox.Width;
            MaxAccelerationBox.PreviewKeyDown += MaxAccelerationBox_PreviewKeyDown;
            MaxAccelerationBox.LostKeyboardFocus += MaxAccelerationBox_LostKeyboardFocus;
            MaxAccelerationBox.GotKeyboardFocus += MaxAccelerationBox_GotKeyboardFocus;
            MaxAccelerationBox.MouseEnter += MaxAccelerationBox_MouseEnter;
            MaxAccelerationBox.ToolTip = newToolTip;
            _tooltips[sCMaxAccelerationTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MaxAccelerationBox, false);


            //MaxDeceleration
            newToolTip = new ToolTip { Content = _vm.AccelerationUnitsWarningMessage };
            newToolTip.Name = sCMaxDecelerationTooltip;
            newToolTip.PlacementTarget = MaxDecelerationBox;
            newToolTip.Placement = PlacementMode.Relative;
            newToolTip.HorizontalOffset = MaxDecelerationBox.Width;
            MaxDecelerationBox.PreviewKeyDown += MaxDecelerationBox_PreviewKeyDown;
            MaxDecelerationBox.LostKeyboardFocus += MaxDecelerationBox_LostKeyboardFocus;
            MaxDecelerationBox.GotKeyboardFocus += MaxDecelerationBox_GotKeyboardFocus;
            MaxDecelerationBox.MouseEnter += MaxDecelerationBox_MouseEnter;
            MaxDecelerationBox.ToolTip = newToolTip;
            _tooltips[sCMaxDecelerationTooltip] = newToolTip;
            ToolTipService.SetIsEnabled(MaxDecelerationBox, false);
        }

        /// <summary>
        /// Hovering closes an open warning and disables hover display again, so passing the mouse
        /// over the box dismisses the warning until the next key press or focus gain.
        /// </summary>
        private void MaxCurrentBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxCurrentBox, false);
            _tooltips[sCMaxCurrentTooltip].IsOpen = false;
        }
        /// <summary>
        /// PreviewKeyDown runs before the box processes the key, so the check sees the view model
        /// as it stood before this keystroke.
        /// </summary>
        private void MaxCurrentBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxCurrentTooltip();
        }
        private void MaxCurrentBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxCurrentTooltip();
        }
        /// <summary>
        /// Closing on focus loss means focus changes leave at most the focused box's warning open;
        /// UpdateAllTooltips can still open several at once.
        /// </summary>
        private void MaxCurrentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxCurrentTooltip].IsOpen = false;
        }

        

        /// <summary>
        /// Same hover, key, focus and focus-loss handling as the max current box, applied to the
        /// minimum position box.
        /// </summary>
        private void MinPositionLimitBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MinPositionLimitBox, false);
            _tooltips[sCMinPositionLimitTooltip].IsOpen = false;
        }
        private void MinPositionLimitBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMinPositionLimitTooltip();
        }
        private void MinPositionLimitBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMinPositionLimitTooltip();
        }
        private void MinPositionLimitBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMinPositionLimitTooltip].IsOpen = false;
        }


        /// <summary>
        /// Same four handlers for the maximum position box; its tooltip follows the same flag as
        /// the minimum position tooltip.
        /// </summary>
        private void MaxPositionLimitBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxPositionLimitBox, false);
            _tooltips[sCMaxPositionLimitTooltip].IsOpen = false;
        }
        private void MaxPositionLimitBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxPositionLimitTooltip();
        }
        private void MaxPositionLimitBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxPositionLimitTooltip();
        }
        private void MaxPositionLimitBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxPositionLimitTooltip].IsOpen = false;
        }


        /// <summary>
        /// Same four handlers for the max torque box.
        /// </summary>
        private void MaxTorqueBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxTorqueBox, false);
            _tooltips[sCMaxTorqueTooltip].IsOpen = false;
        }
        private void MaxTorqueBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxTorqueTooltip();
        }
        private void MaxTorqueBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxTorqueTooltip();
        }
        private void MaxTorqueBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxTorqueTooltip].IsOpen = false;
        }


        /// <summary>
        /// Same four handlers for the profile velocity box, whose update also picks which message
        /// to show.
        /// </summary>
        private void MaxProfVelocityBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxProfVelocityBox, false);
            _tooltips[sCMaxProfVelocityTooltip].IsOpen = false;
        }
        private void MaxProfVelocityBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxProfVelocityTooltip();
        }
        private void MaxProfVelocityBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxProfVelocityTooltip();
        }
        private void MaxProfVelocityBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxProfVelocityTooltip].IsOpen = false;
        }


        /// <summary>
        /// Same four handlers for the acceleration box.
        /// </summary>
        private void MaxAccelerationBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxAccelerationBox, false);
            _tooltips[sCMaxAccelerationTooltip].IsOpen = false;
        }
        private void MaxAccelerationBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxAccelerationTooltip();
        }
        private void MaxAccelerationBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxAccelerationTooltip();
        }
        private void MaxAccelerationBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxAccelerationTooltip].IsOpen = false;
        }


        /// <summary>
        /// Same four handlers for the deceleration box.
        /// </summary>
        private void MaxDecelerationBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxDecelerationBox, false);
            _tooltips[sCMaxDecelerationTooltip].IsOpen = false;
        }
        private void MaxDecelerationBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxDecelerationTooltip();
        }
        private void MaxDecelerationBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxDecelerationTooltip();
        }
        private void MaxDecelerationBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxDecelerationTooltip].IsOpen = false;
        }




        /// <summary>
        /// Only sets IsOpen to false and leaves the ToolTipService state alone, so a later key
        /// press, focus gain or UpdateAllTooltips can reopen any of them.
        /// </summary>
        public void DisableAllTooltips()
        {
            foreach (var item in _tooltips)
            {
                item.Value.IsOpen = false;
            }
        }

        /// <summary>
        /// Re-checks all seven warnings, so several tooltips can be open at once, one for each box
        /// whose warning is visible.
        /// </summary>
        public void UpdateAllTooltips()
        {
            UpdateMaxCurrentTooltip();
            UpdateMinPositionLimitTooltip();
            UpdateMaxPositionLimitTooltip();
            UpdateMaxTorqueTooltip();
            UpdateMaxProfVelocityTooltip();
            UpdateMaxAccelerationTooltip();
            UpdateMaxDecelerationTooltip();
        }

        private void UpdateMaxCurrentTooltip()
        {
            // Any value other than Visible, whether Collapsed or Hidden, closes the tooltip.
            if (_vm.MaxCurrentWarningVisible == Visibility.Visible)
            {
                _tooltips[sCMaxCurrentTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxCurrentTooltip].IsOpen = false;
            }
        }
        

        private void UpdateMinPositionLimitTooltip()
        {
            // Reads the same flag as UpdateMaxPositionLimitTooltip, so the two position tooltips
            // are always both open or both closed.
            if (_vm.PositionUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCMinPositionLimitTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMinPositionLimitTooltip].IsOpen = false;
            }
        }
        

        private void UpdateMaxPositionLimitTooltip()
        {
            if (_vm.PositionUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCMaxPositionLimitTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxPositionLimitTooltip].IsOpen = false;
            }
        }
        

        private void UpdateMaxTorqueTooltip()
        {
            if (_vm.MaxTorqueWarningVisible == Visibility.Visible)
            {
                _tooltips[sCMaxTorqueTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxTorqueTooltip].IsOpen = false;
            }
        }

        private void UpdateMaxProfVelocityTooltip()
        {
            // The profile velocity warning takes priority over the units warning. Example: with
            // MaxProfVelocityWarningVisible and VelocityUnitsWarningVisibility both Visible, the
            // first branch shows MaxProfVelocityWarningMessage; the units text appears only once
            // the first flag is no longer Visible.
            if (_vm.MaxProfVelocityWarningVisible == Visibility.Visible)
            {
                _tooltips[sCMaxProfVelocityTooltip].Content = _vm.MaxProfVelocityWarningMessage;
                _tooltips[sCMaxProfVelocityTooltip].IsOpen = true;
            }
            else if (_vm.VelocityUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCMaxProfVelocityTooltip].Content = _vm.VelocityUnitsWarningMessage;
                _tooltips[sCMaxProfVelocityTooltip].IsOpen = true;
            }
            else
            {
                // Content is left unchanged when closing, since whichever branch opens the tooltip
                // next writes its own message first.
                _tooltips[sCMaxProfVelocityTooltip].IsOpen = false;
            }
        }

        private void UpdateMaxAccelerationTooltip()
        {
            // Reads the same flag as UpdateMaxDecelerationTooltip, so the acceleration and
            // deceleration tooltips always match.
            if (_vm.AccelerationUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCMaxAccelerationTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxAccelerationTooltip].IsOpen = false;
            }
        }

        private void UpdateMaxDecelerationTooltip()
        {
            if (_vm.AccelerationUnitsWarningVisibility == Visibility.Visible)
            {
                _tooltips[sCMaxDecelerationTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxDecelerationTooltip].IsOpen = false;
            }
        }
    }
}

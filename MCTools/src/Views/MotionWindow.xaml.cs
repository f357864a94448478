/*
 * Code-behind for the motion window: it creates the view model, makes it the DataContext and gives
 * it this window plus two delegates, so the view model can close or refresh the five profile
 * warning tooltips. Edits in the numeric boxes, radio buttons and check boxes are passed to the
 * view model's CreateTrajectoryCommand, so the chart preview is rebuilt after every change. The
 * warning tooltips are opened and closed from code, never by hover. Each one reads the view
 * model's warning visibility and message, and shows only while its mode's section is visible. The
 * chart mouse handlers manage the cursor and let Escape abandon a drag-to-zoom, and closing the
 * window waits on the view model's answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager;
using MCManager.Models;
using MCTools.ViewModels;
using Telerik.Windows.Controls;

namespace MCTools.Views 
{
    /// <summary>
    /// Interaction logic for MotionWindow.xaml
    /// </summary>
    public partial class MotionWindow : RadWindow
    {
        #region --- Atributes  ---
        /// <summary>
        /// Created in the constructor before anything else reads it; every handler and tooltip
        /// update below goes through it.
        /// </summary>
        private MotionWindowViewModel _vm;
        /// <summary>
        /// Keyed by the five name constants below and filled only by CreateTooltips, so any handler
        /// that indexes it assumes CreateTooltips has already run.
        /// </summary>
        private Dictionary<string, ToolTip> _tooltips; //Dictionary with the tooltips used
        #region Names for the tooltip elements
        /// <summary>
        /// Each constant is both the dictionary key and the ToolTip.Name. Suffix 1 marks the boxes
        /// in the position section and suffix 2 the boxes in the Knob region.
        /// </summary>
        private const string sCProfileVelocity1Tooltip = "ProfileVelocity1Tooltip";
        private const string sCProfileAcceleration1Tooltip = "ProfileAcceleration1Tooltip";
        private const string sCProfileDeceleration1Tooltip = "ProfileDeceleration1Tooltip";
        private const string sCProfileAcceleration2Tooltip = "ProfileAcceleration2Tooltip";
        private const string sCProfileDeceleration2Tooltip = "ProfileDeceleration2Tooltip";
        #endregion
        #endregion

        #region --- Public Methods ----
        /// <summary>
        /// The order of steps matters: the view model must exist before CreateTooltips reads its
        /// warning messages, and the delegates are handed over only after _tooltips is filled,
        /// because both delegate targets index into it.
        /// </summary>
        public MotionWindow()
        {
            InitializeComponent();

            // The icon template's Image is wired in XAML to Image_MouseDown, so a double click on
            // the icon closes the window.
            this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;

            // Only when the RadWindow is hosted directly by a WPF Window does that host get a
            // taskbar button and this window's Header as its title; otherwise nothing is changed.
            if (this.Parent is Window)
            {
                Window w = this.Parent as Window;
                w.ShowInTaskbar = true;
                w.Title = this.Header.ToString();
            }

            _vm = new MotionWindowViewModel();
            this.DataContext = _vm;
            // Gives the view model a reference back to this window.
            _vm.Window = this;
            CreateTooltips();
            // Lets the view model close every warning tooltip (DisableAllTooltips) or re-evaluate
            // them all (UpdateAllTooltips) when its own state changes.
            _vm.DisableTooltips = new DisableTooltipsDelegate(DisableAllTooltips);
            _vm.UpdateTooltips = new UpdateTooltipsDelegate(UpdateAllTooltips);
        }
        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Shared by every numeric box in the XAML. Return commits the typed text at once instead
        /// of waiting for focus loss. Any exception thrown inside ends the handler quietly, and the
        /// remaining steps are skipped.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text clears the value to null. Any other text is converted by
                    // DataTransformer.getNumericValueDouble and written back as the box's Value,
                    // which for boxes with a ValueChanged handler also rebuilds the trajectory.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                        (sender as RadNumericUpDown).Value = null;
                    else
                    {
                        DataTransformer dt = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown rnu = (RadNumericUpDown)sender;
                    // Selects the whole text of the box's inner TextBox, so the next typed digits
                    // replace the committed value rather than appending to it.
                    TextBox tb = rnu.ChildrenOfType<TextBox>().FirstOrDefault();
                    tb.SelectAll();                    
                    e.Handled = true;   //avoid beeps
                    // The committed value may have changed the view model's warnings, so all five
                    // tooltips are re-evaluated, not only the one for this box.
                    UpdateAllTooltips();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Entry point for other code to drive this window: the command is passed unchanged to the
        /// view model's executeCommand.
        /// </summary>
        public void SendCommand(MotionCommands command)
        {
            _vm.executeCommand(command);                           
        }
        /// <summary>
        /// The view model decides whether the window may close: if onWindowClosed returns false,
        /// Cancel is set and the window stays open. A close started from the icon double click
        /// passes through here too.
        /// </summary>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            bool move = _vm.onWindowClosed();
            args.Cancel = !move;
 	         base.OnPreviewClosed(args);
        }
        /// <summary>
        /// Handled in the preview phase at window level, so these keys work whichever child has
        /// focus.
        /// </summary>
        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the documentation through the shared menu instance; null is passed as
                // the command parameter.
                MCMenu.Instance.OnDocumentation(null);
            }
            else if (e.Key == Key.F12)
            {
                // F12 triggers the toolbar's panic action, so it is reachable from anywhere in
                // this window.
                Toolbar.Instance.OnPanic(null);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape abandons a drag-to-zoom rectangle that is in progress on the chart.
                panAndZoomBehavior.CancelDragToZoom();
            }
        }
        /// <summary>
        /// Only a left-button double click on the window icon closes the window; single clicks and
        /// other buttons do nothing.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    this.Close();
                }
            }
        }
        /// <summary>
        /// Opens the online help page for this tool through the shell's default handler for the
        /// address.
        /// </summary>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://docs.motion-help.example/display/i02201/Motion");
        }
        #endregion Private methods

        #region --- Chart event handling ---

        /// <summary>
        /// A right-button press cancels any drag-to-zoom in progress, so right-dragging can move
        /// the chart without a zoom rectangle being drawn as well.
        /// </summary>
        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            panAndZoomBehavior.CancelDragToZoom();
        }
        /// <summary>
        /// While a mouse button is held on the chart, the host window's KeyDown is routed to
        /// Window_KeyDown so Escape can cancel the zoom drag. ChannelsChart_MouseUp removes the
        /// handler again.
        /// </summary>
        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                w.KeyDown -= Window_KeyDown;
                w.KeyDown += Window_KeyDown;
            }
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Mouse.OverrideCursor applies to the whole application, so the hand cursor stays
                // until it is set back to null on MouseUp or MouseLeave.
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        /// <summary>
        /// Undoes ChannelsChart_MouseDown: detaches the Escape handler and restores the normal
        /// cursor once the right button is up.
        /// </summary>
        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                w.KeyDown -= Window_KeyDown;
            }
            if (e.RightButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Attached only between a mouse down and mouse up on the chart; Escape abandons the zoom
        /// rectangle.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                panAndZoomBehavior.CancelDragToZoom();
            }
        }
        /// <summary>
        /// Clears the application-wide cursor override if the pointer leaves the chart, for example
        /// when the right button is released outside it and no MouseUp reaches the chart.
        /// </summary>
        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        #endregion Chart event handling

        #region --- Tooltips treatment ---

        /// <summary>
        /// Create the tooltips for the (five) profile boxes
        /// The tooltips will be set in the window
        /// The warning visibility and message are read from the viewModel when the tooltips are updated.
        /// </summary>
        private void CreateTooltips()
        {
            ToolTip tooltip;
            // Rebuilds the dictionary from scratch. Every tooltip created below is stored here
            // under its constant and attached to its box with hover display turned off.
            _tooltips = new Dictionary<string, ToolTip>();
            #region Position
            #region ProfileVelocity1Tooltip
            // The initial content is the view model's current message. The Update methods copy the
            // message again each time they open the tooltip, because it can change.
            tooltip = new ToolTip
            {
                Content = _vm.ProfileVelocityWarningMessage
            };
            tooltip.Name = sCProfileVelocity1Tooltip;
            tooltip.PlacementTarget = ProfileVelocity1Box;
            // Relative placement with a horizontal offset equal to the box's Width puts the
            // tooltip just to the right of the box instead of over it.
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltip.HorizontalOffset = ProfileVelocity1Box.Width;

            // Pressing a key and gaining focus re-evaluate the warning, losing focus closes it,
            // and hovering closes it and keeps hover display off, so the tooltip appears only
            // while the user types in the box.
            ProfileVelocity1Box.PreviewKeyDown += ProfileVelocity1Box_PreviewKeyDown;
            ProfileVelocity1Box.LostKeyboardFocus += ProfileVelocity1Box_LostKeyboardFocus;
            ProfileVelocity1Box.GotKeyboardFocus += ProfileVelocity1Box_GotKeyboardFocus;
            ProfileVelocity1Box.MouseEnter += ProfileVelocity1Box_MouseEnter;
            ProfileVelocity1Box.ToolTip = tooltip;

            _tooltips[sCProfileVelocity1Tooltip] = tooltip;
            // Turns off automatic hover display through ToolTipService. The tooltip opens only
            // when an Update method sets IsOpen.
            ToolTipService.SetIsEnabled(ProfileVelocity1Box, false);
            #endregion
            #region ProfileAcceleration1Tooltip
            // Same pattern as above for the acceleration box of the position section.
            tooltip = new ToolTip()
            {
                Content = _vm.ProfileAccelerationWarningMessage
            };
            tooltip.Name = sCProfileAcceleration1Tooltip;
            tooltip.PlacementTarget = ProfileAcceleration1Box;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltip.HorizontalOffset = ProfileAcceleration1Box.Width;

            ProfileAcceleration1Box.PreviewKeyDown += ProfileAcceleration1Box_PreviewKeyDown;
            ProfileAcceleration1Box.LostKeyboardFocus += ProfileAcceleration1Box_LostKeyboardFocus;
            ProfileAcceleration1Box.GotKeyboardFocus += ProfileAcceleration1Box_GotKeyboardFocus;
            ProfileAcceleration1Box.MouseEnter += ProfileAcceleration1Box_MouseEnter;
            ProfileAcceleration1Box.ToolTip = tooltip;

            _tooltips[sCProfileAcceleration1Tooltip] = tooltip;
            ToolTipService.SetIsEnabled(ProfileAcceleration1Box, false);
            #endregion
            #region ProfileDeceleration1Tooltip
            tooltip = new ToolTip
            {
                Content = _vm.ProfileDecelerationWarningMessage
            };

            tooltip.Name = sCProfileDeceleration1Tooltip;
            tooltip.PlacementTarget = ProfileDeceleration1Box;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltip.HorizontalOffset = ProfileDeceleration1Box.Width;

            ProfileDeceleration1Box.PreviewKeyDown += ProfileDeceleration1Box_PreviewKeyDown;
            ProfileDeceleration1Box.LostKeyboardFocus += ProfileDeceleration1Box_LostKeyboardFocus;
            ProfileDeceleration1Box.GotKeyboardFocus += ProfileDeceleration1Box_GotKeyboardFocus;
            ProfileDeceleration1Box.MouseEnter += ProfileDeceleration1Box_MouseEnter;
            ProfileDeceleration1Box.ToolTip = tooltip;

            _tooltips[sCProfileDeceleration1Tooltip] = tooltip;
            ToolTipService.SetIsEnabled(ProfileDeceleration1Box, false);
            #endregion 
            #endregion

            #region Knob
            #region ProfileAcceleration2Tooltip
            // The Knob boxes reuse the same view model acceleration and deceleration warnings as
            // the position boxes; which pair can open depends on IsPosition or IsVelocity in the
            // Update methods.
            tooltip = new ToolTip
            {
                Content = _vm.ProfileAccelerationWarningMessage
            };

            tooltip.Name = sCProfileAcceleration2Tooltip;
            tooltip.PlacementTarget = ProfileAcceleration2Box;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltip.HorizontalOffset = ProfileAcceleration2Box.Width;

            ProfileAcceleration2Box.PreviewKeyDown += ProfileAcceleration2Box_PreviewKeyDown;
            ProfileAcceleration2Box.LostKeyboardFocus += ProfileAcceleration2Box_LostKeyboardFocus;
            ProfileAcceleration2Box.GotKeyboardFocus += ProfileAcceleration2Box_GotKeyboardFocus;
            ProfileAcceleration2Box.MouseEnter += ProfileAcceleration2Box_MouseEnter;
            ProfileAcceleration2Box.ToolTip = tooltip;

            _tooltips[sCProfileAcceleration2Tooltip] = tooltip;
            ToolTipService.SetIsEnabled(ProfileAcceleration2Box, false);
            #endregion
            #region ProfileDeceleration2Tooltip
            tooltip = new ToolTip
            {
                Content = _vm.ProfileDecelerationWarningMessage
            };

            tooltip.Name = sCProfileDeceleration2Tooltip;
            tooltip.PlacementTarget = ProfileDeceleration2Box;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltip.HorizontalOffset = ProfileDeceleration2Box.Width;

            ProfileDeceleration2Box.PreviewKeyDown += ProfileDeceleration2Box_PreviewKeyDown;
            ProfileDeceleration2Box.LostKeyboardFocus += ProfileDeceleration2Box_LostKeyboardFocus;
            ProfileDeceleration2Box.GotKeyboardFocus += ProfileDeceleration2Box_GotKeyboardFocus;
            ProfileDeceleration2Box.MouseEnter += ProfileDeceleration2Box_MouseEnter;
            ProfileDeceleration2Box.ToolTip = tooltip;

            _tooltips[sCProfileDeceleration2Tooltip] = tooltip;
            ToolTipService.SetIsEnabled(ProfileDeceleration2Box, false);
            #endregion 
            #endregion
        }

        #region --- Position ---

        /// <summary>
        /// Hovering never shows the warning: it keeps hover display disabled and closes an open
        /// tooltip. The same pattern repeats for the other four boxes.
        /// </summary>
        private void ProfileVelocity1Box_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileVelocity1Box, false);
            _tooltips[sCProfileVelocity1Tooltip].IsOpen = false;
        }
        /// <summary>
        /// A preview event runs before the box handles the key, so this check reflects the view
        /// model's state before the keystroke takes effect. Numeric_KeyDown re-checks after a
        /// Return commit.
        /// </summary>
        private void ProfileVelocity1Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileVelocity1Tooltip();
        }
        /// <summary>
        /// Focusing the box with a warning already pending shows it straight away.
        /// </summary>
        private void ProfileVelocity1Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileVelocity1Tooltip();
        }
        /// <summary>
        /// Leaving the box always closes its warning, whatever the view model state.
        /// </summary>
        private void ProfileVelocity1Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileVelocity1Tooltip].IsOpen = false;
        }
        private void ProfileAcceleration1Box_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileAcceleration1Box, false);
            _tooltips[sCProfileAcceleration1Tooltip].IsOpen = false;
        }
        private void ProfileAcceleration1Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileAcceleration1Tooltip();
        }
        private void ProfileAcceleration1Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileAcceleration1Tooltip();
        }
        private void ProfileAcceleration1Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileAcceleration1Tooltip].IsOpen = false;
        }
        private void ProfileDeceleration1Box_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileDeceleration1Box, false);
            _tooltips[sCProfileDeceleration1Tooltip].IsOpen = false;
        }
        private void ProfileDeceleration1Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileDeceleration1Tooltip();
        }
        private void ProfileDeceleration1Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileDeceleration1Tooltip();
        }
        private void ProfileDeceleration1Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileDeceleration1Tooltip].IsOpen = false;
        }
        #endregion

        #region --- Knob ---

        private void ProfileAcceleration2Box_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileAcceleration2Box, false);
            _tooltips[sCProfileAcceleration2Tooltip].IsOpen = false;
        }
        private void ProfileAcceleration2Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileAcceleration2Tooltip();
        }
        private void ProfileAcceleration2Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileAcceleration2Tooltip();
        }
        private void ProfileAcceleration2Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileAcceleration2Tooltip].IsOpen = false;
        }
        private void ProfileDeceleration2Box_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(ProfileDeceleration2Box, false);
            _tooltips[sCProfileDeceleration2Tooltip].IsOpen = false;
        }
        private void ProfileDeceleration2Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateProfileDeceleration2Tooltip();
        }
        private void ProfileDeceleration2Box_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateProfileDeceleration2Tooltip();
        }
        private void ProfileDeceleration2Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCProfileDeceleration2Tooltip].IsOpen = false;
        }
        #endregion

        /// <summary>
        /// Close all the tooltips
        /// </summary>
        public void DisableAllTooltips()
        {
            // Only closes the tooltips; hover display stays disabled and the dictionary is
            // unchanged, so a later UpdateAllTooltips can reopen them.
            foreach (KeyValuePair<string, ToolTip> entry in _tooltips)
            {
                entry.Value.IsOpen = false;
            }
        }
        /// <summary>
        /// Updates all tooltips
        /// </summary>
        public void UpdateAllTooltips()
        {
            // Each call checks its own mode and warning, so only tooltips whose section is visible
            // and whose warning is active end up open.
            UpdateProfileVelocity1Tooltip();
            UpdateProfileAcceleration1Tooltip();
            UpdateProfileDeceleration1Tooltip();
            UpdateProfileAcceleration2Tooltip();
            UpdateProfileDeceleration2Tooltip();
        }
        #region --- Tooltip updates, Position ---

        /// <summary>
        /// Opens the tooltip only when both the position section and the velocity warning are
        /// Visible. For example, IsPosition Visible with a Collapsed warning closes it, and
        /// IsPosition Collapsed closes it whatever the warning says.
        /// </summary>
        private void UpdateProfileVelocity1Tooltip()
        {
            if (_vm.IsPosition == Visibility.Visible)
            {
                if (_vm.ProfileVelocityWarningVisibility == Visibility.Visible)
                {
                    // The content is refreshed just before opening, so the tooltip shows the view
                    // model's latest message.
                    _tooltips[sCProfileVelocity1Tooltip].Content = _vm.ProfileVelocityWarningMessage;
                    _tooltips[sCProfileVelocity1Tooltip].IsOpen = true;
                }
                else
                {
                    _tooltips[sCProfileVelocity1Tooltip].IsOpen = false;
                }  
            }
            else
            {
                _tooltips[sCProfileVelocity1Tooltip].IsOpen = false;
            }
        }     
       /// <summary>
       /// Same rule for acceleration in the position section. It shares
       /// ProfileAccelerationWarningVisibility with the Knob box, so IsPosition alone decides which
       /// of the two may open.
       /// </summary>
       private void UpdateProfileAcceleration1Tooltip()
        {
            if (_vm.IsPosition == Visibility.Visible)
            {
                if (_vm.ProfileAccelerationWarningVisibility == Visibility.Visible)
                {
                    _tooltips[sCProfileAcceleration1Tooltip].Content = _vm.ProfileAccelerationWarningMessage;
                    _tooltips[sCProfileAcceleration1Tooltip].IsOpen = true;
                }
                else
                {
                    _tooltips[sCProfileAcceleration1Tooltip].IsOpen = false;
                }
            }
            else
            {
                _tooltips[sCProfileAcceleration1Tooltip].IsOpen = false;
            }
        }
        private void UpdateProfileDeceleration1Tooltip()
        {
            if (_vm.IsPosition == Visibility.Visible)
            {
                if (_vm.ProfileDecelerationWarningVisibility == Visibility.Visible)
                {
                    _tooltips[sCProfileDeceleration1Tooltip].Content = _vm.ProfileDecelerationWarningMessage;
                    _tooltips[sCProfileDeceleration1Tooltip].IsOpen = true;
                }
                else
                {
                    _tooltips[sCProfileDeceleration1Tooltip].IsOpen = false;
                }
            }
            else
            {
                _tooltips[sCProfileDeceleration1Tooltip].IsOpen = false;
            }
        } 
        #endregion

        #region --- Tooltip updates, Knob ---

        /// <summary>
        /// The Knob boxes follow the same rule, gated by IsVelocity instead of IsPosition. For
        /// example, with IsVelocity Visible and the acceleration warning Visible, this tooltip
        /// opens and UpdateProfileAcceleration1Tooltip closes its own unless IsPosition is also
        /// Visible.
        /// </summary>
        private void UpdateProfileAcceleration2Tooltip()
        {
            if (_vm.IsVelocity == Visibility.Visible)
            {
                if (_vm.ProfileAccelerationWarningVisibility == Visibility.Visible)
                {
                    _tooltips[sCProfileAcceleration2Tooltip].Content = _vm.ProfileAccelerationWarningMessage;
                    _tooltips[sCProfileAcceleration2Tooltip].IsOpen = true;
                }
                else
                {
                    _tooltips[sCProfileAcceleration2Tooltip].IsOpen = false;
                }
            }
            else
            {
                _tooltips[sCProfileAcceleration2Tooltip].IsOpen = false;
            }
        }
        private void UpdateProfileDeceleration2Tooltip()
        {
            if (_vm.IsVelocity == Visibility.Visible)
            {
                if (_vm.ProfileDecelerationWarningVisibility == Visibility.Visible)
                {
                    _tooltips[sCProfileDeceleration2Tooltip].Content = _vm.ProfileDecelerationWarningMessage;
                    _tooltips[sCProfileDeceleration2Tooltip].IsOpen = true;
                }
                else
                {
                    _tooltips[sCProfileDeceleration2Tooltip].IsOpen = false;
                }
            }
            else
            {
                _tooltips[sCProfileDeceleration2Tooltip].IsOpen = false;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Every value change in a configuration box rebuilds the planned trajectory immediately,
        /// including changes made by Numeric_KeyDown on Return.
        /// </summary>
        private void ConfigurationUpDownBox_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _vm.CreateTrajectoryCommand.Execute(null);
        }

        /// <summary>
        /// Also wired to Unchecked on the check boxes, so both states rebuild the trajectory. Radio
        /// buttons need only Checked, because checking one unchecks its siblings.
        /// </summary>
        private void ConfigurationRadioButtonAndCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _vm.CreateTrajectoryCommand.Execute(null);
        }


    }
}

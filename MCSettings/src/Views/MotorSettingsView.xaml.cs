/*
 * Code-behind for a motor settings panel: it makes its view model the data context, commits typed
 * values from numeric boxes on Enter, and drives five warning tooltips and a formula display by
 * hand. Each warning tooltip is built once, stored in a dictionary under a name constant, has
 * hover opening turned off, and is opened or closed only by code that reads the matching warning
 * visibility from the view model. The view model receives two delegates, one that closes all
 * tooltips and one that refreshes them, so tooltip state follows both user input and view-model
 * changes. Three calculate buttons choose whether rated torque, torque constant or rated current
 * is derived. Each sets the operator symbols between the fields and fills the formula text in the
 * view model, and a change to AreParameterValuesRelated replays or clears that choice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using MCSettings.ViewModels;
using System.Windows.Input;
using MCManager.Models;
using System.Linq;
using Telerik.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;

namespace MCSettings.Views
{    
    public partial class MotorSettingsView : UserControl
    {
        /// <summary>
        /// Operator symbols written into the three text blocks beside rated torque, torque constant
        /// and rated current. ChangeCalculateText compares against these exact strings to pick a
        /// font size and margin, so changing a string changes which layout it gets.
        /// </summary>
        private const string EQUALS_TEXT = "=";
        private const string MULTIPLIED_TEXT = "*";
        private const string DIVISION_TEXT = "/";
        /// <summary>
        /// Written to clear all three symbols when the parameters are not linked. It matches no
        /// branch in ChangeCalculateText, so the block keeps the size and margin of the symbol it
        /// showed before.
        /// </summary>
        private const string EMPTY_TEXT = "";
        /// <summary>
        /// Keys of _tooltips and also the Name of each ToolTip. Every lookup in the handlers below
        /// uses these constants, so a key that CreateTooltips never stores would throw
        /// KeyNotFoundException.
        /// </summary>
        private const string sCMotorRatedCurrentTooltip = "MotorRatedCurrentTooltip";
        private const string sCPeakCurrentTooltip = "PeakCurrentTooltip";
        private const string sCPeakTimeTooltip = "PeakTimeTooltip";
        private const string sCMaxMotorSpeedTooltip = "MaxMotorSpeedTooltip";
        private const string sCCycleTimeTooltip = "CycleTimeTooltip";

        /// <summary>
        /// View model created by the constructor and used as DataContext. All warning visibilities,
        /// messages and formula texts are read from or written to this one instance.
        /// </summary>
        MotorSettingsViewModel _vm;

        /// <summary>
        /// Filled only by CreateTooltips and null until then, so a handler or view-model callback
        /// that indexed it earlier would fail.
        /// </summary>
        private Dictionary<string, ToolTip> _tooltips;

        #region CONSTRUCTOR
        public MotorSettingsView()
        {
            // Must run first, because the named boxes read by CreateTooltips, such as
            // MotorRatedCurrentBox, are created here.
            InitializeComponent();
            _vm = new MotorSettingsViewModel();
            // Lets a change to AreParameterValuesRelated update the operator symbols; see
            // _vm_PropertyChanged.
            _vm.PropertyChanged += _vm_PropertyChanged;
            DataContext = _vm;

            // The tooltips are built before the two delegates are handed over, so the dictionary
            // is already filled whenever the view model calls DisableTooltips or UpdateTooltips.
            CreateTooltips();
            _vm.DisableTooltips = DisableAllTooltips;
            _vm.UpdateTooltips = UpdateAllTooltips;
        }
        #endregion

        #region BUTTONS
        private void CheckPhasesButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the view-model command with a null parameter; the click handler only forwards
            // the request.
            _vm.CheckMotorCommand.Execute(null);
        }
        #endregion

        #region UPDATE TEXTBOX VALUE
        /// <summary>
        /// Evento que actualiza el valor en el Viewmodel en función del valor que se ha metido en las numeric box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is acted on; other keys pass through untouched. An exception thrown
            // anywhere in the block is written to debug output and swallowed, and e.Handled is
            // then left unset because that assignment comes last.
            try
            {
                if (e.Key == Key.Return)
                {
                    // An empty box clears the bound value to null instead of parsing. Otherwise
                    // the typed text goes through DataTransformer.getNumericValueDouble and the
                    // result replaces Value.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dt = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText); ;
                    }
                    // The inner TextBox of the numeric control is found in its visual tree so its
                    // text can be selected after the commit. If none is found, selection is
                    // skipped.
                    RadNumericUpDown r = (RadNumericUpDown)sender;
                    System.Windows.Controls.TextBox t = r.ChildrenOfType<System.Windows.Controls.TextBox>().FirstOrDefault();

                    if (t != null)
                    {
                        t.SelectAll();
                    }
                    // Marking the key handled stops Return from travelling further. All tooltips
                    // are then resynced from the warning visibilities the view model reports after
                    // the new Value.
                    e.Handled = true;
                    UpdateAllTooltips();
                }
            }
            catch (Exception excep)
            {
                Debug.WriteLine(excep);
            }
        }
        #endregion

        #region HELP
        /// <summary>
        /// Go to the Motor wiki page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the motor help page with the system's default handler for the address.
            Process.Start("http://doc.example/display/i02201/Motor");
        }
        #endregion

        #region ZOOM
        /// <summary>
        /// When pressing the right mouse button (zoom), it stops the drag to zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadCartesianChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //If right mouse button is pressed while doing drag to zoom, drag to zoom is stopped
            panAndZoomBehavior.CancelDragToZoom();
        }

        /// <summary>
        /// When pressing the Esc button, stops the drag to zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels down from the root, so Escape reaches this handler before any
            // child control inside the view can handle it.
            if (e.Key == Key.Escape)
            {
                //If Esc button is pressed while doing drag to zoom, drag to zoom is stopped
                panAndZoomBehavior.CancelDragToZoom();
            }
        }
        #endregion

        private void CreateTooltips()
        {
            // Each of the five blocks below repeats one pattern for one box. It creates a ToolTip
            // with the view-model warning message, placed relative to the box and shifted right by
            // the box's Width so it sits beside it, then wires four event handlers, stores the
            // tooltip under its key and turns off hover display. Content receives the message
            // value read at this moment.
            _tooltips = new Dictionary<string, ToolTip>();
            ToolTip tooltipH = new ToolTip() { Content = _vm.MotorRatedCurrentWarningMessage };

            tooltipH.Name = sCMotorRatedCurrentTooltip;
            tooltipH.PlacementTarget = MotorRatedCurrentBox;
            tooltipH.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltipH.HorizontalOffset = MotorRatedCurrentBox.Width;
            MotorRatedCurrentBox.PreviewKeyDown += MotorRatedCurrentBox_PreviewKeyDown;
            MotorRatedCurrentBox.LostKeyboardFocus += MotorRatedCurrentBox_LostKeyboardFocus;
            MotorRatedCurrentBox.GotKeyboardFocus += MotorRatedCurrentBox_GotKeyboardFocus;
            MotorRatedCurrentBox.MouseEnter += MotorRatedCurrentBox_MouseEnter;
            MotorRatedCurrentBox.ToolTip = tooltipH;
            _tooltips[sCMotorRatedCurrentTooltip] = tooltipH;
            // With ToolTipService disabled on the box, hovering does not show the tooltip. It
            // opens only when code sets IsOpen, as the Update*Tooltip methods do.
            ToolTipService.SetIsEnabled(MotorRatedCurrentBox, false);

            ToolTip tooltipE = new ToolTip() { Content = _vm.PeakCurrentWarningMessage };
            tooltipE.Name = sCPeakCurrentTooltip;
            tooltipE.PlacementTarget = PeakCurrentBox;
            tooltipE.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltipE.HorizontalOffset = PeakCurrentBox.Width;
            PeakCurrentBox.PreviewKeyDown += PeakCurrentBox_PreviewKeyDown;
            PeakCurrentBox.LostKeyboardFocus += PeakCurrentBox_LostKeyboardFocus;
            PeakCurrentBox.GotKeyboardFocus += PeakCurrentBox_GotKeyboardFocus;
            PeakCurrentBox.MouseEnter += PeakCurrentBox_MouseEnter;
            PeakCurrentBox.ToolTip = tooltipE;
            _tooltips[sCPeakCurrentTooltip] = tooltipE;
            ToolTipService.SetIsEnabled(PeakCurrentBox, false);

            ToolTip tooltipP = new ToolTip() { Content = _vm.PeakTimeWarningMessage };
            tooltipP.Name = sCPeakTimeTooltip;
            tooltipP.PlacementTarget = PeakTimeBox;
            tooltipP.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltipP.HorizontalOffset = PeakTimeBox.Width;
            PeakTimeBox.PreviewKeyDown += PeakTimeBox_PreviewKeyDown;
            PeakTimeBox.LostKeyboardFocus += PeakTimeBox_LostKeyboardFocus;
            PeakTimeBox.GotKeyboardFocus += PeakTimeBox_GotKeyboardFocus;
            PeakTimeBox.MouseEnter += PeakTimeBox_MouseEnter;
            PeakTimeBox.ToolTip = tooltipP;
            _tooltips[sCPeakTimeTooltip] = tooltipP;
            ToolTipService.SetIsEnabled(PeakTimeBox, false);

            // The max motor speed box shows the velocity units warning, and
            // UpdateMaxMotorSpeedTooltip reads VelocityUnitsWarningVisibility for it.
            ToolTip tooltipMS = new ToolTip() { Content = _vm.VelocityUnitsWarningMessage };
            tooltipMS.Name = sCMaxMotorSpeedTooltip;
            tooltipMS.PlacementTarget = MaxMotorSpeedBox;
            tooltipMS.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltipMS.HorizontalOffset = MaxMotorSpeedBox.Width;
            MaxMotorSpeedBox.PreviewKeyDown += MaxMotorSpeedBox_PreviewKeyDown;
            MaxMotorSpeedBox.LostKeyboardFocus += MaxMotorSpeedBox_LostKeyboardFocus;
            MaxMotorSpeedBox.GotKeyboardFocus += MaxMotorSpeedBox_GotKeyboardFocus;
            MaxMotorSpeedBox.MouseEnter += MaxMotorSpeedBox_MouseEnter;
            MaxMotorSpeedBox.ToolTip = tooltipMS;
            _tooltips[sCMaxMotorSpeedTooltip] = tooltipMS;
            ToolTipService.SetIsEnabled(MaxMotorSpeedBox, false);

            ToolTip tooltipCT = new ToolTip() { Content = _vm.CycleTimeWarningMessage };
            tooltipCT.Name = sCCycleTimeTooltip;
            tooltipCT.PlacementTarget = CycleTimeBox;
            tooltipCT.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tooltipCT.HorizontalOffset = CycleTimeBox.Width;
            CycleTimeBox.PreviewKeyDown += CycleTimeBox_PreviewKeyDown;
            CycleTimeBox.LostKeyboardFocus += CycleTimeBox_LostKeyboardFocus;
            CycleTimeBox.GotKeyboardFocus += CycleTimeBox_GotKeyboardFocus;
            CycleTimeBox.MouseEnter += CycleTimeBox_MouseEnter;
            CycleTimeBox.ToolTip = tooltipCT;
            _tooltips[sCCycleTimeTooltip] = tooltipCT;
            ToolTipService.SetIsEnabled(CycleTimeBox, false);
        }

        /// <summary>
        /// Pointer entry closes the warning and keeps hover display off. The warning reopens on the
        /// next key press or focus gain in the box if the view model still reports it visible. The
        /// other four boxes follow the same MouseEnter, PreviewKeyDown, GotKeyboardFocus and
        /// LostKeyboardFocus pattern.
        /// </summary>
        private void MotorRatedCurrentBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MotorRatedCurrentBox, false);
            _tooltips[sCMotorRatedCurrentTooltip].IsOpen = false;
        }

        /// <summary>
        /// PreviewKeyDown runs before the box processes the key, so the tooltip reflects the
        /// warning state as it stood before this keystroke.
        /// </summary>
        private void MotorRatedCurrentBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMotorRatedCurrentTooltip();
        }

        private void MotorRatedCurrentBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMotorRatedCurrentTooltip();
        }

        /// <summary>
        /// Leaving the box closes its own warning; the other boxes' tooltips are not touched.
        /// </summary>
        private void MotorRatedCurrentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMotorRatedCurrentTooltip].IsOpen = false;
        }

        private void PeakCurrentBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(PeakCurrentBox, false);
            _tooltips[sCPeakCurrentTooltip].IsOpen = false;
        }

        private void PeakCurrentBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdatePeakCurrentTooltip();
        }

        private void PeakCurrentBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdatePeakCurrentTooltip();
        }

        private void PeakCurrentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCPeakCurrentTooltip].IsOpen = false;
        }

        private void PeakTimeBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(PeakTimeBox, false);
            _tooltips[sCPeakTimeTooltip].IsOpen = false;
        }

        private void PeakTimeBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdatePeakTimeTooltip();
        }

        private void PeakTimeBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdatePeakTimeTooltip();
        }

        private void PeakTimeBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCPeakTimeTooltip].IsOpen = false;
        }

        private void MaxMotorSpeedBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(MaxMotorSpeedBox, false);
            _tooltips[sCMaxMotorSpeedTooltip].IsOpen = false;
        }

        private void MaxMotorSpeedBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateMaxMotorSpeedTooltip();
        }

        private void MaxMotorSpeedBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateMaxMotorSpeedTooltip();
        }

        private void MaxMotorSpeedBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCMaxMotorSpeedTooltip].IsOpen = false;
        }

        private void CycleTimeBox_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipService.SetIsEnabled(CycleTimeBox, false);
            _tooltips[sCCycleTimeTooltip].IsOpen = false;
        }

        private void CycleTimeBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpdateCycleTimeTooltip();
        }

        private void CycleTimeBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateCycleTimeTooltip();
        }

        private void CycleTimeBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _tooltips[sCCycleTimeTooltip].IsOpen = false;
        }

        /// <summary>
        /// Handed to the view model as DisableTooltips. It closes every tooltip in the dictionary
        /// but leaves the hover setting and the view-model visibilities as they were.
        /// </summary>
        public void DisableAllTooltips()
        {
            foreach (var pair in _tooltips)
            {
                pair.Value.IsOpen = false;
            }
        }

        /// <summary>
        /// Handed to the view model as UpdateTooltips and also called after Return in
        /// Numeric_KeyDown. It syncs all five tooltips in a fixed order, so any box whose warning
        /// is visible gets its tooltip opened, not only the focused box.
        /// </summary>
        public void UpdateAllTooltips()
        {
            UpdateMotorRatedCurrentTooltip();
            UpdatePeakCurrentTooltip();
            UpdatePeakTimeTooltip();
            UpdateMaxMotorSpeedTooltip();
            UpdateCycleTimeTooltip();
        }

        /// <summary>
        /// Opens the tooltip only when the visibility is exactly Visible; Hidden and Collapsed both
        /// close it. For example, if MotorRatedCurrentWarningVisibility is Collapsed, IsOpen
        /// becomes false even if the tooltip was open. The four methods below work the same way on
        /// their own warning.
        /// </summary>
        public void UpdateMotorRatedCurrentTooltip()
        {
            if (_vm.MotorRatedCurrentWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCMotorRatedCurrentTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMotorRatedCurrentTooltip].IsOpen = false;
            }
        }

        public void UpdatePeakCurrentTooltip()
        {
            if (_vm.PeakCurrentWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCPeakCurrentTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCPeakCurrentTooltip].IsOpen = false;
            }
        }

        public void UpdatePeakTimeTooltip()
        {
            if (_vm.PeakTimeWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCPeakTimeTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCPeakTimeTooltip].IsOpen = false;
            }
        }

        /// <summary>
        /// Reads VelocityUnitsWarningVisibility, which matches the message assigned to this tooltip
        /// in CreateTooltips.
        /// </summary>
        public void UpdateMaxMotorSpeedTooltip()
        {
            if (_vm.VelocityUnitsWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCMaxMotorSpeedTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCMaxMotorSpeedTooltip].IsOpen = false;
            }
        }

        public void UpdateCycleTimeTooltip()
        {
            if (_vm.CycleTimeWarningVisibility == System.Windows.Visibility.Visible)
            {
                _tooltips[sCCycleTimeTooltip].IsOpen = true;
            }
            else
            {
                _tooltips[sCCycleTimeTooltip].IsOpen = false;
            }
        }

        /// <summary>
        /// Makes rated torque the derived value. Its block shows "=" and the other two show "*",
        /// the product form rated torque = torque constant * rated current. The mode is stored in
        /// the view model before UpdateTooltipContent fills the formula texts for it.
        /// </summary>
        private void calculateRatedTorqueButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeCalculateText(this.calculateRatedTorqueTextBlock, EQUALS_TEXT);
            ChangeCalculateText(this.calculateTorqueConstantTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(this.calculateRatedCurrentTextBlock, MULTIPLIED_TEXT);
            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.RatedTorque;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        /// <summary>
        /// Makes torque constant the derived value. Its block shows "=", rated torque's shows "*"
        /// and rated current's shows "/", matching the division form torque constant = rated torque
        /// / rated current.
        /// </summary>
        private void calculateTorqueConstantButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeCalculateText(this.calculateRatedTorqueTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(this.calculateTorqueConstantTextBlock, EQUALS_TEXT);
            ChangeCalculateText(this.calculateRatedCurrentTextBlock, DIVISION_TEXT);
            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.TorqueConstant;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        /// <summary>
        /// Makes rated current the derived value, giving the division form rated current = rated
        /// torque / torque constant.
        /// </summary>
        private void calculateRatedCurrentButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeCalculateText(this.calculateRatedTorqueTextBlock, MULTIPLIED_TEXT);
            ChangeCalculateText(this.calculateTorqueConstantTextBlock, DIVISION_TEXT);
            ChangeCalculateText(this.calculateRatedCurrentTextBlock, EQUALS_TEXT);
            _vm.ParameterCalculatedAutomatically = MotorSettingsViewModel.CalculateAutomatically.RatedCurrent;
            UpdateTooltipContent(_vm.ParameterCalculatedAutomatically);
        }

        /// <summary>
        /// Writes the formula shown through the view model. The product case shows the product
        /// layout and fills the left and right operands, while both division cases show the
        /// division layout and fill top and bottom. Only the operand pair of the active layout is
        /// written, so the other pair keeps its earlier text. None, or any other value, changes
        /// nothing.
        /// </summary>
        private void UpdateTooltipContent(MotorSettingsViewModel.CalculateAutomatically parameterCalculatedAutomatically)
        {
            switch (parameterCalculatedAutomatically)
            {
                case MotorSettingsViewModel.CalculateAutomatically.RatedTorque:
                    _vm.IsDivisionOperation = Visibility.Collapsed;
                    _vm.IsProductOperation = Visibility.Visible;
                    _vm.LeftHandSideText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideLeftText = _vm.TorqueConstantText;
                    _vm.RightHandSideRightText = _vm.MotorRatedCurrentText;
                    break;
                case MotorSettingsViewModel.CalculateAutomatically.TorqueConstant:
                    _vm.IsDivisionOperation = Visibility.Visible;
                    _vm.IsProductOperation = Visibility.Collapsed;
                    _vm.LeftHandSideText = _vm.TorqueConstantText;
                    _vm.RightHandSideTopText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideBottomText = _vm.MotorRatedCurrentText;
                    break;
                case MotorSettingsViewModel.CalculateAutomatically.RatedCurrent:
                    _vm.IsDivisionOperation = Visibility.Visible;
                    _vm.IsProductOperation = Visibility.Collapsed;
                    _vm.LeftHandSideText = _vm.MotorRatedCurrentText;
                    _vm.RightHandSideTopText = _vm.MotorRatedTorqueText;
                    _vm.RightHandSideBottomText = _vm.TorqueConstantText;
                    break;
                case MotorSettingsViewModel.CalculateAutomatically.None:
                default:
                    break;
            }
        }



        /// <summary>
        /// Called by _vm_PropertyChanged with a null sender and null args, so it must not use them.
        /// When the parameters are related, it replays the Click of the button that matches the
        /// current mode, which redoes the symbols, the mode and the formula in one step. With mode
        /// None nothing happens.
        /// </summary>
        private void AreLinkedButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_vm.AreParameterValuesRelated)
            {
                switch (_vm.ParameterCalculatedAutomatically)
                {
                    case MotorSettingsViewModel.CalculateAutomatically.RatedTorque:
                        calculateRatedTorqueButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case MotorSettingsViewModel.CalculateAutomatically.TorqueConstant:
                        calculateTorqueConstantButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    case MotorSettingsViewModel.CalculateAutomatically.RatedCurrent:
                        calculateRatedCurrentButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When the parameters are not linked, all three symbols are cleared and the
                // formula is rebuilt from LastParameterCalculatedAutomatically instead of the
                // current mode.
                ChangeCalculateText(this.calculateRatedTorqueTextBlock, EMPTY_TEXT);
                ChangeCalculateText(this.calculateTorqueConstantTextBlock, EMPTY_TEXT);
                ChangeCalculateText(this.calculateRatedCurrentTextBlock, EMPTY_TEXT);
                UpdateTooltipContent(_vm.LastParameterCalculatedAutomatically);
            }
        }

        /// <summary>
        /// Sets the symbol and, for the three operator strings, a font size and margin for each.
        /// For example, "=" gives size 20 and a top margin of -5 that shifts the block up. Any
        /// other text, EMPTY_TEXT included, leaves size and margin as they were.
        /// </summary>
        private void ChangeCalculateText(TextBlock textBlock, string newTextValue)
        {
            textBlock.Text = newTextValue;

            if (newTextValue == EQUALS_TEXT)
            {
                textBlock.FontSize = 20;
                textBlock.Margin = new System.Windows.Thickness(0, -5, 0, 0);
            }
            else if (newTextValue == MULTIPLIED_TEXT)
            {
                textBlock.FontSize = 17;
                textBlock.Margin = new System.Windows.Thickness(0, 0, 0, -4);
            }
            else if (newTextValue == DIVISION_TEXT)
            {
                textBlock.FontSize = 16;
                textBlock.Margin = new System.Windows.Thickness(-1, 0, 0, 1);
            }
        }

        /// <summary>
        /// Only AreParameterValuesRelated is acted on; every other view-model property change is
        /// ignored here. The symbols therefore follow that flag whenever the view model raises
        /// PropertyChanged for it.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AreParameterValuesRelated"))
            {
                AreLinkedButton_Checked(null, null);
            }
        }
    }
}

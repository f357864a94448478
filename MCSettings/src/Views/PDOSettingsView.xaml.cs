/*
 * Code-behind for the PDO settings view, which forwards user actions to one PDOSettingsViewModel.
 * The combo box maps the selected item's x:Name to a PDO choice, and the mapped-object grid lets
 * Delete swap a row for a blank entry. COB-ID edits are checked only when the box loses focus, and
 * Enter forces that by clearing focus. Invalid text is replaced with the current PDO's COB-ID and
 * an error is shown through the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using System.Diagnostics;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace MCSettings.Views
{
    public partial class PDOSettingsView : UserControl
    {
        /// <summary>
        /// The same instance is the DataContext and the target of every handler, so bindings and
        /// code-behind act on one shared state.
        /// </summary>
        PDOSettingsViewModel _vm;

        public PDOSettingsView()
        {
            _vm = new PDOSettingsViewModel();
            InitializeComponent();
            DataContext = _vm;
        }

        #region Event handlers

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://docs.vendor.example/display/manual/PDO");
        }

        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;

            // Matching is by the selected item's x:Name, so these strings must equal the x:Name
            // values in the XAML; a name not listed here leaves the current PDO unchanged.
            if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("TPDO1"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO1);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("TPDO2"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO2);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("TPDO3"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO3);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("TPDO4"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.TPDO4);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("RPDO1"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO1);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("RPDO2"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO2);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("RPDO3"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO3);
            else if (((RadComboBoxItem)comboBox.SelectedItem).Name.Equals("RPDO4"))
                _vm.ChangeCurrentPDO(PDOSettingsViewModel.AvailablePDOs.RPDO4);
        }

        private void COBIDTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Clearing focus raises LostKeyboardFocus, so Enter runs the same COB-ID
                // validation as tabbing away.
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Runs on every focus loss, including the one caused by Enter, so both paths validate the
        /// same way.
        /// </summary>
        private void COBIDTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ushort result;
            bool isCobIdInvalid;

            // If the Text property is a valid hexadecimal non-negative number,
            // try to parse it as hexadecimal again to work with an integer value
            if (ushort.TryParse(cobIdTextBox.Text, 
                System.Globalization.NumberStyles.AllowHexSpecifier, 
                null, 
                out result))
            {
                // AllowHexSpecifier reads digits as hex without a prefix: "181" parses to 385 and
                // passes, while "0x181" or a value above FFFF fails to parse.
                isCobIdInvalid = !IsValidCOBId(result);
            }
            // If the Text property is not a valid hexadecimal non-negative number, 
            // the COB ID is automatically invalid
            else
            {
                isCobIdInvalid = true;
            }
                    
            //If the COB Id is invalid, reset the Text property to its original value
            //and show the user error message
            if (isCobIdInvalid)
            {
                // Formatting with "X" writes uppercase hex with no prefix, the same form the
                // parser above accepts.
                cobIdTextBox.Text = _vm.CurrentPDO.COB_ID.ToString("X");
                _vm.ShowError("Invalid COB-ID",
                    "Please enter a COB-ID in the range of 181 to 57F\n" +
                    "excluding 200, 280, 300, 380, 400, 480 and 500.");
            }
        }

        /// <summary>
        /// Bounds are inclusive, 385 to 1407; the seven exclusions are the multiples of 128 inside
        /// that range, from 4×128 = 512 to 10×128 = 1280. Example: 0x17F = 383 fails the lower
        /// bound.
        /// </summary>
        private bool IsValidCOBId(ushort cobId)
        {
            return cobId >= 385 && //(hex) 181 <= COB-ID
                   cobId <= 1407 && //(hex) COB-ID <= 57F
                   cobId != 512 &&  //(hex) COB-ID != 200
                   cobId != 640 &&  //(hex) COB-ID != 280
                   cobId != 768 &&  //(hex) COB-ID != 300
                   cobId != 896 &&  //(hex) COB-ID != 380
                   cobId != 1024 && //(hex) COB-ID != 400
                   cobId != 1152 && //(hex) COB-ID != 480
                   cobId != 1280;   //(hex) COB-ID != 500
        }

        private void mappedGridView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && mappedGridView.SelectedItem != null)
            {
                // The removed row is replaced by a blank UNSIGNED8 entry at the end, so the row
                // count stays the same after each delete.
                _vm.MappedObjects.Remove((MCObject)mappedGridView.SelectedItem);
                _vm.MappedObjects.Add(new MCObject() 
                {   Index = "",
                    SubIndex = "",
                    Name = "",
                    DataType = DataTypeValue.UNSIGNED8
                });
                // Index 0 always exists here because a row was just added; selecting it and
                // refocusing the grid lets Delete be pressed again at once.
                mappedGridView.SelectedItem = _vm.MappedObjects[0];
                mappedGridView.Focus();
            }
        }

        #endregion
    }
}

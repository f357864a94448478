/*
 * Code-behind for the motion settings view: it creates its view model, makes it the data context,
 * and makes this view the object instance of the supportedDriveModes ObjectDataProvider resource.
 * When the view model reports a change to SupportedDriveModes, the provider is refreshed so the
 * list is read again through GetSupportedDriveModes. Numeric boxes commit their typed text when
 * Enter is pressed, and the help text opens a documentation page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class MotionSettingsView : UserControl
    {

        private MotionSettingsViewModel _vm;

        public MotionSettingsView()
        {
            InitializeComponent();
            ((ObjectDataProvider)FindResource("supportedDriveModes")).ObjectInstance = this;
            // The provider's ObjectInstance is set before _vm exists, so any query of
            // GetSupportedDriveModes made before this line sees null and gets an empty list.
            _vm = new MotionSettingsViewModel();
            _vm.PropertyChanged += _vm_PropertyChanged;
            this.DataContext = _vm;
        }


        // Aquí se actualiza el "Binding" de los modos soportados, de
        // las referencias del "ObjectDataProvider".
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // si la propiedad que ha cambiado es la que contiene los modos soportados
            if (string.Equals(e.PropertyName, "SupportedDriveModes"))
            {
                // refrescar el Object Data Provider
                ((ObjectDataProvider)FindResource("supportedDriveModes")).Refresh();
            }
        }


        #region Events
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Al presionar "Enter" se actualiza el valor con el texto introducido
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text sets the value to null instead of being parsed.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown senderObject = (RadNumericUpDown)sender;
                    // Selecting all the text after the commit lets the next typed entry replace
                    // it. If anything in this block throws, the catch below ends the handler
                    // quietly and the key is not marked handled.
                    var textBox = senderObject.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion



        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://doc.motorsuite.example/display/i02201/Motion+Settings");
        }


        // Enumerador de los "OperationModes" soportados para el "ObjectDataProvider",
        // para no usar un "ValueConverter".
        public IEnumerable<OperationMode> GetSupportedDriveModes()
        {
            if (_vm != null)
            {
                // Until the view model supplies a list, this yields nothing instead of failing.
                if (_vm.SupportedDriveModesGet() != null)
                    foreach (OperationMode t in _vm.SupportedDriveModesGet())
                        yield return t;
            }
            yield break;

        }

    }
}

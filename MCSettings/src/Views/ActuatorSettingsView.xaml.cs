using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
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
    public partial class ActuatorSettingsView : UserControl
    {

        private ActuatorSettingsViewModel _vm;

        public ActuatorSettingsView()
        {
            InitializeComponent();
            ((ObjectDataProvider)FindResource("supportedMotorTypes")).ObjectInstance = this;
            _vm = new ActuatorSettingsViewModel();
            _vm.PropertyChanged += _vm_PropertyChanged;
            this.DataContext = _vm;
        }


        // Aquí se actualiza el "Binding" de los tipos de motores soportados, de
        // las referencias del "ObjectDataProvider"
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // si la propiedad que ha cambiado es la que contiene los tipos de motores soportados
            if (string.Equals(e.PropertyName, "SupportedMotorTypes"))
            {
                // refrescar el Object Data Provider
                ((ObjectDataProvider)FindResource("supportedMotorTypes")).Refresh();
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://doc.motorsuite.example/display/i02201/Actuator");
        }


        // Enumerador de los "MotorTypes" soportados para el "ObjectDataProvider",
        // para no usar un "ValueConverter".
        public IEnumerable<MotorTypes> GetSupportedMotorTypes()
        {
            if (_vm != null)
            {
                if (_vm.SupportedMotorTypesGet() != null)
                    foreach (MotorTypes t in _vm.SupportedMotorTypesGet())
                        yield return t;
            }

            yield break;
        }
    }
}

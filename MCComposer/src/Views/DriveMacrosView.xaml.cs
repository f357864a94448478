/*
 * Code-behind that gives the drive macros view its own view model as data context and opens a help
 * page when the help text is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCComposer.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Data;
using System.Diagnostics;

namespace MCComposer.Views
{
    /*  ========================
     *  Description: Class for DriveMacrosView definition
     *  ========================
     */
    public partial class DriveMacrosView : UserControl
    {
        //Handlers
        private DriveMacrosViewModel _vm;

        public DriveMacrosView()
        {
            InitializeComponent();
            _vm = new ViewModels.DriveMacrosViewModel();
            // Set after InitializeComponent so that the bindings resolve against the new view
            // model.
            this.DataContext = _vm;
        }

        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the help address with the system's default handler.
            Process.Start("http://doc.drivemaker.example/display/docs/Drive+Program+Memory");
        }

    }

}

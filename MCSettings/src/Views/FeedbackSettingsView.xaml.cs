/*
 * Hosts the feedback settings form, with a new FeedbackSettingsViewModel as its data context. This
 * view is the object instance of two data providers, one for position and one for velocity
 * feedbacks, and each provider is refreshed when the view model raises a change for its matching
 * property name. Both lists are read from the view model through this view's methods, and numeric
 * fields commit their typed text when Return is pressed.
 */
namespace MCSettings.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MCManager.Models;
    using MCManager.Models.Enums;
    using MCSettings.ViewModels;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for FeedbackSettingsView.xaml
    /// </summary>
    public partial class FeedbackSettingsView : UserControl
    {
        /// <summary>
        /// View Model binded to this view
        /// </summary>
        private FeedbackSettingsViewModel _vm;

        /// <summary>
        /// Initializes a new instance of the FeedbackSettingsView class.
        /// </summary>
        public FeedbackSettingsView()
        {
            this.InitializeComponent();
            ((System.Windows.Data.ObjectDataProvider)this.FindResource("supportedPositionFeedbacks")).ObjectInstance = this;
            ((System.Windows.Data.ObjectDataProvider)this.FindResource("supportedVelocityFeedbacks")).ObjectInstance = this;

            // Created after both providers point at this view, so a query made before this line
            // finds _vm null and yields an empty list.
            _vm = new FeedbackSettingsViewModel();
            _vm.PropertyChanged += new PropertyChangedEventHandler(_vm_PropertyChanged);

            this.DataContext = _vm; 
        }

        /// <summary>
        /// Property names are matched exactly and with case. The two checks are independent, so
        /// each name refreshes only its own provider and any other name is ignored.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "SupportedPositionFeedbacks"))
            {
                // force an update in the comboBox, in the level 2
                ((System.Windows.Data.ObjectDataProvider)this.FindResource("supportedPositionFeedbacks")).Refresh();
            }

            if (string.Equals(e.PropertyName, "SupportedVelocityFeedbacks"))
            {
                // force an update in the comboBox, in the level 2
                ((System.Windows.Data.ObjectDataProvider)this.FindResource("supportedVelocityFeedbacks")).Refresh();
            }
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Empty text sets Value to null rather than zero. Other text is converted by
                    // DataTransformer, and an exception during conversion skips the reselect and
                    // the Handled flag below.
                    if (!string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {   //Check if entered text is in the supported range
                        DataTransformer DT_local = new DataTransformer();
                        (sender as RadNumericUpDown).Value = DT_local.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }

                    RadNumericUpDown num = (RadNumericUpDown)sender;
                    TextBox txtb = num.ChildrenOfType<TextBox>().FirstOrDefault();    // the textBox inside the numeric
                    // Reselecting the text lets the next typed value replace the committed one. If
                    // no inner TextBox is found, the exception is caught and the key stays
                    // unhandled.
                    txtb.SelectAll();

                    // Mark the Key as Handle
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start("http://doc.vendor.example/display/i02201/Feedbacks");
        }

        public IEnumerable<PositionFeedbacks> GetSupportedPositionFeedbacks()
        {
            if (_vm != null && _vm.SupportedPositionFeedbacksGet() != null)
            {
                foreach (var prod in _vm.SupportedPositionFeedbacksGet())
                {
                    yield return prod;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as the position list: the getter is called twice, and a null view
        /// model or a null list gives an empty sequence.
        /// </summary>
        public IEnumerable<VelocityFeedbacks> GetSupportedVelocityFeedbacks()
        {
            if (_vm != null && _vm.SupportedVelocityFeedbacksGet() != null)
            {
                foreach (var prod in _vm.SupportedVelocityFeedbacksGet())
                {
                    yield return prod;
                }
            }
        }
    }
}

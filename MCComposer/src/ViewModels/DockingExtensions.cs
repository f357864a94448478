using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using System.Windows;

namespace MCComposer.ViewModels
{
    public class DockingExtensions
    {
        /// <summary>
        /// Gets the remove panes when closed.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The value.</returns>
        public static bool GetRemovePanesWhenClosed(DependencyObject obj)
        {
            return (bool)obj.GetValue(RemovePanesWhenClosedProperty);
        }

        /// <summary>
        /// Sets the remove panes when closed.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">The value to set.</param>
        public static void SetRemovePanesWhenClosed(DependencyObject obj, bool value)
        {
            obj.SetValue(RemovePanesWhenClosedProperty, value);
        }

        /// <summary>
        /// The remove panes when closed dependency property.
        /// </summary>
        public static readonly DependencyProperty RemovePanesWhenClosedProperty =
            DependencyProperty.RegisterAttached("RemovePanesWhenClosed", typeof(bool), typeof(DockingExtensions),
                new PropertyMetadata(false, OnRemovePanesWhenClosedPropertyChanged));

        /// <summary>
        /// Called when the remove panes when closed dependency property has changed.
        /// </summary>
        /// <param name="d">The source.</param>
        /// <param name="e">The argument.</param>
        private static void OnRemovePanesWhenClosedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool removePanesWhenClosed = (bool)e.NewValue;
            RadDocking dock = d as RadDocking;

            if (dock != null)
            {
                if (removePanesWhenClosed)
                {
                    dock.PreviewClose += dock_PreviewClose;
                }
                else
                {
                    dock.PreviewClose -= dock_PreviewClose;
                }
            }
        }

        /// <summary>
        /// Handles the closing of the panes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The argument.</param>
        private static void dock_PreviewClose(object sender, StateChangeEventArgs e)
        {

            foreach (RadPane pane in e.Panes)
            {
                // The view having the documentView as a child and the macroViewModel having the document as a datacontext
                // this way, in the viewModel we could use a specific actions for each type of document
                MCComposer.Views.MacroView documentView = pane.Content as MCComposer.Views.MacroView;
                documentView.OnClose();
                
                // When we remove a pane from a group not having another panes, the parent group would be also removed
                // so the next removefromparent would be taken as event origin user, with an error for the document
                // property.
                pane.Content = null;
                pane.RemoveFromParent();
            }

            // Cancels the removing of all panes
            e.Handled = true;
        }


    }
}

/*
 * Hands the changed motion values and the apply and cancel commands from the Motion window to the
 * restore review window, through the Context of "MainRegion".
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MCTools.Models
{
    public class RestoreValuesReview
    {
        private ObservableCollection<ValueInfo> _restoreValues;
        private ICommand _applyCommand;
        private ICommand _cancelCommand;

        public RestoreValuesReview(ObservableCollection<ValueInfo> restore_values, ICommand apply_command, ICommand cancel_command)
        {
            this._restoreValues = restore_values;
            this._applyCommand = apply_command;
            this._cancelCommand = cancel_command;
        }

        public ObservableCollection<ValueInfo> RestoreValues
        {
            get { return this._restoreValues; }
        }

        public ICommand ApplyCommand
        {
            get { return this._applyCommand; }
        }

        public ICommand CancelCommand
        {
            get { return this._cancelCommand; }
        }
    }
}

/*
 * Bundles a value collection with the command that saves it, so both travel as one object. Both
 * are set once in the constructor and exposed read-only, though the collection itself can still
 * change.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace MCSettings.Models
{
    public class SaveValuesReview
    {
        private ObservableCollection<ValueInfo> _saveValues;
        private ICommand _saveCommand;

        public SaveValuesReview(ObservableCollection<ValueInfo> save_values, ICommand save_command)
        {
            this._saveCommand = save_command;
            this._saveValues = save_values;
        }

        public ICommand SaveCommand
        {
            get { return this._saveCommand; }
        }

        public ObservableCollection<ValueInfo> SaveValues
        {
            get { return this._saveValues;  }
        }
    }
}

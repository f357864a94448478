/*
 * Backs the scope add-channel dialog. OK sets DialogResult to true and closes the window, while
 * Cancel closes it with DialogResult left unset. Window must be assigned before either command
 * runs, because both use it without a null check.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public class AddChannelWindowViewModel : ViewModelBase
    {
        private RadWindow _window;

        public AddChannelWindowViewModel()
        {
            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
        }

        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                this.OnPropertyChanged("Window");
            }
        }

        public ICommand OkCommand { get; private set; }

        public void OnOk(object arg)
        {
            _window.DialogResult = true;
            _window.Close();
        }

        public ICommand CancelCommand { get; private set; }

        public void OnCancel(object arg)
        {
            _window.Close();
        }
    }
}

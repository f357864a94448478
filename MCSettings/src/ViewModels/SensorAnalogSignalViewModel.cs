/*
 * The analog signal page: it opens the analog signal check for its drive. The page has no drive
 * values of its own.
 */
using System.Windows.Input;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;

namespace MCSettings.ViewModels
{
    public class SensorAnalogSignalViewModel : SettingsPageViewModel
    {
        public SensorAnalogSignalViewModel()
        {
            CheckAnalogSignalCommand = new DelegateCommand<object>(OnCheckAnalogSignal);
        }

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.EncoderAnalogSignalImage, null); }
        }

        public ICommand CheckAnalogSignalCommand { get; private set; }

        public void OnCheckAnalogSignal(object arg)
        {
            ShowCheckWindow<CheckAnalogSignalWindow>(null);
        }

        protected override string PageTitle
        {
            get { return "Analog Signal"; }
        }

        protected override void CreateValues()
        {
        }
    }
}

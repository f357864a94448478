/*
 * Holds the path of an image to display, set at construction, and raises a change notification for
 * SourceImage whenever the path is replaced so bound views refresh.
 */
using Telerik.Windows.Controls;
using System.Windows;
using MCLocalization;

namespace MCSettings.ViewModels
{
    public class ImageWindowViewModel : ViewModelBase
    {
        private string _sImagePath;

        public ImageWindowViewModel(string sImagePath)
        {
            this.SourceImage = sImagePath;
        }

        public string SourceImage
        {
            get
            {
                return this._sImagePath;
            }
            set
            {
                this._sImagePath = value;
                this.OnPropertyChanged("SourceImage");
            }
        }
	}
}

/*
 * Backs the dialog that copies or cuts one macro's functions onto another within a ComposerFile.
 * The constructor records the origin macro number and picks a default target and mode, which the
 * bound MacroNumberTo and IsCutOperation properties then edit. OkCommand performs the move through
 * ComposerFile.MoveMacroFunctions and hands the settings to the main region's context, while
 * CancelCommand only closes the dialog. Window must be set before either command runs, because
 * both close it.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;
using System.Windows;
using MCManager.Models;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    public class MacroCopyWindowViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private RadWindow _window;

        private ComposerFile _composerFile;
        private MacroCopyWindowConfig _config;

        public MacroCopyWindowViewModel(ComposerFile composerFile, UInt16 u16MacroOrigin)
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _composerFile = composerFile;

            _config._u16MacroNumberFrom = u16MacroOrigin;
            
            // The default target always differs from the origin: it is macro 0, or macro 1 when
            // the origin is 0. For example, origin 5 gives target 0, and origin 0 gives target 1.
            if (_config._u16MacroNumberFrom != 0)
            {
                _config._u16MacroNumberTo = 0;
            }
            else
            {
                _config._u16MacroNumberTo = 1;
            }
            // Cut is the default mode.
            _config._bIsCutOperation = true;

            // initialize commands
            this.CancelCommand = new DelegateCommand<object>(OnCancel);
            this.OkCommand = new DelegateCommand<object>(OnOk);
        }

        #region Public Fields
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; this.OnPropertyChanged("Window"); }
        }

        public string WarningImage
        {
            get { return "../Resources/warning_small.png"; }
        }

        public UInt16 MacroNumberTo
        {
            get { return _config._u16MacroNumberTo; }
            set { _config._u16MacroNumberTo = value; this.OnPropertyChanged("MacroNumberTo"); }
        }

        public bool IsCutOperation
        {
            get { return _config._bIsCutOperation; }
            set { _config._bIsCutOperation = value; this.OnPropertyChanged("IsCutOperation"); }
        }

        public ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            _window.Close();
        }

        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            try
            {
                // Any exception from the move, such as one from an unknown macro number, is shown
                // in a message box and the window still closes; the region context is set only
                // when the move succeeds.
                _composerFile.MoveMacroFunctions(_config._u16MacroNumberFrom, _config._u16MacroNumberTo, _config._bIsCutOperation);
                _regionManager.Regions["MainRegion"].Context = _config;
                _window.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                _window.Close();
            }
        }
        #endregion
    }
}

/*
 * A view model behind one macro's editor window that turns toolbar commands into edits on a
 * ComposerMacro and keeps the memory charts, toolbar button states and function selection in step
 * after each edit. Add, delete, delete-all, undo and redo all follow the same sequence: change the
 * macro, raise Functions, call UpdateMemoryCharts (recompute usage, run SizeRecalcCommand, refresh
 * button states), then call SelectFunction. Selection and size changes leave through commands
 * injected by the owner, and the copy/move dialog returns its result through the main Prism
 * region's Context. Saving writes either an .ximf or an .mlm file, and downloading runs confirmed
 * object writes on a BackgroundWorker behind a modal loading window. OnClose drops the macro and
 * the controller, so no other member may be used after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telerik.Windows.Controls;
using System.ComponentModel;
using MCComposer.Models;
using MCManager.Models;
using MCManager.ViewModels;
using MCManager.Views;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using MCComposer.Views;
using System.Globalization;
using Telerik.Windows.Controls.Data.PropertyGrid;


namespace MCComposer.ViewModels
{
    public class MacroViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Controller that supplies the drive file name and the controller type, and receives every
        /// write made during a download.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// The macro being edited; almost every member dereferences it, so it must stay non-null
        /// until OnClose.
        /// </summary>
        private ComposerMacro _macro;
        private RadWindow _window;
        private RadGridView _gridView;
        private ObservableCollection<IToolbarElement> _toolbarItems;

        private IComposerFunction _selectedFunction;

        /// <summary>
        /// Passed unchanged to FunctionFactory.Create for every new function, so each function can
        /// report its own value changes to the owner.
        /// </summary>
        private OnChangedValuesDelegate _functionValesChangedDelegate;

        private string _selectedFunctionType;
        private ObservableCollection<string> _functionTypes;
        /// <summary>
        /// Handed to the toolbar combobox, which calls it to write the chosen type straight into
        /// _selectedFunctionType without raising PropertyChanged.
        /// </summary>
        private SelectedFunctionTypeDelegate _functionTypeChanged;

        private BackgroundWorker _bWorkerDownloadMacro;
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;
        /// <summary>
        /// Error flag and error text are written by the download worker through the dispatcher and
        /// read by the completion handler, and are reset before each run.
        /// </summary>
        private bool _bErrorFound;
        private string _sErrorDescription;
        /// <summary>
        /// Set only by OnClosedDownloadMacro while the confirmation dialog closes; OnDownloadMacro
        /// reads it after ShowDialog returns.
        /// </summary>
        private bool bExecuteDownload;

        /// <summary>
        /// Filled by OnSaveMacroFile from the chosen path; the folder part keeps its trailing
        /// backslash.
        /// </summary>
        private string sMacrosFilePath;
        private string sMacrosFileName;

        public MacroViewModel(RadWindow composerWindow, MotionController mc, ComposerMacro macro,
                              ICommand macroSelectionCommand, ICommand sizeRecalcCommand, ICommand functionSelectionCommand, 
                              OnChangedValuesDelegate functionValesDelegate)
        {
            // Used only by the copy/move flow, which passes its result through the "MainRegion"
            // Context.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            
            _window = composerWindow;
            _myMC = mc;
            _macro = macro;
            _functionValesChangedDelegate = functionValesDelegate;
            
            MacroSelectionCommand = macroSelectionCommand;
            SizeRecalcCommand = sizeRecalcCommand;
            FunctionSelectionCommand = functionSelectionCommand;

            // The commands must exist before CreateToolbarItems runs, because each toolbar button
            // stores the command reference it receives.
            AddFunctionCommand = new DelegateCommand(OnAddFunction);
            DeleteFunctionCommand = new DelegateCommand(OnDeleteFunction);
            DeleteAllFunctionsCommand = new DelegateCommand(OnDeleteAllFunctions);
            UndoCommand = new DelegateCommand(OnUndo);
            RedoCommand = new DelegateCommand(OnRedo);
            CopyMoveMacroCommand = new DelegateCommand(OnCopyMoveMacro);
            SaveMacroFileCommand = new DelegateCommand(OnSaveMacroFile);
            DownloadMacroCommand = new DelegateCommand(OnDownloadMacro);

            _bWorkerDownloadMacro = new BackgroundWorker();
            _bWorkerDownloadMacro.DoWork += WorkerDoDownloadMacro;
            _bWorkerDownloadMacro.RunWorkerCompleted += WorkerDownloadMacroCompleted;
            
            // Order matters here: the combobox built in CreateToolbarItems takes _functionTypes,
            // _selectedFunctionType and _functionTypeChanged, and UpdateMemoryCharts walks
            // _toolbarItems. SelectFunction(null) is safe before GridView is assigned because the
            // grid is touched only for a non-null function.
            CreateFunctionTypes();
            _functionTypeChanged = OnFunctionTypeChanged;

            CreateToolbarItems();
            this.UpdateMemoryCharts();
            this.SelectFunction(null);
        }

        public RadWindow Window
        {
            get { return this._window; }
            set
            {
                this._window = value;
                this.OnPropertyChanged("Window");
            }
        }

        /// <summary>
        /// Reads through to the macro, so it throws once OnClose has set _macro to null.
        /// </summary>
        public UInt16 MacroNumber
        {
            get { return _macro.Number;}
        }

        public ObservableCollection<IToolbarElement> ToolbarItems
        {
            get { return _toolbarItems; }
            set
            {
                _toolbarItems = value;
                OnPropertyChanged("ToolbarItems");
            }
        }


        /// <summary>
        /// Relative resource paths for the toolbar icons, resolved against the location of the view
        /// that binds them.
        /// </summary>
        public String AddFunctionImage
        {
          get {return "../Resources/add.png";
               }
        }

		public String DeleteFunctionImage
        {
          get {return "../Resources/remove.png";
               }
        }

		public String DeleteAllFunctionsImage
        {
          get {return "../Resources/removeAll.png";
               }
        }

		public String UnDoImage
        {
          get {return "../Resources/undo.png";
               }
        }

		public String ReDoImage
        {
          get {return "../Resources/redo.png";
               }
        }

        /// <summary>
        /// The setter replaces the macro's own collection rather than a copy held here, so any
        /// binding to the old collection goes stale until the Functions notification arrives.
        /// </summary>
        public ObservableCollection<IComposerFunction> Functions
        {
            get { return this._macro.Functions; }
            set
            {
                this._macro.Functions = value;
                OnPropertyChanged("Functions");
            }
        }

        public String SelectedFunctionType
        {
            get { return this._selectedFunctionType; }
            set
            {
                this._selectedFunctionType = value;
                OnPropertyChanged("SelectedFunctionType");
            }
        }

        public ObservableCollection<string> FunctionTypes
        {
            get { return this._functionTypes; }
            set
            {
                this._functionTypes = value;
                OnPropertyChanged("FunctionTypes");
            }
        }

        public IComposerFunction SelectedFunction
        {
            get { return this._selectedFunction; }
            set
            {
                this._selectedFunction = value;
                this.OnPropertyChanged("SelectedFunction");
            }
        }

        public RadGridView GridView
        {
            get { return this._gridView; }
            set
            {
                this._gridView = value;
                this.OnPropertyChanged("GridView");
            }
        }

        public ICommand MacroSelectionCommand
        {
            get;
            private set;
        }

        public ICommand SizeRecalcCommand
        {
            get;
            private set;
        }

        public ICommand FunctionSelectionCommand
        {
            get;
            private set;
        }

        public DelegateCommand AddFunctionCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// The combobox text with its spaces removed must equal an EFunctionType member name. For
        /// example, a description "A B" becomes "AB". A description that differs from the member
        /// name in more than spaces makes Enum.Parse throw, and the catch reports that as a failed
        /// add. The grid's current selection is handed to addFunction alongside the new function,
        /// and the new function then becomes the selection.
        /// </summary>
        public void OnAddFunction(Object arg)
        {
            try
            {
                string sAux = this.SelectedFunctionType.Replace(" ", "");
                EFunctionType eFunction = (EFunctionType)Enum.Parse(typeof(EFunctionType), sAux);
                // Throws if GridView has not yet been assigned; the catch turns that into the same
                // "Unable to add function" message.
                IComposerFunction selected = (IComposerFunction)this.GridView.SelectedItem;

                IComposerFunction newFunction = FunctionFactory.Create(eFunction, this._functionValesChangedDelegate, this._myMC);

                this._macro.addFunction(newFunction, selected);

                OnPropertyChanged("Functions");
                this.UpdateMemoryCharts();
                this.SelectFunction(newFunction);

            }
            catch (Exception ex)
            {
                this.ShowError("Error found", "Unable to add function");
            }
        }

        public DelegateCommand DeleteFunctionCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// arg is the view's collection of selected rows. A value of another type fails the cast
        /// and is reported through the catch. After deletion the first remaining function is
        /// selected, or nothing if the macro is now empty.
        /// </summary>
        public void OnDeleteFunction(Object arg)
        {
            try
            {
                if (arg != null)
                {
                    ObservableCollection<object> functionsToDelete = (ObservableCollection<object>)arg;
                    if (functionsToDelete != null)
                    {
                        this._macro.DeleteFunctions(functionsToDelete);

                        OnPropertyChanged("Functions");
                        this.UpdateMemoryCharts();
                        if (this._macro.Functions.Count > 0)
                        {
                           this.SelectFunction(this._macro.Functions.ElementAt(0));
                        }
                        else
                        { 
                            this.SelectFunction(null); 
                        } 
                        
                        // Emptying the caller's selection collection keeps already-deleted rows
                        // from being passed in again.
                        functionsToDelete.Clear();
                    }
                }
                else
                {
                    this.ShowError("Delete function", "No function selected");
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error found", "Unable to delete function");
            }
        }

         public DelegateCommand DeleteAllFunctionsCommand
        {
            get;
            private set;
        }
        public void OnDeleteAllFunctions(Object arg)
        {
            try
            {
                // The only guard is that the collection exists; an empty macro still runs the full
                // refresh.
                if  (this._macro.Functions != null)
                {
                    this._macro.deleteAllFunctions();
                    OnPropertyChanged("Functions");
                    this.UpdateMemoryCharts();
                    this.SelectFunction(null);
                }
            }
            catch (Exception ex)
            {
                this.ShowError("Error found", "Unable to delete all functions");
            }
        }

        public DelegateCommand UndoCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Undo and redo clear the selection because the restored function list may no longer hold
        /// the previously selected object.
        /// </summary>
        public void OnUndo(Object arg)
        {
            try
            {
                this._macro.UnDo();
                OnPropertyChanged("Functions");
                this.UpdateMemoryCharts();
                this.SelectFunction(null);
            }
            catch (Exception ex)
            {
                this.ShowError("Error found", "Unable to undo");
            }
        }

        public DelegateCommand RedoCommand
        {
            get;
            private set;
        }
        public void OnRedo(Object arg)
        {
            try
            {
                this._macro.ReDo();
                OnPropertyChanged("Functions");
                this.UpdateMemoryCharts();
                this.SelectFunction(null);
            }
            catch (Exception ex)
            {
                this.ShowError("Error found", "Unable to redo");
            }
        }

        public ICommand CopyMoveMacroCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Without a drive file for this controller nothing happens. The region Context is cleared
        /// before the modal dialog so that any value found afterwards must come from this dialog
        /// run. A MacroCopyWindowConfig left there names the target macro; the Context is reset and
        /// MacroSelectionCommand switches the editor to that macro.
        /// </summary>
        public void OnCopyMoveMacro(Object arg)
        {
            ComposerFile file = ComposerFileManager.Instance.GetDriveFile(this._myMC.Name);
            if (file != null)
            {
                this._regionManager.Regions["MainRegion"].Context = "";
                var window = new MacroCopyWindow(file, MacroNumber);
                window.Owner = this.Window;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
                window.ShowDialog();
                // Raised even when the dialog is cancelled, so the grid re-reads the list after a
                // move that may have altered it.
                this.OnPropertyChanged("Functions");
                if (this._regionManager.Regions["MainRegion"].Context != "")
                {
                    MacroCopyWindowConfig config = (MacroCopyWindowConfig)this._regionManager.Regions["MainRegion"].Context;
                    this._regionManager.Regions["MainRegion"].Context = "";

                    this.MacroSelectionCommand.Execute(config._u16MacroNumberTo);
                }
            }
        }

        public DelegateCommand DownloadMacroCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// The confirmation dialog is modal, and its Closed handler runs before ShowDialog returns,
        /// so bExecuteDownload holds the user's answer by the time it is tested.
        /// </summary>
        public void OnDownloadMacro(Object arg)
        {
            if (this._macro != null)
            {
                bExecuteDownload = false;
                String title = "Download Macro";
                String body = "This operation will download current macro to the drive.\nMotor will be switched off during the process.\nDo you want to continue?";
                var userWindow = new UserInteractionWindow(UserWindowType.YesNo, title, body);
                userWindow.Owner = this.Window;
                userWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userWindow.Closed += OnClosedDownloadMacro;
                userWindow.ShowDialog();

                if (bExecuteDownload == true)
                {
                    this._bErrorFound = false;
                    this._sErrorDescription = "";

                    if (!this._bWorkerDownloadMacro.IsBusy)
                    {
                        // If a previous download is still running, no new work starts, but the
                        // loading dialog below is still shown.
                        this._bWorkerDownloadMacro.RunWorkerAsync();
                    }

                    // RunWorkerCompleted is posted to this UI thread, so it cannot run until
                    // ShowDialog below starts pumping messages. By then _loadingViewModel is
                    // assigned, even though it is created after the worker starts.
                    this._loadingViewModel = new LoadingViewModel();
                    this._loadingViewModel.IsBusy = true;
                    this._loadingViewModel.Message = "Downloading Macro to Drive..";

                    this._loadingWindow = new LoadingWindow();
                    this._loadingWindow.Height = 150;
                    this._loadingWindow.Width = 250;
                    this._loadingWindow.Owner = this.Window;
                    this._loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this._loadingWindow.Header = "Please wait";
                    // Both brushes come from ARGB hex strings converted by BrushConverter.
                    this._loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));
                    this._loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                    this._loadingWindow.ResizeMode = ResizeMode.NoResize;
                    this._loadingWindow.CanMove = false;
                    this._loadingWindow.setDataContext(_loadingViewModel);
                    // Blocks here until the completion handler calls OnClose on the loading view
                    // model; this call only assigns it as the data context.
                    this._loadingWindow.ShowDialog();
                }
            }
            else
            {
                this.ShowError("Download Macro", "No macro selected");
            }
        }

        private void OnClosedDownloadMacro(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                bExecuteDownload = true;
            }
        }

        /// <summary>
        /// Runs on a worker thread. Movement is stopped first, the macro slot is reset using the
        /// number carried in the first instruction's Value, and then every instruction with a
        /// non-empty Index is written with confirmation, in list order. The first failed write
        /// throws, which skips all later writes and leaves MacrosInfoUpdated unchanged.
        /// </summary>
        private void WorkerDoDownloadMacro(object sender, DoWorkEventArgs e)
        {
            try
            {
                this._myMC.StopMovement();

                // A macro whose code has no instructions makes ElementAt(0) throw; that lands in
                // the catch below as a download failure.
                EmclMacro emclMacro = this._macro.getMacroCode();
                
                //Reset macro function:
                String sMacroNumber = emclMacro.Instructions.ElementAt(0).Value;
                this.ResetMacro(sMacroNumber);

                foreach (MacroInstruction mI in emclMacro.Instructions)
                {
                    if (mI.Index != "")
                    {
                        MCObjectIOResult result = this._myMC.writeMCObjectToNetworkConfirmed(mI.Index, mI.Subindex, mI.Value);
                        if (result.ErrorFound)
                        {
                            throw new Exception(result.ErrorInfo.ErrorInfo);
                        }
                    }
                }

                this._myMC.MacrosInfoUpdated = false; //Force Macros Info scan in next connection

            }
            catch (Exception ex)
            {
                // The error fields are written on the UI thread, the same thread on which the
                // completion handler later reads them.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this._bErrorFound = true;
                    this._sErrorDescription = "Download failed: " + ex.Message;
                }));
            }
        }

        /// <summary>
        /// Always ends the busy state and closes the loading view model, whether or not the
        /// download succeeded. An error message follows only when the worker recorded one.
        /// </summary>
        private void WorkerDownloadMacroCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            if (this._bErrorFound)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.ShowError("Download Macro", _sErrorDescription);
                }));
            }
        }

        public DelegateCommand SaveMacroFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The chosen extension selects the format. A name ending in .ximf (any letter case) stores
        /// the composer macro itself, and .mlm stores the code produced by getMacroCode. A name
        /// with any other ending writes nothing and shows no message.
        /// </summary>
        public void OnSaveMacroFile(Object arg)
        {
            if (this._macro != null)
            {
                try
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = "macro_" + this._macro.Number.ToString(); // Default file name
                    saveFileDialog.DefaultExt = ".ximf"; // Default file extension
                    saveFileDialog.Filter = "Xml Jallanex Macros File|*.ximf|MotionLab Macro|*.mlm"; // Filter files by extension

                    // Show save file dialog box
                    Nullable<bool> result = saveFileDialog.ShowDialog();

                    // Process save file dialog box results
                    if (result == true)
                    {
                        String sPathname = saveFileDialog.FileName;
                        // For example, "C:\data\macro_3.ximf" splits into "C:", "data",
                        // "macro_3.ximf", which gives the path "C:\data\" and the name
                        // "macro_3.ximf". A name with no backslash gives an empty path.
                        String[] splits = sPathname.Split('\\');
                        sMacrosFilePath = "";
                        for (int i = 0; i < splits.Length - 1; i++)
                        {
                            sMacrosFilePath += splits[i] + "\\";
                        }
                        sMacrosFileName = splits[splits.Length - 1];

                        if (sMacrosFileName.EndsWith(".ximf", true, CultureInfo.InvariantCulture))
                        {
                            ComposerFileManager.Instance.SaveSingleMacroToFile(sMacrosFilePath, sMacrosFileName, this._macro);
                        }
                        else if (sMacrosFileName.EndsWith(".mlm", true, CultureInfo.InvariantCulture))
                        {
                            EmclMacro emclMacro = this._macro.getMacroCode();
                            MacroFileSerializer fileSerializer = new MacroFileSerializer();
                            fileSerializer.SaveSingleMacroToMlmFile(sMacrosFilePath, sMacrosFileName, emclMacro);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Serializer and file system errors are all caught here and shown with their
                    // message; a cancelled dialog returns quietly.
                    ShowError("SaveMacroFile", "Unable to save file: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// ClearMemento must run while _macro is still set. The references are then dropped, and
        /// MacroSelectionCommand is executed with null last. After this, members that touch _macro,
        /// _myMC or the toolbar will throw.
        /// </summary>
        public void OnClose()
        {
            this._macro.ClearMemento();
            this._window = null;
            this._myMC = null;
            this._macro = null;
            this._functionTypes.Clear();
            this._toolbarItems.Clear();
            this._functionValesChangedDelegate = null;
            this._functionTypeChanged = null;
            this.MacroSelectionCommand.Execute(null);
        }

        private void OnFunctionTypeChanged(String sFunctionType)
        {
            this._selectedFunctionType = sFunctionType;
        }

        /// <summary>
        /// Called after a function's Active flag has already changed. Turning a function off can
        /// only free memory, so only the charts are refreshed. Turning one on recomputes usage;
        /// above 128 the flag is set back to false and an error is shown. The final
        /// UpdateMemoryCharts recomputes usage after any revert, so the charts show the accepted
        /// state.
        /// </summary>
        public void ActivateFunction(IComposerFunction function)
        {
            if (function.Active == false)
            {
                this.UpdateMemoryCharts();
                return;
            }

            this._macro.UpdateMemoryUsage();
            if (this._macro.Memory.UsedMemory > 128)
            {
                function.Active = false;
                this.ShowError("Error", "Function cannot be activated: not enought memory.");
            }

            this.UpdateMemoryCharts();
        }

        /// <summary>
        /// Internal entry point for recording an undo step. It is skipped after OnClose, and it
        /// refreshes the charts so the undo and redo button states follow the new stack sizes.
        /// </summary>
        internal void CreateUndo()
        {
            if (_macro != null)
            {
                _macro.CreateUnDo();
                UpdateMemoryCharts();
            }
        }

        /// <summary>
        /// Writes the field directly, so SelectedFunction raises no PropertyChanged here. The owner
        /// receives a two-item list [macro number, function]. The list is cleared once Execute
        /// returns, so the receiver must copy whatever it needs during the call. The grid is
        /// updated only for a non-null function, so the grid keeps its old highlight when the
        /// selection is cleared.
        /// </summary>
        public void SelectFunction(IComposerFunction function)
        {
            this._selectedFunction = function;
            List<object> functionNumber = new List<object>();
            functionNumber.Add(this._macro.Number);
            functionNumber.Add(this._selectedFunction);

            this.FunctionSelectionCommand.Execute(functionNumber);
            functionNumber.Clear();

            this.DeleteEnabled(this._selectedFunction != null);

            if (function != null)
            {
                this._gridView.SelectedItem = function;
            }
        }

        /// <summary>
        /// Re-announces the current macro and its remembered function to the owner without changing
        /// either, using the same two-item list contract as SelectFunction.
        /// </summary>
        public void SelectMacro()
        {
            List<object> functionNumber = new List<object>();
            functionNumber.Add(this._macro.Number);
            functionNumber.Add(this._selectedFunction);

            this.FunctionSelectionCommand.Execute(functionNumber);
            functionNumber.Clear();

            this.DeleteEnabled(this._selectedFunction != null);

            if (_selectedFunction != null)
            {
                this._gridView.SelectedItem = _selectedFunction; 
            }
        }

        /// <summary>
        /// Usage must be recomputed before SizeRecalcCommand runs so the charts read fresh values.
        /// The toolbar refresh comes last because it depends on the function count and the undo and
        /// redo sizes.
        /// </summary>
        public void UpdateMemoryCharts()
        {
            this._macro.UpdateMemoryUsage();
            this.SizeRecalcCommand.Execute(null);
            this.UpdateToolbarButtons();
        }

        /// <summary>
        /// Reloads this macro by number from the drive file so that changes made elsewhere (for
        /// example by a copy or move) are picked up. The views are refreshed only when the file and
        /// the macro are both found.
        /// </summary>
        public void UpdateFunctions()
        {
            ComposerFile file = ComposerFileManager.Instance.GetDriveFile(this._myMC.Name);
            if (file != null)
            {
                ComposerMacro macro = file.GetMacro(this._macro.Number);
                if (macro != null)
                {
                   this._macro = macro;
                   OnPropertyChanged("Functions");
                   this.UpdateMemoryCharts();
                   this.SelectFunction(null);
                }
            }
        }

        /// <summary>
        /// Writes the macro number to a fixed object index and subindex with confirmation. Both a
        /// reported error and a thrown one become one exception naming the macro, which the
        /// download worker then reports.
        /// </summary>
        private void ResetMacro(String sMacroNumberTo)
        {
            try
            { 
                String sIndex = "0x2c04";
                String sSubindex = "0x04";
                MCObjectIOResult result = this._myMC.writeMCObjectToNetworkConfirmed(sIndex, sSubindex, sMacroNumberTo);
                if (result.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to reset macro " + sMacroNumberTo);
            }
        }

        /// <summary>
        /// Builds the combobox entries in enum declaration order, preferring each member's
        /// Description attribute over its name. OnAddFunction reverses this mapping by stripping
        /// spaces. The enum must have at least one member, or ElementAt(0) throws while the
        /// constructor runs.
        /// </summary>
        private void CreateFunctionTypes()
        {
            this._functionTypes = new ObservableCollection<string>();

            foreach (EFunctionType eFunction in Enum.GetValues(typeof(EFunctionType)))
            {
                String sValue = eFunction.ToString();
                FieldInfo fi = eFunction.GetType().GetField(eFunction.ToString());
                DescriptionAttribute[] attr = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr.Length > 0)
                {
                    sValue = attr[0].Description;
                }
                this._functionTypes.Add(sValue);
            }
            OnPropertyChanged("FunctionTypes");
            this.SelectedFunctionType = this._functionTypes.ElementAt(0);

        }

        /// <summary>
        /// Delete depends on the current selection. Delete-all and download need at least one
        /// function, and redo and undo need a non-empty stack.
        /// </summary>
        private void UpdateToolbarButtons()
        {
            DeleteEnabled(_selectedFunction != null);
            DeleteAllEnabled(_macro.Functions.Count > 0);
            DownloadEnabled(_macro.Functions.Count > 0);
            RedoEnabled(_macro.RedoSize > 0);
            UndoEnabled(_macro.UndoSize > 0);
        }

        //Adding ToolBarButtons:
        private void CreateToolbarItems()
        {
            _toolbarItems = new ObservableCollection<IToolbarElement>();

            ToolbarButton addFunctionButton = new ToolbarButton(
                "AddFunctionButton", "Add", "../Resources/add.png", "Add Function to Macro", AddFunctionCommand);
            _toolbarItems.Add(addFunctionButton);

            // The combobox receives the types collection and the delegate, so later changes to the
            // choice bypass the SelectedFunctionType setter.
            ToolbarCombobox functionSelect = new ToolbarCombobox(
                "TypesCombo", _functionTypes, _selectedFunctionType, 140, _functionTypeChanged);
            _toolbarItems.Add(functionSelect);

            ToolbarSeparator separator1 = new ToolbarSeparator("Separator1");
            _toolbarItems.Add(separator1);

            // Starts disabled because nothing is selected until SelectFunction runs.
            ToolbarButton deleteButton = new ToolbarButton(
                "DeleteButton", "Remove", "../Resources/remove.png", "Delete selected Function from Macro", DeleteFunctionCommand);
            deleteButton.IsEnabled = false;
            _toolbarItems.Add(deleteButton);

            ToolbarButton deleteAllButton = new ToolbarButton(
                "DeleteAllButton", "Remove All", "../Resources/removeAll.png", "Delete All Functions from Macro", DeleteAllFunctionsCommand);
            _toolbarItems.Add(deleteAllButton);

            ToolbarButton undoButton = new ToolbarButton(
                "UndoButton", "Undo", UnDoImage, "Undo last change", UndoCommand);
            _toolbarItems.Add(undoButton);

            ToolbarButton redoButton = new ToolbarButton(
                "RedoButton", "Redo", ReDoImage, "Redo last change", RedoCommand);
            _toolbarItems.Add(redoButton);

            ToolbarSeparator separator3 = new ToolbarSeparator("Separator3");
            _toolbarItems.Add(separator3);

            ToolbarButton saveFileMacroButton = new ToolbarButton(
                "SaveFileMacroButton", "Save", "../Resources/file_save.png", "Save Macro To File", SaveMacroFileCommand);
            _toolbarItems.Add(saveFileMacroButton);

            // The download button exists only for single-axis controllers; for other types,
            // DownloadEnabled finds no match and changes nothing.
            if (_myMC.Type == MotionControllerType.SingleAxis)
            {
                ToolbarButton downloadMacroButton = new ToolbarButton(
                "DownloadMacroButton", "Download", "../Resources/download_macro.png", "Download Current Macro", DownloadMacroCommand);
                _toolbarItems.Add(downloadMacroButton);
            }

            ToolbarSeparator separator4 = new ToolbarSeparator("Separator4");
           _toolbarItems.Add(separator4);

            ToolbarButton copyMacroButton = new ToolbarButton(
                "CopyMacroButton", "Copy/Move", "../Resources/save.png", "Copy/Move Macro", this.CopyMoveMacroCommand);
            _toolbarItems.Add(copyMacroButton);


            OnPropertyChanged("ToolbarItems");
        }

        /// <summary>
        /// Each enable helper finds its button by the Name string given in CreateToolbarItems and
        /// stops at the first match. Renaming a button there without changing the string here
        /// leaves its state fixed.
        /// </summary>
        private void DeleteEnabled(Boolean bDeleteEnabled)
        {
            foreach (IToolbarElement iToolbarElement in _toolbarItems)
            {
                if (iToolbarElement.Name == "DeleteButton")
                {
                    ((ToolbarButton)iToolbarElement).IsEnabled = bDeleteEnabled;
                    break;
                }
            }
        }

        private void DeleteAllEnabled(Boolean bDeleteAllEnabled)
        {
            foreach (IToolbarElement iToolbarElement in _toolbarItems)
            {
                if (iToolbarElement.Name == "DeleteAllButton")
                {
                    ((ToolbarButton)iToolbarElement).IsEnabled = bDeleteAllEnabled;
                    break;
                }
            }
        }

        private void DownloadEnabled(Boolean bDownloadEnabled)
        {
            foreach (IToolbarElement iToolbarElement in _toolbarItems)
            {
                if (iToolbarElement.Name == "DownloadMacroButton")
                {
                    ((ToolbarButton)iToolbarElement).IsEnabled = bDownloadEnabled;
                    break;
                }
            }
        }

        private void RedoEnabled(Boolean bRedoEnabled)
        {
            foreach (IToolbarElement iToolbarElement in _toolbarItems)
            {
                if (iToolbarElement.Name == "RedoButton")
                {
                    ((ToolbarButton)iToolbarElement).IsEnabled = bRedoEnabled;
                    break;
                }
            }
        }

        private void UndoEnabled(Boolean bUndoEnabled)
        {
            foreach (IToolbarElement iToolbarElement in _toolbarItems)
            {
                if (iToolbarElement.Name == "UndoButton")
                {
                    ((ToolbarButton)iToolbarElement).IsEnabled = bUndoEnabled;
                    break;
                }
            }
        }

        /// <summary>
        /// Modal and owned by the editor window, so the caller waits until the user closes the
        /// message. During a download, the completion handler calls this on the UI thread.
        /// </summary>
        private void ShowError(String sHeader, String sMessage)
        {
            var window = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            window.Owner = this.Window;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
    }
}

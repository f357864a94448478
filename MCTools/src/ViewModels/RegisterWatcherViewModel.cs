/*
 * Backs a grid of watched device registers: each row names a register by index and subindex, is
 * checked against the current controller's object table, and then shows that object's name, type
 * and value. Commands read or write one row or every row through the controller's confirmed
 * network calls, then push the returned objects back into the controller. Every entry point first
 * fetches the online controller for the current drive into _myMC, and the lookup, read, write and
 * formatting helpers depend on it. After each change the valid rows are reformatted as decimal or
 * hexadecimal text according to IsWatcherInDecimal, and failures are shown as modal error dialogs.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;
using System.Windows;
using MCManager.Views;
using System.Collections.ObjectModel;
using MCTools.Models;
using System.Windows.Threading;
using Telerik.Windows.Data;

namespace MCTools.ViewModels
{
    public class RegisterWatcherViewModel : ViewModelBase
    {
        /// <summary>
        /// Controller used by every lookup, read, write and format; each command and validation
        /// refreshes it before use, and it stays null until one of them first obtains a controller.
        /// </summary>
        private MotionController _myMC;
        private DataTransformer _dt;
        /// <summary>
        /// False by default, so values start out in hexadecimal.
        /// </summary>
        private bool _bIsWatcherInDecimal;
        private ObservableCollection<RegisterWatchValue> _registersWatchList;

        public RegisterWatcherViewModel()
        {
            _dt = new DataTransformer();

            _bIsWatcherInDecimal = false;

            // add an first grid item
            _registersWatchList = new ObservableCollection<RegisterWatchValue>();
            // The grid starts with one blank row to type into; NewGridRow relies on the list
            // holding at least one row.
            _registersWatchList.Add(new RegisterWatchValue());

            // The single-row commands receive the bound row as their parameter, while the all-row
            // commands ignore theirs.
            this.ReadSingleRegisterValueCommand = new DelegateCommand<object>(this.OnReadSingleRegisterValue);
            this.WriteSingleRegisterValueCommand = new DelegateCommand<object>(this.OnWriteSingleRegisterValue);
            this.ReadAllRegisterValuesCommand = new DelegateCommand<object>(this.OnReadAllRegisterValues);
            this.WriteAllRegisterValuesCommand = new DelegateCommand<object>(this.OnWriteAllRegisterValues);
        }

        /// <summary>
        /// Relative image paths exposed for binding in the view.
        /// </summary>
        public string DriveUploadImage
        {
            get
            {
                return @"../Resources/drive_upload.png";
            }
        }

        public string DriveDownloadImage
        {
            get
            {
                return @"../Resources/drive_download.png";
            }
        }

        /// <summary>
        /// Bool value to enable/disable watcher diaplay value: Decimal or Hexadecimal
        /// </summary>
        public bool IsWatcherInDecimal
        {
            get
            {
                return _bIsWatcherInDecimal;
            }
            set
            {
                // Setting the flag immediately rewrites every valid row in the new base, e.g. an
                // UNSIGNED8 row showing "0xFF" becomes "255".
                _bIsWatcherInDecimal = value;
                OnPropertyChanged("IsWatcherInDecimal");

                // Reconvert watcher's displayed values
                this.RecalcWatcherValues();
            }
        }

        /// <summary>
        /// Collection of Register to be  watched
        /// </summary>
        public ObservableCollection<RegisterWatchValue> RegistersWatchList
        {
            get
            {
                return _registersWatchList;
            }
            set
            {
                // NewGridRow expects a replacement list to hold at least one row, and the new list
                // is not reformatted when it is assigned.
                _registersWatchList = value;
                OnPropertyChanged("RegistersWatchList");
            }
        }

        /// <summary>
        /// Read Single Register Value
        /// </summary>
        public ICommand ReadSingleRegisterValueCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Reads the row passed as the command parameter. A null parameter does nothing, and a
        /// parameter that is not a RegisterWatchValue fails the cast and is reported as an error. A
        /// failed read still leaves the device's returned value in the row, because
        /// ReadRegisterValue stores it before checking the error flag.
        /// </summary>
        public void OnReadSingleRegisterValue(object arg)
        {
            try
            {
                // Must run before ReadRegisterValue, which looks up the register through _myMC.
                this._myMC = this.GetCurrentController();

                RegisterWatchValue registerWatchValue = null;

                if (arg != null)
                {
                    registerWatchValue = (RegisterWatchValue)arg;

                    // NOTE - Reading from 'Register' Table
                    var objIOResult = this.ReadRegisterValue(registerWatchValue);
                    // IMPORTANT - update Controller's object values using the value MCObject from ioResults
                    this._myMC.setControllerNetworkValue(objIOResult.Object);

                    // Reconvert watcher's displayed values
                    this.RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Write Single Register Value
        /// </summary>
        public ICommand WriteSingleRegisterValueCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Writes the row's current text to the device. The controller's copy is updated only when
        /// the write succeeds, because WriteRegisterValue throws on an error result and the update
        /// step is then skipped.
        /// </summary>
        public void OnWriteSingleRegisterValue(object arg)
        {
            try
            {
                this._myMC = this.GetCurrentController();

                RegisterWatchValue registerWatchValue = null;

                if (arg != null)
                {
                    registerWatchValue = (RegisterWatchValue)arg;

                    // NOTE - Writing to 'Register' Table
                    var objIOResult = this.WriteRegisterValue(registerWatchValue);
                    // IMPORTANT - update Controller's object values using the value MCObject from ioResults
                    this._myMC.setControllerNetworkValue(objIOResult.Object);

                    // Reconvert watcher's displayed values
                    this.RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Read All Register Values
        /// </summary>
        public ICommand ReadAllRegisterValuesCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Reads every row, including the trailing blank one. A row that throws, for example one
        /// with no matching object or a read error, is left out of the results without a message,
        /// so one bad row does not stop the rest. The successful results are then handed to the
        /// controller in one batch, and all rows are reformatted.
        /// </summary>
        public void OnReadAllRegisterValues(object arg)
        {
            try
            {
                this._myMC = this.GetCurrentController();

                if (this._registersWatchList != null)
                {
                    var readMCObjectsResults = new ObservableCollection<MCObjectIOResult>();
                    foreach (var item in this._registersWatchList)
                    {
                        try
                        {
                            // NOTE - Reading from 'Register' Table
                            readMCObjectsResults.Add(this.ReadRegisterValue(item));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // IMPORTANT - update Controller's object values using the MCObject from IOResult
                    var objsList = this._myMC.getObjectsfromIOResult(readMCObjectsResults);
                    // Runs even when every row failed; the result list passed in is then empty.
                    this._myMC.setControllerNetworkValues(objsList);

                    // Reconvert watcher's displayed values
                    this.RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Write All Register Values
        /// </summary>
        public ICommand WriteAllRegisterValuesCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Same flow as the read-all command, but it writes each row's value. Rows that throw,
        /// including blank or unknown registers and writes reporting an error, are skipped
        /// silently, so only confirmed writes reach the controller's batch update.
        /// </summary>
        public void OnWriteAllRegisterValues(object arg)
        {
            try
            {
                this._myMC = this.GetCurrentController();

                if (this._registersWatchList != null)
                {
                    var writeMCObjectsResults = new ObservableCollection<MCObjectIOResult>();
                    foreach (var item in this._registersWatchList)
                    {
                        try
                        {
                            // NOTE - Writing to 'Register' Table
                            writeMCObjectsResults.Add(this.WriteRegisterValue(item));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // IMPORTANT - update Controller's object values using the MCObject from IOResult
                    var objsList = this._myMC.getObjectsfromIOResult(writeMCObjectsResults);
                    this._myMC.setControllerNetworkValues(objsList);

                    // Reconvert watcher's displayed values
                    this.RecalcWatcherValues();
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Keeps one blank row at the end of the grid. A new empty row is added only once the last
        /// row has an index, so repeated calls while the last row is blank add nothing. An empty
        /// list makes ElementAt receive -1 and throw.
        /// </summary>
        public void NewGridRow()
        {
            var rowEditItem = this._registersWatchList.ElementAt(this._registersWatchList.Count - 1);

            if ((rowEditItem != null) && (rowEditItem.Index != null) && (rowEditItem.Index != ""))
            {
                _registersWatchList.Add(new RegisterWatchValue());
            }
        }

        /// <summary>
        /// Checks an index typed into a row. Non-empty text is converted to an unsigned 32-bit
        /// number and stored back as uppercase hex, e.g. a converted value of 4096 becomes
        /// "0x1000". The row then takes the matching object's name, type and formatted value and is
        /// marked valid. Empty text clears the row and marks it invalid.
        /// </summary>
        internal void ValidateIndex(RegisterWatchValue rowItem, string sValue)
        {
            if (sValue != "")
            {
                try
                {
                    this._myMC = this.GetCurrentController();
                }
                catch (Exception)
                {
                    // Kept apart from the index errors below, so a missing drive is reported as
                    // "Invalid Controller" rather than "Invalid Index".
                    throw new Exception("Invalid Controller");
                }

                try
                {
                    // Recalculating Index value: NOTE - IMPORTANT - in hexadecimal
                    uint indexVal = this._dt.getNumericValueU32(sValue);
                    // Written before the lookup. An index that converts but matches no object
                    // therefore still leaves the normalized text in the row, while Name, DataType,
                    // Value and IsValidRegister keep their earlier values.
                    rowItem.Index = "0x" + indexVal.ToString("X");

                    // When Index changes its value, by default set the SubIndex value to "0x00"
                    if ((rowItem.SubIndex == null) || (rowItem.SubIndex == ""))
                    {
                        // Only an empty subindex is replaced. An existing one is kept, so changing
                        // just the index pairs the new index with the old subindex.
                        rowItem.SubIndex = "0x00";
                    }

                    // Getting MCObject by Index & SubIndex: IMPORTANT - "SubIndex" must be a valid hexadecimal value
                    MCObject myMCObject = this._myMC.getObjectByIndex(rowItem.Index, rowItem.SubIndex);
                    if (myMCObject == null)
                    {
                        // A missing object is turned into an exception so that, like a conversion
                        // failure, it ends in the "Invalid Index" message below.
                        throw new Exception();
                    }

                    // Refreshing Watcher's row values
                    rowItem.Name = myMCObject.Name;
                    rowItem.DataType = myMCObject.DataTypeGrid;
                    rowItem.Value = this.RecalcValue(myMCObject, this._bIsWatcherInDecimal);

                    // Setting Grid Row as a Valid register
                    rowItem.IsValidRegister = true;
                }
                catch (Exception)
                {
                    // Every failure in this block, including lookup and formatting, is reported
                    // with this one message, and the original exception is dropped.
                    throw new Exception("Invalid Index");
                }
            }
            else
            {
                // With a blank index the dependent columns are emptied and the row stops counting
                // as a register, so RecalcWatcherValues skips it.
                rowItem.SubIndex = "";
                rowItem.Name = "";
                rowItem.DataType = "";
                rowItem.Value = "";

                // Setting Grid Row as an invalid register
                rowItem.IsValidRegister = false;
            }
        }

        /// <summary>
        /// Converts the subindex to an unsigned byte and stores it as uppercase hex without
        /// padding. For example, a converted value of 1 becomes "0x1", whereas the default set by
        /// ValidateIndex is "0x00". The row is then reloaded from the object at the row's current
        /// index, so the result depends on an index already being set.
        /// </summary>
        internal void ValidateSubIndex(RegisterWatchValue rowItem, string sValue)
        {
            if (sValue != "")
            {
                try
                {
                    this._myMC = this.GetCurrentController();
                }
                catch (Exception)
                {
                    throw new Exception("Invalid Controller");
                }

                try
                {
                    byte subIndexVal = this._dt.getNumericValueU8(sValue);
                    rowItem.SubIndex = "0x" + subIndexVal.ToString("X");

                    // Getting MCObject by Index & SubIndex: IMPORTANT - "SubIndex" must be a valid hexadecimal value
                    MCObject myMCObject = this._myMC.getObjectByIndex(rowItem.Index, rowItem.SubIndex);
                    if (myMCObject == null)
                    {
                        throw new Exception();
                    }

                    // Refreshing Watcher's row values
                    rowItem.Name = myMCObject.Name;
                    rowItem.DataType = myMCObject.DataTypeGrid;
                    rowItem.Value = this.RecalcValue(myMCObject, this._bIsWatcherInDecimal);

                    // Setting Grid Row as a Valid register
                    rowItem.IsValidRegister = true;
                }
                catch (Exception)
                {
                    // Failures here, including a subindex that matches no object, reuse the
                    // "Invalid Index" message.
                    throw new Exception("Invalid Index");
                }

            }
            else if ((rowItem.Index != null) && (rowItem.Index != ""))
            {
                // An empty subindex is rejected only when the row has an index; on a blank row it
                // is accepted and nothing changes.
                throw new Exception("Invalid SubIndex");
            }
        }

        /// <summary>
        /// Accepts a typed value only for a row already marked valid, then reformats it in the
        /// current base by the register's data type. For example, if the text converts to 255 in an
        /// UNSIGNED8 row in hexadecimal mode, the row shows "0xFF".
        /// </summary>
        internal void ValidateValue(RegisterWatchValue rowItem, string sValue)
        {
            if (sValue != "")
            {
                try
                {
                    this._myMC = this.GetCurrentController();
                }
                catch (Exception)
                {
                    throw new Exception("Invalid Controller");
                }

                if (rowItem.IsValidRegister == true)
                {
                    try
                    {
                        // The raw text is stored first because RecalcValue reads it from the row.
                        // If formatting then fails, the raw text stays in the row when the
                        // exception is raised.
                        rowItem.Value = sValue;
                        rowItem.Value = this.RecalcValue(rowItem, this._bIsWatcherInDecimal);
                    }
                    catch (Exception)
                    {
                        throw new Exception("Invalid Value");
                    }
                }
                else
                {
                    throw new Exception("Register is not valid");
                }
            }
            else if (rowItem.Name != "")
            {
                // An empty value is rejected once the row shows a register name.
                throw new Exception("Invalid Value");
            }
        }

        /// <summary>
        /// Returns the online controller whose name matches the current drive. A missing controller
        /// and any exception from the lookup both end in the same "Unable to get current Drive"
        /// message.
        /// </summary>
        private MotionController GetCurrentController()
        {
            try
            {
                string drivename = MCManagerClass.Instance.CurrentDriveInfo.Name;
                MotionController myMCActive = MCManagerClass.Instance.getOnlineMCByName(drivename);

                if (myMCActive != null)
                {
                    return myMCActive;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                throw new Exception("Unable to get current Drive");
            }
        }

        /// <summary>
        /// Looks up the row's object and reads it from the device with a confirmed read. The
        /// returned value is copied into the row before the error flag is checked, so a failed read
        /// still changes the row's text and then throws. Requires _myMC to be set first.
        /// </summary>
        private MCObjectIOResult ReadRegisterValue(RegisterWatchValue registerWatchValue)
        {
            // NOTE - Reading from 'Register' Table
            MCObject myMCObject = this._myMC.getObjectByIndex(registerWatchValue.Index, registerWatchValue.SubIndex);
            if (myMCObject != null)
            {
                MCObjectIOResult objIOResult = this._myMC.readMCObjectFromNetworkConfirmed(myMCObject);

                // Updating the current value to be displayed
                registerWatchValue.Value = objIOResult.Object.Value;

                if (objIOResult.ErrorFound == true)
                {
                    throw new Exception("Unable to read MCObject");
                }
                else
                {
                    return objIOResult;
                }
            }
            else
            {
                throw new Exception("Unable to get MCObject");
            }
        }

        /// <summary>
        /// Copies the row's text into the controller's object, writes it with a confirmed write and
        /// shows the value the result reports back. The object's Value is changed before the write,
        /// so it holds the new text even when the write reports an error.
        /// </summary>
        private MCObjectIOResult WriteRegisterValue(RegisterWatchValue registerWatchValue)
        {
            // NOTE - Writing to 'Register' Table
            MCObject myMCObject = this._myMC.getObjectByIndex(registerWatchValue.Index, registerWatchValue.SubIndex);
            if (myMCObject != null)
            {
                // Set the MCObject's value to be  written
                myMCObject.Value = registerWatchValue.Value;
                MCObjectIOResult objIOResult = this._myMC.writeMCObjectToNetworkConfirmed(myMCObject);

                // Updating the value already written in the device
                registerWatchValue.Value = objIOResult.Object.Value;

                if (objIOResult.ErrorFound == true)
                {
                    throw new Exception("Unable to write MCObject");
                }
                else
                {
                    return objIOResult;
                }

            }
            else
            {
                throw new Exception("Unable to get MCObject");
            }
        }

        /// <summary>
        /// Formats a row's value by its register's data type. The row's text is first copied into
        /// the controller's object, so formatting also changes that object's Value. A missing
        /// object throws, and callers turn this into their own message or skip the row.
        /// </summary>
        private string RecalcValue(RegisterWatchValue value, bool bDecimal)
        {
            MCObject objRegister = this._myMC.getObjectByIndex(value.Index, value.SubIndex);
                if (objRegister == null)
                {
                    throw new Exception();
                }

            objRegister.Value = value.Value;
            return RecalcValue(objRegister, bDecimal);
        }

        /// <summary>
        /// Converts the object's Value according to its data type and renders it in decimal or as
        /// "0x" plus uppercase hex without padding. Signed types show two's complement in hex, e.g.
        /// an INTEGER8 of -1 gives "0xFF" and an INTEGER16 of -1 gives "0xFFFF". Any other data
        /// type ignores the base and returns the object's SyncValue instead of its Value.
        /// </summary>
        private string RecalcValue(MCObject obj, bool bDecimal)
        {
            string sNewValue = "";

            switch (obj.DataType)
            {
                case DataTypeValue.UNSIGNED8:
                    byte byteValueU8 = this._dt.getNumericValueU8(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValueU8.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValueU8.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED16:
                    UInt16 byteValueU16 = this._dt.getNumericValueU16(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValueU16.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValueU16.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED32:
                    UInt32 byteValueU32 = this._dt.getNumericValueU32(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValueU32.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValueU32.ToString("X");
                    }
                    break;

                case DataTypeValue.UNSIGNED64:
                    UInt64 byteValueU64 = this._dt.getNumericValueU64(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValueU64.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValueU64.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER8:
                    SByte byteValue8 = this._dt.getNumericValue8(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValue8.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValue8.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER16:
                    short byteValue16 = this._dt.getNumericValue16(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValue16.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValue16.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER32:
                    int byteValue32 = this._dt.getNumericValue32(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValue32.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValue32.ToString("X");
                    }
                    break;

                case DataTypeValue.INTEGER64:
                    Int64 byteValue64 = this._dt.getNumericValue64(obj.Value);
                    if (bDecimal == true)
                    {
                        sNewValue = byteValue64.ToString();
                    }
                    else
                    {
                        sNewValue = "0x" + byteValue64.ToString("X");
                    }
                    break;

                default:
                    sNewValue = obj.SyncValue;
                    break;

            }

            return sNewValue;

        }

        /// <summary>
        /// Reformats only rows marked valid; a row whose lookup or conversion fails keeps its old
        /// text without a message. Afterwards a change notification is raised for
        /// RegistersWatchList as a whole, although the collection instance is unchanged.
        /// </summary>
        private void RecalcWatcherValues()
        {
            foreach (var item in this._registersWatchList)
            {
                try
                {
                    if (item.IsValidRegister == true)
                    {
                        item.Value = this.RecalcValue(item, this._bIsWatcherInDecimal);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Notify RegistersWatchList update
            OnPropertyChanged("RegistersWatchList");
        }

        /// <summary>
        /// Show Info message
        /// </summary>
        private void ShowInfo(string sHeader, string sMessage)
        {
            // Opens a modal information window centered over the main window; ShowDialog blocks
            // until it is closed.
            UserInteractionWindow errorMsg = new UserInteractionWindow(UserWindowType.Information, sHeader, sMessage);
            errorMsg.Owner = Application.Current.MainWindow;
            errorMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            errorMsg.ShowDialog();
        }

        /// <summary>
        /// Show Error message
        /// </summary>
        private void ShowError(string sMessage)
        {
            // Uses a fixed header; every caller here passes an exception's message.
            ShowError("Error found", sMessage);
        }
        private void ShowError(string sHeader, string sMessage)
        {
            // Same window setup as ShowInfo, using the error window type.
            UserInteractionWindow errorMsg = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            errorMsg.Owner = Application.Current.MainWindow;
            errorMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            errorMsg.ShowDialog();
        }

    }
}

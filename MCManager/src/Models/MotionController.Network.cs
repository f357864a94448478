/*
 * The network side of a drive: reads and writes of dictionary objects through the node's typed
 * Read/Write, the CiA 402 state machine, the watchdog (node guarding), stopping motion, saving
 * parameters, and the readers of the node events of an object. A failed call is
 * followed by a statusword read; when that fails too the connection counts as lost and the open
 * settings page is closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using COMMNETAPI;

namespace MCManager.Models
{
    public partial class MotionController
    {
        #region Constants

        private const uint STATUSWORD_INDEX = 0x6041;
        private const uint CONTROLWORD_INDEX = 0x6040;
        private const UInt16 CONTROLWORD_HALT_BIT = 0x0100;

        #endregion

        #region Attributes

        private cCOMMNETAPINode _node;
        private readonly DataTransformer _dt = new DataTransformer();
        private System.Threading.Timer _guardTimer;

        #endregion

        /// <summary>
        /// True after a failed call when the drive no longer answers; pages then show no alerts.
        /// </summary>
        public bool ConnectionLost { get; private set; }

        /// <summary>
        /// Makes the drive online on the given node.
        /// </summary>
        internal void goOnline(MCOnlineInfo onlineInfo, cCOMMNETAPINode node)
        {
            OnlineInfo = onlineInfo;
            _node = node;
        }

        /// <summary>
        /// Reads every object of the dictionary from the drive into Value and SyncValue; objects
        /// the drive doesn't answer keep their default.
        /// </summary>
        internal void uploadParameters()
        {
            foreach (MCObject obj in _objects.Values)
            {
                try
                {
                    obj.Value = readValue(obj);
                    obj.SyncValue = obj.Value;
                }
                catch (Exception)
                {
                }
            }
        }

        #region Reads and writes

        /// <summary>
        /// Reads the object from the drive; the returned copy holds the value read as Value and
        /// SyncValue. Throws on failure.
        /// </summary>
        public MCObject readMCObjectFromNetwork(MCObject obj)
        {
            MCObject result = new MCObject(obj);
            result.Value = readValue(obj);
            result.SyncValue = result.Value;
            return result;
        }

        public MCObject readMCObjectFromNetwork(string sIndex, string sSubIndex)
        {
            return readMCObjectFromNetwork(getExistingObject(sIndex, sSubIndex));
        }

        /// <summary>
        /// As readMCObjectFromNetwork, with a failure reported in the result instead of thrown.
        /// </summary>
        public MCObjectIOResult readMCObjectFromNetworkConfirmed(MCObject obj)
        {
            try
            {
                return new MCObjectIOResult(readMCObjectFromNetwork(obj));
            }
            catch (Exception e)
            {
                MCObjectIOResult result = new MCObjectIOResult(new MCObject(obj));
                result.SetError(e.Message);
                return result;
            }
        }

        public MCObjectIOResult readMCObjectFromNetworkConfirmed(string sIndex, string sSubIndex)
        {
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                return missingObjectResult(sIndex, sSubIndex);
            }
            return readMCObjectFromNetworkConfirmed(obj);
        }

        /// <summary>
        /// Writes the object's Value to the drive. Throws on failure, including a value outside
        /// the object's limits.
        /// </summary>
        public void writeMCObjectToNetwork(MCObject obj)
        {
            writeValue(obj, obj.Value);
        }

        public void writeMCObjectToNetwork(string sIndex, string sSubIndex, string sValue)
        {
            writeValue(getExistingObject(sIndex, sSubIndex), sValue);
        }

        /// <summary>
        /// Writes the object's Value and reads it back. The result's copy holds the value written
        /// as Value and the value read back as SyncValue; a failed write, or a value read back
        /// that differs, is reported in the result.
        /// </summary>
        public MCObjectIOResult writeMCObjectToNetworkConfirmed(MCObject obj)
        {
            MCObjectIOResult result = new MCObjectIOResult(new MCObject(obj));
            try
            {
                writeValue(obj, obj.Value);
                result.Object.SyncValue = readValue(obj);
                if (toDecimal(obj.DataType, result.Object.SyncValue) != toDecimal(obj.DataType, obj.Value))
                {
                    result.SetError("The drive holds " + result.Object.SyncValue + " instead of " + obj.Value);
                }
            }
            catch (Exception e)
            {
                result.SetError(e.Message);
            }
            return result;
        }

        public MCObjectIOResult writeMCObjectToNetworkConfirmed(string sIndex, string sSubIndex, string sValue)
        {
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                return missingObjectResult(sIndex, sSubIndex);
            }
            MCObject toWrite = new MCObject(obj);
            toWrite.Value = sValue;
            return writeMCObjectToNetworkConfirmed(toWrite);
        }

        #endregion

        #region IO results

        /// <summary>
        /// The objects of the results without error.
        /// </summary>
        public ObservableCollection<MCObject> getObjectsfromIOResult(ObservableCollection<MCObjectIOResult> results)
        {
            ObservableCollection<MCObject> objects = new ObservableCollection<MCObject>();
            foreach (MCObjectIOResult result in results)
            {
                if (!result.ErrorFound)
                {
                    objects.Add(result.Object);
                }
            }
            return objects;
        }

        /// <summary>
        /// The errors of the failed results.
        /// </summary>
        public ObservableCollection<MCObjectErrorInfo> getErrorsfromIOResult(ObservableCollection<MCObjectIOResult> results)
        {
            ObservableCollection<MCObjectErrorInfo> errors = new ObservableCollection<MCObjectErrorInfo>();
            foreach (MCObjectIOResult result in results)
            {
                if (result.ErrorFound)
                {
                    errors.Add(result.ErrorInfo);
                }
            }
            return errors;
        }

        public void printReadErrors(ObservableCollection<MCObjectErrorInfo> errors)
        {
            printErrors("Read errors", "Unable to read from " + _sName + ":", errors);
        }

        public void printWriteErrors(ObservableCollection<MCObjectErrorInfo> errors)
        {
            printErrors("Write errors", "Unable to write to " + _sName + ":", errors);
        }

        #endregion

        #region State machine and motion

        /// <summary>
        /// Asks the drive's state machine for the state (enable, disable, fault reset). Throws on
        /// failure.
        /// </summary>
        public void setStateMachine(EStateMachineStatusManaged state)
        {
            networkCall(() => { checkOnline().cMotionController.cStateMachine.SetStateMachineStatus(state); return 0; });
        }

        /// <summary>
        /// The CiA 402 state shown by the statusword (0x6041). Throws when it can't be read.
        /// </summary>
        public EStateMachineStatusManaged getCurrentState()
        {
            UInt16 u16Status = networkCall(() => checkOnline().Read<UInt16>(STATUSWORD_INDEX, 0));

            if ((u16Status & 0x4F) == 0x00) return EStateMachineStatusManaged.NotReadyToSwitchOn;
            if ((u16Status & 0x4F) == 0x40) return EStateMachineStatusManaged.SwitchOnDisabled;
            if ((u16Status & 0x6F) == 0x21) return EStateMachineStatusManaged.ReadyToSwitchOn;
            if ((u16Status & 0x6F) == 0x23) return EStateMachineStatusManaged.SwitchOn;
            if ((u16Status & 0x6F) == 0x27) return EStateMachineStatusManaged.OperationEnabled;
            if ((u16Status & 0x6F) == 0x07) return EStateMachineStatusManaged.QuickStopActive;
            if ((u16Status & 0x4F) == 0x0F) return EStateMachineStatusManaged.FaultReactionActive;
            if ((u16Status & 0x4F) == 0x08) return EStateMachineStatusManaged.Fault;
            return EStateMachineStatusManaged.Unknown;
        }

        /// <summary>
        /// Stops the running macro (0x2C02:03 = 0) and halts the motion (controlword halt bit).
        /// Throws on failure.
        /// </summary>
        public void StopMovement()
        {
            if (getObjectByIndex("0x2C02", "0x03") != null)
            {
                writeMCObjectToNetwork("0x2C02", "0x03", "0");
            }
            UInt16 u16Control = networkCall(() => checkOnline().Read<UInt16>(CONTROLWORD_INDEX, 0));
            networkCall(() => { checkOnline().Write<UInt16>(CONTROLWORD_INDEX, 0, (UInt16)(u16Control | CONTROLWORD_HALT_BIT)); return 0; });
        }

        /// <summary>
        /// Saves the drive's parameters to its non-volatile memory. Throws on failure.
        /// </summary>
        public void CommitParameters()
        {
            networkCall(() => { checkOnline().SaveAllParametersToNonVolatileMemory(); return 0; });
        }

        /// <summary>
        /// When the options turn the watchdog on, sets the drive's node guarding (guard time =
        /// WatchDogSampleRate ms, life time factor = WatchDogTime / WatchDogSampleRate) and
        /// guards the drive by reading its statusword every WatchDogSampleRate ms. Failures are
        /// not thrown: the motion goes on without the watchdog.
        /// </summary>
        public void EnableWatchDog()
        {
            ConfigurationManager config = ConfigurationManager.Instance;
            if (!Convert.ToBoolean(config.GetValue("IsWatchDogActive")))
            {
                return;
            }
            uint u32Time = Convert.ToUInt32(config.GetValue("WatchDogTime"));
            uint u32Rate = Math.Max(1, Convert.ToUInt32(config.GetValue("WatchDogSampleRate")));
            uint u32Factor = Math.Max(1, Math.Min(byte.MaxValue, (u32Time + u32Rate - 1) / u32Rate));
            try
            {
                writeMCObjectToNetwork("0x100C", "0x00", Math.Min(UInt16.MaxValue, u32Rate).ToString());
                writeMCObjectToNetwork("0x100D", "0x00", u32Factor.ToString());
                stopGuarding();
                _guardTimer = new System.Threading.Timer(guardDrive, null, u32Rate, u32Rate);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops guarding the drive and turns its node guarding off. Failures are not thrown.
        /// </summary>
        public void DisableWatchDog()
        {
            stopGuarding();
            try
            {
                writeMCObjectToNetwork("0x100D", "0x00", "0");
                writeMCObjectToNetwork("0x100C", "0x00", "0");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Text for an emergency error code of the error history (0x1003), by the CiA 301 code
        /// ranges of its low 16 bits.
        /// </summary>
        public string GetErrorDescription(uint u32Error)
        {
            UInt16 u16Code = (UInt16)(u32Error & 0xFFFF);
            switch (u16Code)
            {
                case 0x0000: return "No error";
                case 0x2310: return "Continuous over current";
                case 0x2320: return "Short circuit at outputs";
                case 0x3210: return "DC link over voltage";
                case 0x3220: return "DC link under voltage";
                case 0x4310: return "Drive over temperature";
                case 0x5441: return "Safe torque off input active";
                case 0x7305: return "Incremental sensor fault";
                case 0x8130: return "Life guard error";
                case 0x8611: return "Following error";
                case 0xFF00: return "Device specific error";
            }
            switch (u16Code >> 12)
            {
                case 0x1: return "Generic error";
                case 0x2: return "Current error";
                case 0x3: return "Voltage error";
                case 0x4: return "Temperature error";
                case 0x5: return "Device hardware error";
                case 0x6: return "Device software error";
                case 0x7: return "Additional modules error";
                case 0x8: return "Monitoring error";
                case 0x9: return "External error";
                case 0xF: return "Additional functions error";
                default: return "Unknown error";
            }
        }

        #endregion

        #region Event readers

        /// <summary>
        /// Calls the handler on every read and write of the object in the drive, and whenever a
        /// serial drive sends a changed value.
        /// </summary>
        public void addEventReaderDelegate(MCObject obj, cCOMMNETAPINode.NodeEventHandlerDelegate eventReader)
        {
            checkOnline().AttachNodeEventHandler(_dt.getNumericValueU32(obj.Index), _dt.getNumericValueU8(obj.SubIndex), eventReader);
        }

        public void deleteEventReaderDelegate(MCObject obj, cCOMMNETAPINode.NodeEventHandlerDelegate eventReader)
        {
            checkOnline().DetachNodeEventHandler(_dt.getNumericValueU32(obj.Index), _dt.getNumericValueU8(obj.SubIndex), eventReader);
        }

        #endregion

        #region Private methods

        private cCOMMNETAPINode checkOnline()
        {
            if (_node == null)
            {
                throw new Exception("Drive " + _sName + " is not online");
            }
            return _node;
        }

        /// <summary>
        /// Runs a call on the node. On success the connection counts as up; on failure the
        /// statusword is read, and when that fails too the connection is lost and the open
        /// settings page is closed. The call's exception is thrown on.
        /// </summary>
        private T networkCall<T>(Func<T> call)
        {
            try
            {
                T result = call();
                ConnectionLost = false;
                return result;
            }
            catch (Exception)
            {
                if (_node != null && !ConnectionLost)
                {
                    try
                    {
                        _node.Read<UInt16>(STATUSWORD_INDEX, 0);
                    }
                    catch (Exception)
                    {
                        ConnectionLost = true;
                        CloseSettingDelegate closeSettingDelegate = _closeSettingDelegate;
                        if (closeSettingDelegate != null)
                        {
                            closeSettingDelegate();
                        }
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Reads the object with the type of its data: unsigned values as "0x" text, signed ones
        /// as decimal text.
        /// </summary>
        private string readValue(MCObject obj)
        {
            uint u32Index = _dt.getNumericValueU32(obj.Index);
            byte u8SubIndex = _dt.getNumericValueU8(obj.SubIndex);
            cCOMMNETAPINode node = checkOnline();
            switch (obj.DataType)
            {
                case DataTypeValue.UNSIGNED8: return "0x" + networkCall(() => node.Read<byte>(u32Index, u8SubIndex)).ToString("X");
                case DataTypeValue.UNSIGNED16: return "0x" + networkCall(() => node.Read<UInt16>(u32Index, u8SubIndex)).ToString("X");
                case DataTypeValue.UNSIGNED32: return "0x" + networkCall(() => node.Read<UInt32>(u32Index, u8SubIndex)).ToString("X");
                case DataTypeValue.UNSIGNED64: return "0x" + networkCall(() => node.Read<UInt64>(u32Index, u8SubIndex)).ToString("X");
                case DataTypeValue.INTEGER8: return networkCall(() => node.Read<sbyte>(u32Index, u8SubIndex)).ToString();
                case DataTypeValue.INTEGER16: return networkCall(() => node.Read<Int16>(u32Index, u8SubIndex)).ToString();
                case DataTypeValue.INTEGER32: return networkCall(() => node.Read<Int32>(u32Index, u8SubIndex)).ToString();
                case DataTypeValue.INTEGER64: return networkCall(() => node.Read<Int64>(u32Index, u8SubIndex)).ToString();
                default: throw new Exception("Object " + obj.Index + " " + obj.SubIndex + " has no data type");
            }
        }

        /// <summary>
        /// Writes the value with the exact type of the object's data, after checking it against
        /// the object's limits.
        /// </summary>
        private void writeValue(MCObject obj, string sValue)
        {
            uint u32Index = _dt.getNumericValueU32(obj.Index);
            byte u8SubIndex = _dt.getNumericValueU8(obj.SubIndex);
            cCOMMNETAPINode node = checkOnline();

            decimal dValue = toDecimal(obj.DataType, sValue);
            if (!string.IsNullOrEmpty(obj.Minimum) && dValue < toDecimal(obj.DataType, obj.Minimum))
            {
                throw new Exception("Cannot set value lower than its minimum limit (" + obj.Minimum + ")");
            }
            if (!string.IsNullOrEmpty(obj.Maximum) && dValue > toDecimal(obj.DataType, obj.Maximum))
            {
                throw new Exception("Cannot set value higher than its maximum limit (" + obj.Maximum + ")");
            }

            switch (obj.DataType)
            {
                case DataTypeValue.UNSIGNED8: networkCall(() => { node.Write<byte>(u32Index, u8SubIndex, _dt.getNumericValueU8(sValue)); return 0; }); break;
                case DataTypeValue.UNSIGNED16: networkCall(() => { node.Write<UInt16>(u32Index, u8SubIndex, _dt.getNumericValueU16(sValue)); return 0; }); break;
                case DataTypeValue.UNSIGNED32: networkCall(() => { node.Write<UInt32>(u32Index, u8SubIndex, _dt.getNumericValueU32(sValue)); return 0; }); break;
                case DataTypeValue.UNSIGNED64: networkCall(() => { node.Write<UInt64>(u32Index, u8SubIndex, _dt.getNumericValueU64(sValue)); return 0; }); break;
                case DataTypeValue.INTEGER8: networkCall(() => { node.Write<sbyte>(u32Index, u8SubIndex, _dt.getNumericValue8(sValue)); return 0; }); break;
                case DataTypeValue.INTEGER16: networkCall(() => { node.Write<Int16>(u32Index, u8SubIndex, _dt.getNumericValue16(sValue)); return 0; }); break;
                case DataTypeValue.INTEGER32: networkCall(() => { node.Write<Int32>(u32Index, u8SubIndex, _dt.getNumericValue32(sValue)); return 0; }); break;
                case DataTypeValue.INTEGER64: networkCall(() => { node.Write<Int64>(u32Index, u8SubIndex, _dt.getNumericValue64(sValue)); return 0; }); break;
                default: throw new Exception("Object " + obj.Index + " " + obj.SubIndex + " has no data type");
            }
        }

        /// <summary>
        /// The value of text in the object's data type, as a decimal for comparisons.
        /// </summary>
        private decimal toDecimal(DataTypeValue dataType, string sValue)
        {
            switch (dataType)
            {
                case DataTypeValue.UNSIGNED8: return _dt.getNumericValueU8(sValue);
                case DataTypeValue.UNSIGNED16: return _dt.getNumericValueU16(sValue);
                case DataTypeValue.UNSIGNED32: return _dt.getNumericValueU32(sValue);
                case DataTypeValue.UNSIGNED64: return _dt.getNumericValueU64(sValue);
                case DataTypeValue.INTEGER8: return _dt.getNumericValue8(sValue);
                case DataTypeValue.INTEGER16: return _dt.getNumericValue16(sValue);
                case DataTypeValue.INTEGER32: return _dt.getNumericValue32(sValue);
                default: return _dt.getNumericValue64(sValue);
            }
        }

        private MCObjectIOResult missingObjectResult(string sIndex, string sSubIndex)
        {
            MCObject obj = new MCObject();
            obj.Index = sIndex;
            obj.SubIndex = sSubIndex;
            MCObjectIOResult result = new MCObjectIOResult(obj);
            result.SetError("Object " + sIndex + " " + sSubIndex + " is not in the dictionary of " + _sName);
            return result;
        }

        private void guardDrive(object state)
        {
            try
            {
                networkCall(() => checkOnline().Read<UInt16>(STATUSWORD_INDEX, 0));
            }
            catch (Exception)
            {
            }
        }

        private void stopGuarding()
        {
            System.Threading.Timer guardTimer = _guardTimer;
            _guardTimer = null;
            if (guardTimer != null)
            {
                guardTimer.Dispose();
            }
        }

        private void printErrors(string sHeader, string sTitle, ObservableCollection<MCObjectErrorInfo> errors)
        {
            if (ConnectionLost || errors.Count == 0)
            {
                return;
            }
            System.Text.StringBuilder text = new System.Text.StringBuilder(sTitle);
            foreach (MCObjectErrorInfo error in errors)
            {
                text.AppendLine();
                text.Append(error.Index + " " + error.SubIndex + " " + error.Name + ": " + error.ErrorInfo);
            }
            showMessage(sHeader, text.ToString());
        }

        /// <summary>
        /// Shows the message in a message box; kept apart (and not inlined) so that the model
        /// loads PresentationFramework only when a message is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void showMessage(string sHeader, string sText)
        {
            System.Windows.MessageBox.Show(sText, sHeader);
        }

        #endregion
    }
}

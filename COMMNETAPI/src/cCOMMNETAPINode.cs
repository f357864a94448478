/*
 * Rest of cCOMMNETAPINode: the constructor that wraps the native node and its capabilities, motion
 * controller and sin/cos calibration test; the typed readers and writers behind Read<T> and
 * Write<T>; and the node event handlers, registered per object and kept alive by GCHandles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace COMMNETAPI
{
    public abstract partial class cCOMMNETAPINode
    {
        /// <summary>
        /// Wraps the native node; the handle dictionary and error handler exist before the
        /// sub-objects are built, so a derived constructor that fails can still call Dispose.
        /// </summary>
        unsafe internal cCOMMNETAPINode(INode** iNode)
        {
            // The caller passes the address of one of its own locals (cCOMMNETAPIChannel.NodeGet
            // passes &iNode), so the pointer it holds is copied into _iNode and the address itself
            // is never stored.
            _iNode = *iNode;
            _dGCHandles = new Dictionary<uint, GCHandle>();
            _errHandler = new cCOMMNETAPIErrorHandler();

            // Each sub-object gets the address of a local pointer that goes out of scope when this
            // constructor returns, so that address is only valid during the sub-object's own
            // constructor call; the motion controller and sin/cos calibration test follow the same
            // pattern.
            DriveCapabilities* driveCapabilities = _iNode->DriveCapabilitiesGet();
            _cCOMMNETAPIDriveCapabilities = new cCOMMNETAPIDriveCapabilities(&driveCapabilities);
            MotionController* motionController = _iNode->MotionControllerGet();
            _cCOMMNETAPIMotionController = new cCOMMNETAPIMotionController(&motionController);
            ITest* sinCosCalibrationTest = _iNode->SinCosCalibrationTestGet();
            _cCOMMNETAPISinCosCalibrationTest = new cCOMMNETAPISinCosCalibrationTest(&sinCosCalibrationTest);
        }

        /// <summary>
        /// Each typed reader has two overloads: this one passes its timeout on to ReadObject, while
        /// the one without a timeout passes null, so ReadObject calls the native overload that
        /// takes no timeout. strMethod only feeds the exception text, and sizeof gives the object
        /// size in bytes (8 here).
        /// </summary>
        public UInt64 ReadUint64(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            // ReadObject returns the 64 bits as a long, and this cast keeps them unchanged, so a
            // stored value above long.MaxValue arrives as a negative long and becomes the same
            // unsigned value again here.
            return (UInt64)ReadObject("ReadUint64", u32Index, u8SubIndex, sizeof(UInt64), u32Timeout);
        }

        public UInt64 ReadUint64(uint u32Index, byte u8SubIndex)
        {
            return (UInt64)ReadObject("ReadUint64", u32Index, u8SubIndex, sizeof(UInt64), null);
        }

        /// <summary>
        /// In the default unchecked context, narrowing from long keeps only the low 32 bits; a
        /// returned 0x100000005 would read as 5.
        /// </summary>
        public UInt32 ReadUint32(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (UInt32)ReadObject("ReadUint32", u32Index, u8SubIndex, sizeof(UInt32), u32Timeout);
        }

        public UInt32 ReadUint32(uint u32Index, byte u8SubIndex)
        {
            return (UInt32)ReadObject("ReadUint32", u32Index, u8SubIndex, sizeof(UInt32), null);
        }

        public UInt16 ReadUint16(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (UInt16)ReadObject("ReadUint16", u32Index, u8SubIndex, sizeof(UInt16), u32Timeout);
        }

        public UInt16 ReadUint16(uint u32Index, byte u8SubIndex)
        {
            return (UInt16)ReadObject("ReadUint16", u32Index, u8SubIndex, sizeof(UInt16), null);
        }

        public Byte ReadByte(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (Byte)ReadObject("ReadByte", u32Index, u8SubIndex, sizeof(Byte), u32Timeout);
        }

        public Byte ReadByte(uint u32Index, byte u8SubIndex)
        {
            return (Byte)ReadObject("ReadByte", u32Index, u8SubIndex, sizeof(Byte), null);
        }

        public Int64 ReadInt64(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (Int64)ReadObject("ReadInt64", u32Index, u8SubIndex, sizeof(Int64), u32Timeout);
        }

        public Int64 ReadInt64(uint u32Index, byte u8SubIndex)
        {
            return (Int64)ReadObject("ReadInt64", u32Index, u8SubIndex, sizeof(Int64), null);
        }

        public Int32 ReadInt32(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (Int32)ReadObject("ReadInt32", u32Index, u8SubIndex, sizeof(Int32), u32Timeout);
        }

        public Int32 ReadInt32(uint u32Index, byte u8SubIndex)
        {
            return (Int32)ReadObject("ReadInt32", u32Index, u8SubIndex, sizeof(Int32), null);
        }

        public Int16 ReadInt16(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (Int16)ReadObject("ReadInt16", u32Index, u8SubIndex, sizeof(Int16), u32Timeout);
        }

        public Int16 ReadInt16(uint u32Index, byte u8SubIndex)
        {
            return (Int16)ReadObject("ReadInt16", u32Index, u8SubIndex, sizeof(Int16), null);
        }

        /// <summary>
        /// The cast keeps the low byte as a signed value, so a low byte of 0xFF reads as -1
        /// whatever the upper bits hold.
        /// </summary>
        public SByte ReadSbyte(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            return (SByte)ReadObject("ReadSbyte", u32Index, u8SubIndex, sizeof(SByte), u32Timeout);
        }

        public SByte ReadSbyte(uint u32Index, byte u8SubIndex)
        {
            return (SByte)ReadObject("ReadSbyte", u32Index, u8SubIndex, sizeof(SByte), null);
        }

        /// <summary>
        /// Every writer widens its value to long: unsigned types are zero-extended and signed ones
        /// sign-extended, so WriteInt16(-1) passes 64 one-bits with size 2, while
        /// WriteUint16(0xFFFF) passes 0xFFFF. A UInt64 above long.MaxValue goes out as the negative
        /// long with the same bits.
        /// </summary>
        public void WriteUint64(uint u32Index, byte u8SubIndex, UInt64 value, uint u32Timeout)
        {
            WriteObject("WriteUint64", u32Index, u8SubIndex, sizeof(UInt64), (long)value, u32Timeout);
        }

        public void WriteUint64(uint u32Index, byte u8SubIndex, UInt64 value)
        {
            WriteObject("WriteUint64", u32Index, u8SubIndex, sizeof(UInt64), (long)value, null);
        }

        public void WriteUint32(uint u32Index, byte u8SubIndex, UInt32 value, uint u32Timeout)
        {
            WriteObject("WriteUint32", u32Index, u8SubIndex, sizeof(UInt32), (long)value, u32Timeout);
        }

        public void WriteUint32(uint u32Index, byte u8SubIndex, UInt32 value)
        {
            WriteObject("WriteUint32", u32Index, u8SubIndex, sizeof(UInt32), (long)value, null);
        }

        public void WriteUint16(uint u32Index, byte u8SubIndex, UInt16 value, uint u32Timeout)
        {
            WriteObject("WriteUint16", u32Index, u8SubIndex, sizeof(UInt16), (long)value, u32Timeout);
        }

        public void WriteUint16(uint u32Index, byte u8SubIndex, UInt16 value)
        {
            WriteObject("WriteUint16", u32Index, u8SubIndex, sizeof(UInt16), (long)value, null);
        }

        public void WriteByte(uint u32Index, byte u8SubIndex, Byte value, uint u32Timeout)
        {
            WriteObject("WriteByte", u32Index, u8SubIndex, sizeof(Byte), (long)value, u32Timeout);
        }

        public void WriteByte(uint u32Index, byte u8SubIndex, Byte value)
        {
            WriteObject("WriteByte", u32Index, u8SubIndex, sizeof(Byte), (long)value, null);
        }

        public void WriteInt64(uint u32Index, byte u8SubIndex, Int64 value, uint u32Timeout)
        {
            WriteObject("WriteInt64", u32Index, u8SubIndex, sizeof(Int64), (long)value, u32Timeout);
        }

        public void WriteInt64(uint u32Index, byte u8SubIndex, Int64 value)
        {
            WriteObject("WriteInt64", u32Index, u8SubIndex, sizeof(Int64), (long)value, null);
        }

        public void WriteInt32(uint u32Index, byte u8SubIndex, Int32 value, uint u32Timeout)
        {
            WriteObject("WriteInt32", u32Index, u8SubIndex, sizeof(Int32), (long)value, u32Timeout);
        }

        public void WriteInt32(uint u32Index, byte u8SubIndex, Int32 value)
        {
            WriteObject("WriteInt32", u32Index, u8SubIndex, sizeof(Int32), (long)value, null);
        }

        public void WriteInt16(uint u32Index, byte u8SubIndex, Int16 value, uint u32Timeout)
        {
            WriteObject("WriteInt16", u32Index, u8SubIndex, sizeof(Int16), (long)value, u32Timeout);
        }

        public void WriteInt16(uint u32Index, byte u8SubIndex, Int16 value)
        {
            WriteObject("WriteInt16", u32Index, u8SubIndex, sizeof(Int16), (long)value, null);
        }

        public void WriteSbyte(uint u32Index, byte u8SubIndex, SByte value, uint u32Timeout)
        {
            WriteObject("WriteSbyte", u32Index, u8SubIndex, sizeof(SByte), (long)value, u32Timeout);
        }

        public void WriteSbyte(uint u32Index, byte u8SubIndex, SByte value)
        {
            WriteObject("WriteSbyte", u32Index, u8SubIndex, sizeof(SByte), (long)value, null);
        }

        /// <summary>
        /// Reads an object of the given size as a 64-bit value, within the timeout if one is given
        /// (else the communication timeout); a non-zero result throws with the error text.
        /// </summary>
        unsafe private long ReadObject(string strMethod, uint u32Index, byte u8SubIndex, uint u32Size, uint? u32Timeout)
        {
            // Written by the native call through its address, and returned only when that call
            // reports 0.
            long i64Value;
            int i = u32Timeout.HasValue ? _iNode->ReadObject(u32Index, u8SubIndex, u32Size, &i64Value, u32Timeout.Value)
                : _iNode->ReadObject(u32Index, u8SubIndex, u32Size, &i64Value);

            // A non-zero status becomes an exception naming the public method and the error
            // handler's text for that code; the int is reinterpreted as uint for the lookup, so a
            // negative status maps to a large code.
            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::" + strMethod + ": " + _errHandler.getErrorString((uint)i));
            }
            return i64Value;
        }

        unsafe private void WriteObject(string strMethod, uint u32Index, byte u8SubIndex, uint u32Size, long i64Value, uint? u32Timeout)
        {
            int i = u32Timeout.HasValue ? _iNode->WriteObject(u32Index, u8SubIndex, u32Size, i64Value, u32Timeout.Value)
                : _iNode->WriteObject(u32Index, u8SubIndex, u32Size, i64Value);

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::" + strMethod + ": " + _errHandler.getErrorString((uint)i));
            }
        }

        /// <summary>
        /// Calls the handler on every read and write of the object (index, subindex), and on a
        /// serial node whenever the drive sends a changed value. Handlers of one object are kept
        /// as one combined delegate, keyed (index &lt;&lt; 8) | subindex.
        /// </summary>
        public void AttachNodeEventHandler(uint u32Index, byte u8SubIndex, NodeEventHandlerDelegate nodeEventHandler)
        {
            // Example: index 0x6040 with subindex 0x02 gives key 0x604002. The shift drops any
            // index bits above bit 23, so indices that differ only there share a key.
            // SetNodeEventHandler builds the same key, so all three must stay in step.
            uint u32Key = (u32Index << 8) | u8SubIndex;
            GCHandle handle;
            // The handle's target is the delegate registered now for this object, or null if there
            // is none. Delegate.Combine(null, h) is just h, and combining a handler that is
            // already present adds it a second time, so it then runs twice per event.
            Delegate handlers = _dGCHandles.TryGetValue(u32Key, out handle) ? (Delegate)handle.Target : null;
            SetNodeEventHandler(u32Index, u8SubIndex, Delegate.Combine(handlers, nodeEventHandler));
        }

        public void DetachNodeEventHandler(uint u32Index, byte u8SubIndex, NodeEventHandlerDelegate nodeEventHandler)
        {
            uint u32Key = (u32Index << 8) | u8SubIndex;
            GCHandle handle;
            if (_dGCHandles.TryGetValue(u32Key, out handle))
            {
                // Delegate.Remove drops the last occurrence of the handler. When that was the only
                // one it returns null, and SetNodeEventHandler then unregisters without
                // registering anything new. A handler that is not in the list leaves the same
                // delegate, which gets re-registered, and an object with no registration is left
                // alone.
                SetNodeEventHandler(u32Index, u8SubIndex, Delegate.Remove((Delegate)handle.Target, nodeEventHandler));
            }
        }

        /// <summary>
        /// Replaces the object's registered handler (none when null) and its GCHandle.
        /// </summary>
        unsafe private void SetNodeEventHandler(uint u32Index, byte u8SubIndex, Delegate handlers)
        {
            uint u32Key = (u32Index << 8) | u8SubIndex;
            GCHandle handle;
            if (_dGCHandles.TryGetValue(u32Key, out handle))
            {
                // The native registration is removed while its handle is still allocated, and only
                // then is the handle freed. The handle's IntPtr is the value that identifies the
                // registration in both the add and the remove calls.
                _iNode->RemoveNodeEventHandler(GCHandle.ToIntPtr(handle));
                handle.Free();
                _dGCHandles.Remove(u32Key);
            }
            if (handlers != null)
            {
                // A normal GCHandle keeps the combined delegate reachable while only the native
                // node refers to it.
                handle = GCHandle.Alloc(handlers);
                int i = _iNode->AddNodeEventHandler(u32Index, u8SubIndex, GCHandle.ToIntPtr(handle));

                // On failure the new handle is freed and nothing is stored. Since the old
                // registration was already removed above, the object is left with no handler at
                // all.
                if (i != 0)
                {
                    handle.Free();
                    throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::AttachNodeEventHandler: " + _errHandler.getErrorString((uint)i));
                }
                // Stored only after a successful add, so each key maps to one live native
                // registration.
                _dGCHandles.Add(u32Key, handle);
            }
        }

        /// <summary>
        /// Unregisters every handler from the native node, then frees and forgets its handle.
        /// </summary>
        unsafe private void CloseAllGCHandle()
        {
            // Freeing handles while iterating Values is allowed because the dictionary is not
            // changed until the Clear after the loop. Each handle is unregistered before it is
            // freed, the same order SetNodeEventHandler uses.
            foreach (GCHandle handle in _dGCHandles.Values)
            {
                _iNode->RemoveNodeEventHandler(GCHandle.ToIntPtr(handle));
                handle.Free();
            }
            _dGCHandles.Clear();
        }
    }
}

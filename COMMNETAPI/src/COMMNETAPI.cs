/*
 * Wraps native drive-communication objects behind managed classes. Each wrapper keeps a raw
 * pointer taken from a pointer-to-pointer handed to its internal constructor and forwards every
 * property and call straight to that native object. Native calls that return an int treat zero as
 * success; any other value is passed as a uint to cCOMMNETAPIErrorHandler.getErrorString and
 * rethrown as a plain Exception with the readable text. Nodes give access to capabilities, a
 * motion controller with its state machine, and a sine/cosine calibration test, and offer generic
 * Read/Write that pick a typed accessor from the runtime integer type. Channel, node and test
 * wrappers hold a dictionary of GCHandles keyed by uint and release them through CloseAllGCHandle
 * when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace COMMNETAPI
{
    /// <summary>
    /// Read-only view of what a drive supports: the boolean flags are queried from the native
    /// object on every access, while the supported-option lists are whatever managed lists these
    /// fields hold.
    /// </summary>
    public class cCOMMNETAPIDriveCapabilities
    {
        /// <summary>
        /// Native capabilities object that every boolean property dereferences; it must point to a
        /// live object before any of those properties is read.
        /// </summary>
        unsafe private DriveCapabilities* _driveCapabilities;
        /// <summary>
        /// These five lists are returned by reference from their properties, so a caller that adds
        /// to or removes from a returned list changes what every later caller sees.
        /// </summary>
        private List<EFeedbacksManaged> _supportedFeedbacks;
        private List<ECommunicationInterfacesManaged> _supportedCommunicationInterfaces;
        private List<EDriveModesManaged> _supportedDriveModes;
        private List<ECommandSourcesManaged> _supportedCommandSources;
        private List<EMotorTypesManaged> _supportedMotorTypes;

        /// <summary>
        /// Keeps the native pointer and fills the five lists from it once.
        /// </summary>
        unsafe internal cCOMMNETAPIDriveCapabilities(DriveCapabilities** driveCapabilities)
        {
            _driveCapabilities = *driveCapabilities;
            _supportedFeedbacks = _driveCapabilities->SupportedFeedbacks().Select(v => (EFeedbacksManaged)v).ToList();
            _supportedCommunicationInterfaces = _driveCapabilities->SupportedCommunicationInterfaces().Select(v => (ECommunicationInterfacesManaged)v).ToList();
            _supportedDriveModes = _driveCapabilities->SupportedDriveModes().Select(v => (EDriveModesManaged)v).ToList();
            _supportedCommandSources = _driveCapabilities->SupportedCommandSources().Select(v => (ECommandSourcesManaged)v).ToList();
            _supportedMotorTypes = _driveCapabilities->SupportedMotorTypes().Select(v => (EMotorTypesManaged)v).ToList();
        }

        /// <summary>
        /// Each read calls into native code again rather than caching, so the answer tracks
        /// whatever the native object reports at that moment.
        /// </summary>
        unsafe public bool HasNonVolatileMemory
        {
            get { return _driveCapabilities->HasNonVolatileMemory(); }
        }

        unsafe public bool HasBrake
        {
            get { return _driveCapabilities->HasBrake(); }
        }

        unsafe public bool CanConfigureDigitalEncoder
        {
            get { return _driveCapabilities->CanConfigureDigitalEncoder(); }
        }

        unsafe public bool CanConfigureDigitalHalls
        {
            get { return _driveCapabilities->CanConfigureDigitalHalls(); }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy; a null field gives null here.
        /// </summary>
        public List<EFeedbacksManaged> SupportedFeedbacks
        {
            get { return _supportedFeedbacks; }
        }

        public List<ECommunicationInterfacesManaged> SupportedCommunicationInterfaces
        {
            get { return _supportedCommunicationInterfaces; }
        }

        public List<EDriveModesManaged> SupportedDriveModes
        {
            get { return _supportedDriveModes; }
        }

        public List<ECommandSourcesManaged> SupportedCommandSources
        {
            get { return _supportedCommandSources; }
        }

        public List<EMotorTypesManaged> SupportedMotorTypes
        {
            get { return _supportedMotorTypes; }
        }
    }

    /// <summary>
    /// Stateless translator from native result codes to readable messages; every wrapper creates
    /// its own instance and uses it only when a native call returns non-zero.
    /// </summary>
    class cCOMMNETAPIErrorHandler
    {
        public cCOMMNETAPIErrorHandler()
        {
            //EMPTY.
        }

        /// <summary>
        /// Bits 20–23 of the code (mask 0xF00000) pick the reporting layer: 0x1 for CI, 0x2 for
        /// MCAPI, 0x3 for COMMAPI. Codes in any other layer, including those with those bits zero,
        /// get the generic "Unidentified Error" text.
        /// </summary>
        public string getErrorString(uint u32Error)
        {
            string strError;
            // Example: 0xC0300001 & 0xF00000 = 0x300000, so it goes to the COMMAPI table;
            // 0x80120000 & 0xF00000 = 0x100000, so it goes to the CI table.
            switch ((u32Error & 0xF00000))
            {
                //ERROR IN CI COMM
                case 0x100000:
                    // Only the CI layer strips the layer nibble and everything above it, keeping
                    // the low 20 bits; the high flag bits such as 0x80000000 are dropped too.
                    // Example: 0x80120000 becomes 0x20000, which matches "Bus is OFF".
                    u32Error &= 0x0FFFFF;
                    // CI values are compared after masking, so the same low-20-bit value reads the
                    // same whatever its high bits were.
                    switch (u32Error)
                    {
                        case 0x1:
                            strError = "Invalid function parameters";
                            break;

                        case 0x2:
                            strError = "Not enough memory";
                            break;

                        case 0xF:
                            strError = "Internal error. Contact manufacturer";
                            break;

                        case 0x10:
                            strError = "Failed initializing library";
                            break;

                        case 0x20:
                            strError = "Failed closing library";
                            break;

                        case 0x30:
                            strError = "Library is trying to be used without having been initialized";
                            break;

                        case 0x100:
                            strError = "Communication devices not found in the system";
                            break;

                        case 0x200:
                            strError = "Failed getting devices";
                            break;

                        case 0x300:
                            strError = "Failed getting device parameters";
                            break;

                        case 0x400:
                            strError = "Invalid communication device";
                            break;

                        case 0x500:
                            strError = "Failed opening device";
                            break;

                        case 0x600:
                            strError = "Failed closing device";
                            break;

                        case 0xF00:
                            strError = "Internal error. Contact manufacturer";
                            break;

                        case 0x1000:
                            strError = "Failed opening specified channel";
                            break;

                        case 0x2000:
                            strError = "Failed while configuring channel";
                            break;

                        case 0x3000:
                            strError = "Channel not found in the device";
                            break;

                        case 0x4000:
                            strError = "Failed getting channel parameters";
                            break;

                        case 0x5000:
                            strError = "Failed setting channel parameters";
                            break;

                        case 0x6000:
                            strError = "Specified baud rate is not supported";
                            break;

                        case 0x7000:
                            strError = "Trying to set unknown/invalid paramter";
                            break;

                        case 0x8000:
                            strError = "Failed closing specified channel";
                            break;

                        case 0x9000:
                            strError = "Failed starting channel";
                            break;

                        case 0xA000:
                            strError = "Failed stopping channel";
                            break;

                        case 0xB000:
                            strError = "Failed while reading from port";
                            break;

                        case 0xC000:
                            strError = "Get unexpected message from CI";
                            break;

                        case 0xD000:
                            strError = "Trying to read/write from/to channel not started";
                            break;

                        case 0xE000:
                            strError = "Read timeout (no messages)";
                            break;

                        case 0xF000:
                            strError = "Overrun occurred in the channel";
                            break;

                        case 0x10000:
                            strError = "An overrun of an error counter of the CAN controller has taken place";
                            break;

                        case 0x20000:
                            strError = "Bus is OFF";
                            break;

                        case 0x30000:
                            strError = "Transmission queue is full";
                            break;

                        case 0x40000:
                            strError = "Failed while writing from port";
                            break;

                        case 0x50000:
                            strError = "Timed out while trying to send message";
                            break;

                        case 0x80000:
                            strError = "Received and unknown or invalid message";
                            break;

                        case 0x90000:
                            strError = "Bus error: an error counter reached the 'heavy' limit";
                            break;

                        case 0xA0000:
                            strError = "Bus error: an error counter reached the 'light' limit";
                            break;

                        case 0xB0000:
                            strError = "Receive queue was read too late";
                            break;

                        case 0xF0000:
                            strError = "Internal error. Contact manufacturer";
                            break;

                        // Appends the masked value, not the original code, and string
                        // concatenation of a uint prints it in decimal: 0x100003 gives
                        // "Unidentified CI Error: 3".
                        default:
                            strError = "Unidentified CI Error: " + u32Error;
                            break;
                    }
                    break;

                //ERROR IN MCAPI
                case 0x200000:
                    // Unlike CI, MCAPI codes are matched against the full 32-bit value, so the
                    // high bits are part of the key: 0x8020000A matches, but 0x0020000A falls to
                    // the default.
                    switch (u32Error)
                    {
                        case 0x8020000A:
                            strError = "Timed out while waiting for a request";
                            break;

                        case 0x8020000E:
                            strError = "No write message received";
                            break;

                        case 0x80200030:
                            strError = "Communication process internal read buffer is full";
                            break;

                        case 0x80200040:
                            strError = "Communication process failed processing incoming message";
                            break;

                        case 0xC0200001:
                            strError = "Function not found in Communication Interface library";
                            break;

                        case 0xC0200002:
                            strError = "Failed while releasing Communication Interface library";
                            break;

                        case 0xC0200003:
                            strError = "Internal failure. Conact manufacturer";
                            break;

                        case 0xC0200004:
                            strError = "Invalid call parameters";
                            break;

                        case 0xC0200005:
                            strError = "Selected device not found";
                            break;

                        case 0xC0200006:
                            strError = "Trying to close a device that still has open channels";
                            break;

                        case 0xC0200007:
                            strError = "Selected channel is invalid or not found in internal register map";
                            break;

                        case 0xC020000B:
                            strError = "Selected connection is not a valid connection to a motion controller";
                            break;

                        case 0xC020000C:
                            strError = "Selected connection is not active";
                            break;

                        case 0xC020000D:
                            strError = "Invalid or unknown motion control parameter";
                            break;

                        case 0xC0200010:
                            strError = "Communication process is running on the channel";
                            break;

                        case 0xC0200020:
                            strError = "Communication process is in an unsuitable status to send messages";
                            break;

                        // Prints the whole unmasked code in decimal.
                        default:
                            strError = "Unidentified MCAPI Error: " + u32Error;
                            break;
                    }
                    break;

                //ERROR IN COMMAPI
                case 0x300000:
                    // COMMAPI codes are also matched in full; a native int such as -1070596095
                    // becomes 0xC0300001 after the uint cast and reads "Generic error occurred in
                    // COMMAPI".
                    switch (u32Error)
                    {
                        case 0xC0300001:
                            strError = "Generic error occurred in COMMAPI";
                            break;

                        case 0xC0300002:
                            strError = "COMMAPI has not been initialized";
                            break;

                        case 0xC0300003:
                            strError = "Cannot set value lower than its minimum limit";
                            break;

                        case 0xC0300004:
                            strError = "Cannot set value higher than its maximum limit";
                            break;

                        case 0xC0300005:
                            strError = "The desired State Machine transition is not implemented";
                            break;

                        case 0xC0300006:
                            strError = "Unable to reach desired State Machine state";
                            break;

                        case 0xC0300007:
                            strError = "Test stopped by the user.";
                            break;

                        case 0xC0300008:
                            strError = "Test cannot be run because it is not compatible with the connected drive.";
                            break;

                        case 0xC0300009:
                            strError = "Error occurred while backing up the registers.";
                            break;

                        case 0xC030000A:
                            strError = "It was not possible to enable the motor to collect information.";
                            break;

                        case 0xC030000B:
                            strError = "Not enough movement detected, please try increasing test duration or rated voltage used.";
                            break;

                        case 0xC030000C:
                            strError = "Motor has moved too fast, please try decreasing the rated voltage used.";
                            break;

                        default:
                            strError = "Unidentified COMMAPI Error: " + u32Error;
                            break;
                    }
                    break;

                // Any code whose layer nibble is not 1, 2 or 3 lands here, for example 0 or
                // 0x400000, and the full code is printed in decimal.
                default:
                    strError = "Unidentified Error: " + u32Error;
                    break;
            }

            return strError;
        }
    }

    /// <summary>
    /// Drives the native state machine, either straight to a target status or by single commands,
    /// and turns non-zero native results into exceptions.
    /// </summary>
    public class cCOMMNETAPIStateMachine
    {
        unsafe private StateMachine* _stateMachine;
        internal cCOMMNETAPIErrorHandler _errHandler;

        /// <summary>
        /// Takes the address of a native pointer and keeps only the pointer it holds at
        /// construction time; later changes to the pointed-to slot are not seen.
        /// </summary>
        unsafe internal cCOMMNETAPIStateMachine(StateMachine** stateMachine)
        {
            _stateMachine = *stateMachine;
            _errHandler = new cCOMMNETAPIErrorHandler();
        }

        /// <summary>
        /// The managed enum is cast directly to the native enum, so both must share the same
        /// underlying numeric values. A non-zero result throws; for example 0xC0300006 reads
        /// "Unable to reach desired State Machine state".
        /// </summary>
        unsafe public void SetStateMachineStatus(EStateMachineStatusManaged eStateMachineStatusManaged)
        {
            int i = _stateMachine->SetStateMachineStatus((EStateMachineStatus)eStateMachineStatusManaged);
            
            // Zero is the only success value; the int is reinterpreted as uint so negative native
            // results map onto the 0x8…/0xC… code tables.
            if(i!=0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::SetStateMachineStatus: " + _errHandler.getErrorString((uint)i));
            }
        }

        /// <summary>
        /// Forwards the timeout value unchanged and checks no result, so this call never throws
        /// from a native status code.
        /// </summary>
        unsafe public void SetStatusTransitionTimeout(uint u32StatusTransitionTimeout)
        {
            _stateMachine->SetStatusTransitionTimeout(u32StatusTransitionTimeout);
        }

        /// <summary>
        /// Sends one command through the same enum cast as SetStateMachineStatus and throws on any
        /// non-zero result; a code of 0xC0300005 reads "The desired State Machine transition is not
        /// implemented".
        /// </summary>
        unsafe public void SendStateMachineCommand(EStateMachineCommandManaged eStateMachineCommandManaged)
        {
            int i = _stateMachine->SendStateMachineCommand((EStateMachineCommand)eStateMachineCommandManaged);

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::SendStateMachineCommand: " + _errHandler.getErrorString((uint)i));
            }
        }
    }

    /// <summary>
    /// Groups motion-control access for a node; from here callers reach the state machine wrapper.
    /// </summary>
    public class cCOMMNETAPIMotionController
    {
        unsafe private MotionController* _motionController;
        private cCOMMNETAPIStateMachine _cCOMMNETAPIStateMachine;
        internal cCOMMNETAPIErrorHandler _errHandler;

        /// <summary>
        /// Keeps the native pointer and wraps its state machine.
        /// </summary>
        unsafe internal cCOMMNETAPIMotionController(MotionController** motionController)
        {
            _motionController = *motionController;
            _errHandler = new cCOMMNETAPIErrorHandler();
            StateMachine* stateMachine = _motionController->StateMachineGet();
            _cCOMMNETAPIStateMachine = new cCOMMNETAPIStateMachine(&stateMachine);
        }

        /// <summary>
        /// Returns the held state machine wrapper as is.
        /// </summary>
        public cCOMMNETAPIStateMachine cStateMachine
        {
            get { return _cCOMMNETAPIStateMachine; }
        }
    }

    public abstract partial class cCOMMNETAPITest : IDisposable
    {
        /// <summary>
        /// Native test object that Run forwards to.
        /// </summary>
        unsafe private ITest* _iTest;
        /// <summary>
        /// GCHandles keyed by uint; both dispose paths release them through CloseAllGCHandle.
        /// </summary>
        internal Dictionary<uint, GCHandle> _dGCHandles;
        internal cCOMMNETAPIErrorHandler _errHandler;
        /// <summary>
        /// Callback shape for test status changes, carrying the new status as a uint.
        /// </summary>
        public delegate void TestStatusEventHandlerDelegate(uint u32NewTestStatus);

        /// <summary>
        /// Builds the handle dictionary before any derived constructor runs, so a derived
        /// constructor that fails can still call Dispose safely.
        /// </summary>
        unsafe internal cCOMMNETAPITest(ITest** iTest)
        {
            _iTest = *iTest;
            _dGCHandles = new Dictionary<uint, GCHandle>();
            _errHandler = new cCOMMNETAPIErrorHandler();
        }

        /// <summary>
        /// Starts the native test and blocks for as long as the native Run call takes. A non-zero
        /// result throws with only the translated text and no "COMMNETAPI." prefix; 0xC0300007
        /// reads "Test stopped by the user."
        /// </summary>
        unsafe public void Run()
        {
            int i= _iTest->Run();
            if(i!=0)
                throw new Exception(_errHandler.getErrorString((uint)i));

            return;
        }

        private void DisposeManaged()
        {
            CloseAllGCHandle();
        }

        private void DisposeUnmanaged()
        {
            CloseAllGCHandle();
        }

        /// <summary>
        /// Called with true from Dispose() and from derived constructors that fail part-way. Either
        /// flag value ends in CloseAllGCHandle.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeUnmanaged();
            }
        }

        /// <summary>
        /// Standard dispose entry: releases the handles now and suppresses finalization so the
        /// object is not queued for a finalizer afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each concrete test decides how it stops its native run.
        /// </summary>
        abstract public void Stop();
    }

    /// <summary>
    /// Intermediate test layer that also keeps the same native object typed as IObjectsTest.
    /// </summary>
    public abstract partial class cCOMMNETAPIObjectsTest : cCOMMNETAPITest
    {
        unsafe private IObjectsTest* _iObjectsTest;

        /// <summary>
        /// The same double pointer is passed to the base, so the base ITest pointer and this
        /// IObjectsTest pointer refer to one native object.
        /// </summary>
        unsafe internal cCOMMNETAPIObjectsTest(ITest** iObjectsTest) : base(iObjectsTest)
        {
            bool b = false;

            // The flag is set only after the dereference succeeds; if that line throws, the
            // finally block sees false.
            try
            {
                _iObjectsTest = (IObjectsTest*)*iObjectsTest;
                b = true;
            }
            finally
            {
                // On failure the GCHandles are released before the exception leaves the
                // constructor, since the caller never gets an object it could dispose.
                if (!b)
                    this.Dispose(true);
            }
        }
    }

    /// <summary>
    /// Sine/cosine encoder calibration test: exposes the native limits for test duration, rated
    /// voltage percentage and tolerance, plus checked setters for duration and voltage.
    /// </summary>
    public partial class cCOMMNETAPISinCosCalibrationTest : cCOMMNETAPIObjectsTest
    {
        unsafe private SinCosCalibrationTest* _sinCosCalibrationTest;
        /// <summary>
        /// Callback shape for the estimated gains and offsets of the sine and cosine signals.
        /// </summary>
        public delegate void EstimatedSinCosParametersCalculatedEventHandlerDelegate(double dEstimatedSinusGain, double dEstimatedCosinusGain,
        double dEstimatedSinusOffset, double dEstimatedCosinusOffset);
        /// <summary>
        /// Callback shape for the target amplitude and offset.
        /// </summary>
        public delegate void IdealSinCosParametersCalculatedEventHandlerDelegate(double dIdealAmplitude, double dIdealOffset);
        /// <summary>
        /// Callback shape for one raw sine/cosine sample pair as signed 16-bit values.
        /// </summary>
        public delegate void RealSinCosDataReceivedEventHandlerDelegate(Int16 i16SinusValue, Int16 i16CosinusValue);

        /// <summary>
        /// Same guarded pattern as the base constructors: the pointer is stored under a success
        /// flag, and Dispose(true) runs if storing it throws.
        /// </summary>
        unsafe internal cCOMMNETAPISinCosCalibrationTest(ITest** sinCosCalibrationTest) : base(sinCosCalibrationTest)
        {
            bool b = false;

            try
            {
                _sinCosCalibrationTest = (SinCosCalibrationTest*)*sinCosCalibrationTest;
                b = true;
            }
            finally
            {
                if (!b)
                    this.Dispose(true);
            }
        }

        /// <summary>
        /// Limits are read from native code on every access and are not cached; they bound what
        /// SetTestDuration and SetRatedVoltagePercentageUsed accept.
        /// </summary>
        unsafe public uint u32MaxTestDuration
        {
            get { return _sinCosCalibrationTest->u32MaxTestDuration(); }
        }

        unsafe public uint u32MinTestDuration
        {
            get { return _sinCosCalibrationTest->u32MinTestDuration() ; }
        }

        /// <summary>
        /// Percentages are single bytes, so they range from 0 to 255 at the type level; the native
        /// min/max properties report the range actually allowed.
        /// </summary>
        unsafe public Byte u8MaxRatedVoltagePercentageUsed
        {
            get { return _sinCosCalibrationTest->u8MaxRatedVoltagePercentageUsed(); }
        }

        unsafe public Byte u8MinRatedVoltagePercentageUsed
        {
            get { return _sinCosCalibrationTest->u8MinRatedVoltagePercentageUsed(); }
        }

        /// <summary>
        /// Tolerance is read-only here, with no matching setter in this class.
        /// </summary>
        unsafe public Byte u8TolerancePercentage
        {
            get { return _sinCosCalibrationTest->u8TolerancePercentage(); }
        }

        /// <summary>
        /// Returns the native object's current duration, which is the last value accepted by
        /// SetTestDuration or whatever the native object started with.
        /// </summary>
        unsafe public uint GetTestDuration()
        {
            return _sinCosCalibrationTest->GetTestDuration();
        }

        /// <summary>
        /// A value the native side rejects throws; codes 0xC0300003 and 0xC0300004 read as the
        /// below-minimum and above-maximum messages. On a throw the stored duration is whatever the
        /// native object kept.
        /// </summary>
        unsafe public void SetTestDuration(uint u32TestDuration)
        {
            int i = _sinCosCalibrationTest->SetTestDuration(u32TestDuration);

            if(i!=0)
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPISinCosCalibrationTest::SetTestDuration: " + _errHandler.getErrorString((uint)i));
        }

        unsafe public Byte GetRatedVoltagePercentageUsed()
        {
            return _sinCosCalibrationTest->GetRatedVoltagePercentageUsed(); ;
        }

        /// <summary>
        /// Same contract as SetTestDuration, using u8MinRatedVoltagePercentageUsed and
        /// u8MaxRatedVoltagePercentageUsed as the bounds the native side reports.
        /// </summary>
        unsafe public void SetRatedVoltagePercentageUsed(Byte u8RatedVoltagePercentageUsed)
        {
            int i = _sinCosCalibrationTest->SetRatedVoltagePercentageUsed(u8RatedVoltagePercentageUsed);

            if(i!=0)
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPISinCosCalibrationTest::SetRatedVoltagePercentageUsed: " + _errHandler.getErrorString((uint)i));
        }
    }

    public abstract partial class cCOMMNETAPINode : IDisposable
    {
        /// <summary>
        /// Native node behind the node ID, baud rate change, parameter save and timeout calls.
        /// </summary>
        unsafe private INode* _iNode;
        private cCOMMNETAPIDriveCapabilities _cCOMMNETAPIDriveCapabilities;
        private cCOMMNETAPIMotionController _cCOMMNETAPIMotionController;
        private cCOMMNETAPISinCosCalibrationTest _cCOMMNETAPISinCosCalibrationTest;
        /// <summary>
        /// Handles keyed by uint that both dispose paths release through CloseAllGCHandle.
        /// </summary>
        internal Dictionary<uint, GCHandle> _dGCHandles;
        /// <summary>
        /// Node callback shape: node ID, object index and subindex, object size, the value widened
        /// to Int64, and whether the access was a read. The bool crosses as a single byte because
        /// of the U1 marshalling.
        /// </summary>
        public delegate void NodeEventHandlerDelegate(Byte u8NodeID, UInt32 u32Index, Byte u8SubIndex, UInt32 dwObjSize, Int64 i64Data, [MarshalAs(UnmanagedType.U1)] bool isReadOperation);
        internal cCOMMNETAPIErrorHandler _errHandler;

        /// <summary>
        /// Each concrete node reports its own type.
        /// </summary>
        public abstract ENodeTypeManaged NodeTypeGet();

        private void DisposeManaged()
        {
            CloseAllGCHandle();
        }

        private void DisposeUnmanaged()
        {
            CloseAllGCHandle();
        }

        /// <summary>
        /// Read from native code on every access, so it follows any change to the node ID made on
        /// the native side.
        /// </summary>
        public Byte u8NodeID
        {
            get { unsafe { return _iNode->NodeIDGet(); } }
        }

        /// <summary>
        /// The three accessors below return the held sub-wrappers directly; they share this node's
        /// lifetime as far as this class is concerned.
        /// </summary>
        public cCOMMNETAPIDriveCapabilities cDriveCapabilities
        {
            get { return _cCOMMNETAPIDriveCapabilities; }
        }

        public cCOMMNETAPIMotionController cMotionController
        {
            get { return _cCOMMNETAPIMotionController; }
        }

        public cCOMMNETAPISinCosCalibrationTest cSinCosCalibrationTest
        {
            get { return _cCOMMNETAPISinCosCalibrationTest; }
        }

        /// <summary>
        /// Reinterprets the node pointer as CommunicationDelegate* and sets the timeout through it.
        /// No result is checked, so this never throws from a native status code.
        /// </summary>
        unsafe public void SetCommunicationTimeout(uint u32CommunicationTimeout)
        {
            ((CommunicationDelegate*)_iNode)->SetCommunicationTimeout(u32CommunicationTimeout);
        }

        /// <summary>
        /// Generic read that routes to a typed reader by T. Example: Read&lt;ushort&gt;(0x2000, 1,
        /// 100) calls ReadUint16(0x2000, 1, 100), boxes the result and converts it back to ushort.
        /// T must be one of the eight fixed-width integer types: default(T) of a reference type is
        /// null, so its GetType call fails.
        /// </summary>
        public T Read<T>(uint u32Index, byte u8SubIndex, uint u32Timeout)
        {
            // default(T) exists only so its runtime type can be tested; for a value type that is
            // exactly T.
            T x = default(T);

            // The tests are equality checks, not assignability checks, so an enum T or a nullable
            // T matches no branch.
            if (x.GetType() == typeof(System.UInt64))
            {
                x = (T)Convert.ChangeType(ReadUint64(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(System.UInt32))
            {
                x = (T)Convert.ChangeType(ReadUint32(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(System.UInt16))
            {
                x = (T)Convert.ChangeType(ReadUint16(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(byte))
            {
                x = (T)Convert.ChangeType(ReadByte(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int64))
            {
                x = (T)Convert.ChangeType(ReadInt64(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int32))
            {
                x = (T)Convert.ChangeType(ReadInt32(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int16))
            {
                x = (T)Convert.ChangeType(ReadInt16(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }
            else if (x.GetType() == typeof(sbyte))
            {
                x = (T)Convert.ChangeType(ReadSbyte(u32Index, u8SubIndex, u32Timeout), x.GetType());
            }

            // When no branch matched, no read was issued and default(T), such as 0 or false, is
            // returned without error.
            return x;
        }

        /// <summary>
        /// Same dispatch as the overload above, calling the readers without a timeout argument.
        /// </summary>
        public T Read<T>(uint u32Index, byte u8SubIndex)
        {
            T x = default(T);

            if (x.GetType() == typeof(System.UInt64))
            {
                x = (T)Convert.ChangeType(ReadUint64(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(System.UInt32))
            {
                x = (T)Convert.ChangeType(ReadUint32(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(System.UInt16))
            {
                x = (T)Convert.ChangeType(ReadUint16(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(byte))
            {
                x = (T)Convert.ChangeType(ReadByte(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int64))
            {
                x = (T)Convert.ChangeType(ReadInt64(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int32))
            {
                x = (T)Convert.ChangeType(ReadInt32(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(System.Int16))
            {
                x = (T)Convert.ChangeType(ReadInt16(u32Index, u8SubIndex), x.GetType());
            }
            else if (x.GetType() == typeof(sbyte))
            {
                x = (T)Convert.ChangeType(ReadSbyte(u32Index, u8SubIndex), x.GetType());
            }

            return x;
        }

        //WriteGeneric
        public void Write<T>(uint u32Index, byte u8SubIndex, T tValue, uint u32Timeout)
        {
            // Branches on the runtime type of tValue rather than on T, so tValue must be non-null.
            // Write<object>(i, s, (short)5, t) still reaches WriteInt16 because the boxed value's
            // type is Int16. Values of other types are dropped with no write and no error.
            if (tValue.GetType() == typeof(System.UInt64))
            {
                // The value's runtime type already equals the target, so ChangeType only re-boxes
                // and the cast never narrows or overflows.
                WriteUint64(u32Index, u8SubIndex, (UInt64)Convert.ChangeType(tValue, typeof(System.UInt64)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(UInt32))
            {
                WriteUint32(u32Index, u8SubIndex, (UInt32)Convert.ChangeType(tValue, typeof(System.UInt32)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(UInt16))
            {
                WriteUint16(u32Index, u8SubIndex, (UInt16)Convert.ChangeType(tValue, typeof(System.UInt16)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(byte))
            {
                WriteByte(u32Index, u8SubIndex, (byte)Convert.ChangeType(tValue, typeof(byte)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(System.Int64))
            {
                WriteInt64(u32Index, u8SubIndex, (System.Int64)Convert.ChangeType(tValue, typeof(System.Int64)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(System.Int32))
            {
                WriteInt32(u32Index, u8SubIndex, (System.Int32)Convert.ChangeType(tValue, typeof(System.Int32)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(System.Int16))
            {
                WriteInt16(u32Index, u8SubIndex, (System.Int16)Convert.ChangeType(tValue, typeof(System.Int16)), u32Timeout);
            }
            else if (tValue.GetType() == typeof(sbyte))
            {
                WriteSbyte(u32Index, u8SubIndex, (sbyte)Convert.ChangeType(tValue, typeof(sbyte)), u32Timeout);
            }
        }

        //WriteGeneric
        public void Write<T>(uint u32Index, byte u8SubIndex, T tValue)
        {
            // Same dispatch as the timeout overload, calling the writers without a timeout
            // argument; a non-integer value is again ignored.
            if (tValue.GetType() == typeof(System.UInt64))
            {
                WriteUint64(u32Index, u8SubIndex, (UInt64)Convert.ChangeType(tValue, typeof(System.UInt64)));
            }
            else if (tValue.GetType() == typeof(UInt32))
            {
                WriteUint32(u32Index, u8SubIndex, (UInt32)Convert.ChangeType(tValue, typeof(System.UInt32)));
            }
            else if (tValue.GetType() == typeof(UInt16))
            {
                WriteUint16(u32Index, u8SubIndex, (UInt16)Convert.ChangeType(tValue, typeof(System.UInt16)));
            }
            else if (tValue.GetType() == typeof(byte))
            {
                WriteByte(u32Index, u8SubIndex, (byte)Convert.ChangeType(tValue, typeof(byte)));
            }
            else if (tValue.GetType() == typeof(System.Int64))
            {
                WriteInt64(u32Index, u8SubIndex, (System.Int64)Convert.ChangeType(tValue, typeof(System.Int64)));
            }
            else if (tValue.GetType() == typeof(System.Int32))
            {
                WriteInt32(u32Index, u8SubIndex, (System.Int32)Convert.ChangeType(tValue, typeof(System.Int32)));
            }
            else if (tValue.GetType() == typeof(System.Int16))
            {
                WriteInt16(u32Index, u8SubIndex, (System.Int16)Convert.ChangeType(tValue, typeof(System.Int16)));
            }
            else if (tValue.GetType() == typeof(sbyte))
            {
                WriteSbyte(u32Index, u8SubIndex, (sbyte)Convert.ChangeType(tValue, typeof(sbyte)));
            }
        }

        /// <summary>
        /// Changes the node's CANopen baud rate through a direct enum cast, so EBaudRateManaged
        /// must mirror EBaudRate numerically. Any non-zero result throws with the translated
        /// message.
        /// </summary>
        unsafe public void ChangeCANopenBaudRate(EBaudRateManaged eBaudRateManaged)
        {
            int i = _iNode->ChangeCANopenBaudRate((EBaudRate)eBaudRateManaged);

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::ChangeCANopenBaudRate: " + _errHandler.getErrorString((uint)i));
            }
        }

        /// <summary>
        /// Asks the node to persist its parameters and throws on a non-zero result.
        /// cDriveCapabilities.HasNonVolatileMemory tells whether the drive reports such memory.
        /// </summary>
        unsafe public void SaveAllParametersToNonVolatileMemory()
        {
            int i = _iNode->SaveAllParametersToNonVolatileMemory();

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPINode::SaveAllParametersToNonVolatileMemory: " + _errHandler.getErrorString((uint)i));
            }
        }

        /// <summary>
        /// Entered with true from Dispose(); both branches release the GCHandles through
        /// CloseAllGCHandle.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeUnmanaged();
            }
        }

        /// <summary>
        /// Releases handles and suppresses finalization; INode itself is not freed here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class cCOMMNETAPIChannel : IDisposable
    {
        /// <summary>
        /// Native channel that the baud rate, ID and Close calls go through.
        /// </summary>
        unsafe private IChannel* _iChannel;
        private Dictionary<uint, GCHandle> _dGCHandles;
        /// <summary>
        /// Callback shape identifying a channel and the device that owns it.
        /// </summary>
        public delegate void ChannelEventHandlerDelegate(UInt32 u32ChannelID, UInt32 u32OwnerDeviceID);
        private cCOMMNETAPIErrorHandler _errHandler;

        /// <summary>
        /// Keeps the pointer held by the slot at construction time and creates the handle
        /// dictionary and error handler before any other call can use them.
        /// </summary>
        unsafe internal cCOMMNETAPIChannel(IChannel** iChannel)
        {
            _iChannel = *iChannel;
            _dGCHandles = new Dictionary<uint, GCHandle>();
            _errHandler = new cCOMMNETAPIErrorHandler();
        }

        /// <summary>
        /// The native baud rate value is cast to the managed enum as is; a value with no named
        /// member still comes back as an unnamed enum value.
        /// </summary>
        unsafe public EBaudRateManaged u32BaudRate
        {
            get { return (EBaudRateManaged)_iChannel->BaudRateGet(); }
        }

        /// <summary>
        /// Returns the channel ID as a full UInt32 read from native code on every access.
        /// </summary>
        unsafe public UInt32 u8ChannelID
        {
            get { return _iChannel->ChannelIDGet(); }
        }

        /// <summary>
        /// Closes the native channel and throws on a non-zero result; a code of 0x101000 reads
        /// "Failed opening specified channel" and 0x108000 reads "Failed closing specified
        /// channel". It does not release the GCHandles; that happens only in Dispose.
        /// </summary>
        unsafe public void Close()
        {
            int i = _iChannel->CloseChannel();

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPIChannel::Close: " + _errHandler.getErrorString((uint)i));
            }
        }

        /// <summary>
        /// Both dispose paths release the GCHandles through CloseAllGCHandle and leave the native
        /// channel as it is, so Close is a separate step.
        /// </summary>
        unsafe private void DisposeManaged()
        {
            CloseAllGCHandle();
        }

        unsafe private void DisposeUnmanaged()
        {

            CloseAllGCHandle();
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                DisposeUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Holds a native device pointer and its own error handler for device-level calls.
    /// </summary>
    public partial class cCOMMNETAPIDevice
    {
        unsafe private IDevice* _iDevice;
        private cCOMMNETAPIErrorHandler _errHandler;

        /// <summary>
        /// Keeps the pointer the slot holds at construction time; the wrapper is not IDisposable
        /// and releases nothing.
        /// </summary>
        unsafe internal cCOMMNETAPIDevice(IDevice** iDevice)
        {
            _iDevice = *iDevice;
            _errHandler = new cCOMMNETAPIErrorHandler();
        }
    }
}

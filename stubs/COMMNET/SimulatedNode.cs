/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: a
 * simulation written for this project, not the maker's code. One simulated drive (node): its
 * object dictionary held in memory, the CiA 402 state machine driven by the controlword (0x6040)
 * and shown in the statusword (0x6041), a motor whose actual position and velocity follow their
 * targets while operation is enabled, the analog hall signals of its rotor (0x2340), the macro
 * memory (reset through 0x2C04, written and read through 0x2C05) and its macros run through
 * 0x2C04/07, and the event handlers raised on reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace COMMNETAPI
{
    internal class SimulatedNode : SimulatedObject
    {
        /// <summary>
        /// "save" written to 0x1010 sub 1 stores the parameters (CiA 301).
        /// </summary>
        internal const long SAVE_SIGNATURE = 0x65766173;

        private const uint ERROR_HISTORY = 0x1003;
        private const uint STORE_PARAMETERS = 0x1010;
        private const uint ERROR_CODE = 0x603F;
        private const uint CONTROLWORD = 0x6040;
        private const uint STATUSWORD = 0x6041;
        private const uint MODES_OF_OPERATION = 0x6060;
        private const uint MODES_OF_OPERATION_DISPLAY = 0x6061;
        private const uint POSITION_ACTUAL = 0x6064;
        private const uint FOLLOWING_ERROR_WINDOW = 0x6065;
        private const uint VELOCITY_ACTUAL = 0x606C;
        private const uint TARGET_TORQUE = 0x6071;
        private const uint TORQUE_ACTUAL = 0x6077;
        private const uint TARGET_POSITION = 0x607A;
        private const uint HOME_OFFSET = 0x607C;
        private const uint MAX_MOTOR_SPEED = 0x6080;
        private const uint PROFILE_VELOCITY = 0x6081;
        private const uint TARGET_VELOCITY = 0x60FF;
        private const uint POSITION_ENCODER = 0x608F;
        private const uint ANALOG_HALLS = 0x2340;
        private const uint MACRO_ACCUMULATOR = 0x2C01;
        private const uint MACRO_EXECUTION = 0x2C02;
        private const uint MACRO_COMMAND = 0x2C04;
        private const uint MACRO_DATA = 0x2C05;

        /// <summary>
        /// Macro memory: 128 instruction slots per macro; a slot never written holds EMPTY_SLOT.
        /// </summary>
        private const int MACRO_SIZE = 128;
        private const long EMPTY_SLOT = unchecked((long)0xFFFFFFF1FFFFFFFF);

        private const uint FOLLOWING_ERROR_FAULT = 0x8611;
        private const uint FOLLOWING_ERROR_OFF = 0xFFFFFFFF;
        private const int MAX_ERROR_HISTORY = 8;

        /// <summary>
        /// The objects with a known limit (min, max); a node accepts any value for other objects.
        /// </summary>
        private static readonly Dictionary<uint, long[]> _limits = new Dictionary<uint, long[]>
        {
            { Key(ERROR_HISTORY, 0), new long[] { 0, 0 } },
            { Key(CONTROLWORD, 0), new long[] { 0, 0xFFFF } },
            { Key(MODES_OF_OPERATION, 0), new long[] { -2, 10 } }
        };

        /// <summary>
        /// Values other than 0 that objects hold before they are written.
        /// </summary>
        private static readonly Dictionary<uint, long> _defaults = new Dictionary<uint, long>
        {
            { Key(FOLLOWING_ERROR_WINDOW, 0), FOLLOWING_ERROR_OFF }
        };

        /// <summary>
        /// The analog hall signals (0x2340 subs 1-3) in signed ADC counts, each with its own offset
        /// and amplitude: the errors the analog halls check finds and its calibration corrects.
        /// </summary>
        private static readonly double[] _hallOffsets = { 1000, -1200, 600 };
        private static readonly double[] _hallAmplitudes = { 10000, 9000, 11000 };

        /// <summary>
        /// Statusword bits of each state (mask 0x6F), indexed by EStateMachineStatus.
        /// </summary>
        private static readonly ushort[] _stateBits = { 0x0000, 0x0040, 0x0021, 0x0023, 0x0027, 0x0007, 0x000F, 0x0008 };

        internal readonly byte NodeID;
        internal readonly ENodeType NodeType;
        internal readonly SimulatedSinCosTest SinCosTest;

        private readonly SimulatedChannel _channel;
        private readonly object _lock = new object();
        private readonly Dictionary<uint, long> _values = new Dictionary<uint, long>();
        private Dictionary<uint, long> _nonVolatileValues = new Dictionary<uint, long>();
        private readonly List<KeyValuePair<uint, IntPtr>> _handlers = new List<KeyValuePair<uint, IntPtr>>();
        private readonly Dictionary<long, long[]> _macros = new Dictionary<long, long[]>();
        private EBaudRate _baudRate = EBaudRate.BaudRate_1M;
        private EStateMachineStatus _state = EStateMachineStatus.SwitchOnDisabled;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _lastUpdate;
        private double _position;
        private double _velocity;
        private double _torque;
        private double _positionSetpoint;
        private bool _homingAttained;

        private readonly Timer _statuswordTimer;
        private long _lastStatuswordSent = -1;

        internal SimulatedNode(SimulatedChannel channel, byte u8NodeID, ENodeType eNodeType)
        {
            _channel = channel;
            NodeID = u8NodeID;
            NodeType = eNodeType;
            SinCosTest = new SimulatedSinCosTest(this);
            foreach (long[] entry in SimulatedDriveDefaults.Values)
                _values[Key((uint)entry[0], (byte)entry[1])] = entry[2];
            // The drive sends its statusword by itself whenever it changes (a CAN drive as its transmit PDO would).
            _statuswordTimer = new Timer(t => SendStatuswordChange(), null, 20, 20);
        }

        private static uint Key(uint u32Index, byte u8SubIndex)
        {
            return (u32Index << 8) | u8SubIndex;
        }

        internal EStateMachineStatus State
        {
            get
            {
                lock (_lock)
                {
                    Update();
                    return _state;
                }
            }
        }

        /// <summary>
        /// Reads an object; the value is widened to 64 bits as the object was written.
        /// </summary>
        internal int Read(uint u32Index, byte u8SubIndex, uint u32Size, out long i64Value)
        {
            IntPtr[] handlers;
            lock (_lock)
            {
                i64Value = 0;
                int result = CheckAccess(u32Index);
                if (result != 0)
                    return result;
                Update();
                i64Value = ValueGet(u32Index, u8SubIndex);
                handlers = HandlersGet(Key(u32Index, u8SubIndex));
            }
            RaiseEvent(handlers, u32Index, u8SubIndex, u32Size, i64Value, true);
            return 0;
        }

        internal int Write(uint u32Index, byte u8SubIndex, uint u32Size, long i64Value)
        {
            IntPtr[] handlers;
            bool runMacro = false;
            lock (_lock)
            {
                int result = CheckAccess(u32Index);
                if (result != 0)
                    return result;
                if (IsPdoLocked(u32Index, u8SubIndex))
                    return unchecked((int)SimulatedErrors.INVALID_PARAMETERS);
                long[] limits;
                if (_limits.TryGetValue(Key(u32Index, u8SubIndex), out limits))
                {
                    if (i64Value < limits[0])
                        return unchecked((int)SimulatedErrors.BELOW_MINIMUM);
                    if (i64Value > limits[1])
                        return unchecked((int)SimulatedErrors.ABOVE_MAXIMUM);
                }
                Update();
                if (u32Index == STORE_PARAMETERS && u8SubIndex == 1)
                {
                    if (i64Value != SAVE_SIGNATURE)
                        return unchecked((int)SimulatedErrors.INVALID_PARAMETERS);
                    _nonVolatileValues = new Dictionary<uint, long>(_values);
                }
                else if (u32Index == ERROR_HISTORY && u8SubIndex == 0)
                {
                    // Writing 0 to sub 0 clears the history.
                    foreach (uint key in _values.Keys.Where(k => (k >> 8) == ERROR_HISTORY).ToList())
                        _values.Remove(key);
                }
                else
                {
                    long previous = ValueGet(u32Index, u8SubIndex);
                    _values[Key(u32Index, u8SubIndex)] = i64Value;
                    if (u32Index == CONTROLWORD)
                        ApplyControlword((ushort)previous, (ushort)i64Value);
                    else if (u32Index == MACRO_COMMAND && u8SubIndex == 4)
                        _macros.Remove(i64Value);   // reset: every slot of the macro empty
                    else if (u32Index == MACRO_COMMAND && u8SubIndex == 7)
                        runMacro = true;
                    else if (u32Index == MACRO_DATA && u8SubIndex == 3)
                        MacroSlotSet(i64Value);     // to the slot of the macro 0x2C05 sub 2/sub 1 select
                }
                handlers = HandlersGet(Key(u32Index, u8SubIndex));
            }
            RaiseEvent(handlers, u32Index, u8SubIndex, u32Size, i64Value, false);
            if (runMacro)
                MacroRun(i64Value);
            SendStatuswordChange();
            return 0;
        }

        /// <summary>
        /// Runs the macro once, slot by slot, up to its first empty slot, a failed write or an End
        /// Program (a write to 0x2C02/03, which also stops a macro from outside). An instruction
        /// is a write: sub-index (bits 56-63), index (40-55), size (32-39: 0x10, 0x20, 0x40 for 8,
        /// 16, 32 bits) and value (0-31). The macro's own operations: 0x2C01/16 loads the
        /// accumulator from the object the value names (sub-index bits 16-23, index 0-15),
        /// 0x2C01/15 stores it there, 0x2C02/06 runs the next instruction only if the accumulator
        /// equals the value.
        /// </summary>
        private void MacroRun(long i64Macro)
        {
            long[] slots;
            lock (_lock)
            {
                if (!_macros.TryGetValue(i64Macro, out slots))
                    return;
                slots = (long[])slots.Clone();
            }
            long accumulator = 0;
            for (int slot = 0; slot < MACRO_SIZE && slots[slot] != EMPTY_SLOT; slot++)
            {
                long code = slots[slot];
                byte subIndex = (byte)(code >> 56);
                uint index = (uint)(code >> 40) & 0xFFFF;
                uint size = (uint)(code >> 32) & 0xFF;
                long value = size == 0x10 ? (sbyte)code : size == 0x20 ? (short)code : (long)(int)code;
                int result = 0;
                if (index == MACRO_ACCUMULATOR && subIndex == 0x16)
                    result = Read((uint)code & 0xFFFF, (byte)(code >> 16), 4, out accumulator);
                else if (index == MACRO_ACCUMULATOR && subIndex == 0x15)
                    result = Write((uint)code & 0xFFFF, (byte)(code >> 16), 4, accumulator);
                else if (index == MACRO_EXECUTION && subIndex == 0x06)
                    slot += accumulator == value ? 0 : 1;
                else
                    result = Write(index, subIndex, size >> 4, value);
                if (result != 0 || (index == MACRO_EXECUTION && subIndex == 3))
                    return;
            }
        }

        /// <summary>
        /// Only a CAN node changes its baud rate; the library then runs its channel at the new rate,
        /// so other nodes on the channel stop answering until they are changed too.
        /// </summary>
        internal int ChangeBaudRate(EBaudRate eBaudRate)
        {
            lock (_lock)
            {
                if (NodeType != ENodeType.CAN)
                    return unchecked((int)SimulatedErrors.INVALID_PARAMETERS);
                if (!Enum.IsDefined(typeof(EBaudRate), eBaudRate))
                    return unchecked((int)SimulatedErrors.BAUD_RATE_NOT_SUPPORTED);
                int result = CheckAccess(CONTROLWORD);
                if (result != 0)
                    return result;
                _baudRate = eBaudRate;
                _channel.BaudRate = eBaudRate;
                return 0;
            }
        }

        internal int AddEventHandler(uint u32Index, byte u8SubIndex, IntPtr pHandler)
        {
            lock (_lock)
            {
                _handlers.Add(new KeyValuePair<uint, IntPtr>(Key(u32Index, u8SubIndex), pHandler));
                // A new reader of the statusword gets its current value with the next send.
                if (Key(u32Index, u8SubIndex) == Key(STATUSWORD, 0))
                    _lastStatuswordSent = -1;
                return 0;
            }
        }

        internal int RemoveEventHandler(IntPtr pHandler)
        {
            lock (_lock)
            {
                _handlers.RemoveAll(h => h.Value == pHandler);
                return 0;
            }
        }

        /// <summary>
        /// Walks the state machine to the target state with CiA 402 commands (Fault goes through
        /// Fault reset). States the drive enters by itself cannot be commanded.
        /// </summary>
        internal int SetStatus(EStateMachineStatus eTarget)
        {
            for (int step = 0; step < 8; step++)
            {
                EStateMachineStatus current = State;
                if (current == eTarget)
                    return 0;
                EStateMachineCommand? command = PathCommand(current, eTarget);
                if (!command.HasValue)
                    return unchecked((int)SimulatedErrors.TRANSITION_NOT_IMPLEMENTED);
                int result = SendCommand(command.Value);
                if (result != 0)
                    return result == unchecked((int)SimulatedErrors.TRANSITION_NOT_IMPLEMENTED) ? unchecked((int)SimulatedErrors.UNABLE_TO_REACH_STATE) : result;
            }
            return unchecked((int)SimulatedErrors.UNABLE_TO_REACH_STATE);
        }

        /// <summary>
        /// Writes the command's controlword bits (bits 0-3 and 7; the others are kept).
        /// </summary>
        internal int SendCommand(EStateMachineCommand eCommand)
        {
            ushort[] commandBits = { 0x06, 0x07, 0x0F, 0x00, 0x02, 0x07, 0x0F, 0x80 };
            EStateMachineStatus current;
            ushort previous;
            lock (_lock)
            {
                Update();
                current = _state;
                previous = (ushort)ValueGet(CONTROLWORD, 0);
            }
            if (eCommand == EStateMachineCommand.FaultReset && (previous & 0x80) != 0)
            {
                // Fault reset acts on the rising edge of bit 7.
                previous &= 0xFF7F;
                Write(CONTROLWORD, 0, 2, previous);
            }
            ushort controlword = (ushort)((previous & 0xFF70) | commandBits[(int)eCommand]);
            EStateMachineStatus? expected = NextState(current, controlword, previous);
            if (!expected.HasValue)
                return unchecked((int)SimulatedErrors.TRANSITION_NOT_IMPLEMENTED);
            int result = Write(CONTROLWORD, 0, 2, controlword);
            if (result != 0)
                return result;
            return State == expected.Value ? 0 : unchecked((int)SimulatedErrors.UNABLE_TO_REACH_STATE);
        }

        private static EStateMachineCommand? PathCommand(EStateMachineStatus eCurrent, EStateMachineStatus eTarget)
        {
            if (eTarget == EStateMachineStatus.NotReadyToSwitchOn || eTarget >= EStateMachineStatus.FaultReactionActive)
                return null;
            if (eCurrent == EStateMachineStatus.Fault)
                return EStateMachineCommand.FaultReset;
            if (eTarget == EStateMachineStatus.QuickStopActive)
                return eCurrent == EStateMachineStatus.OperationEnabled ? EStateMachineCommand.QuickStop : (EStateMachineCommand?)null;
            if (eCurrent == EStateMachineStatus.QuickStopActive)
                return eTarget == EStateMachineStatus.OperationEnabled ? EStateMachineCommand.EnableOperation : EStateMachineCommand.DisableVoltage;
            if (eCurrent == EStateMachineStatus.NotReadyToSwitchOn || eCurrent == EStateMachineStatus.FaultReactionActive)
                return null;
            if (eCurrent < eTarget)
                return eCurrent == EStateMachineStatus.SwitchOnDisabled ? EStateMachineCommand.Shutdown
                    : eCurrent == EStateMachineStatus.ReadyToSwitchOn ? EStateMachineCommand.SwitchOn : EStateMachineCommand.EnableOperation;
            return eTarget == EStateMachineStatus.SwitchOnDisabled ? EStateMachineCommand.DisableVoltage
                : eTarget == EStateMachineStatus.ReadyToSwitchOn ? EStateMachineCommand.Shutdown : EStateMachineCommand.DisableOperation;
        }

        /// <summary>
        /// The CiA 402 transition a controlword causes in a state, or null.
        /// </summary>
        private static EStateMachineStatus? NextState(EStateMachineStatus eState, ushort u16Controlword, ushort u16Previous)
        {
            if (eState == EStateMachineStatus.Fault)
                return (u16Controlword & 0x80) != 0 && (u16Previous & 0x80) == 0 ? EStateMachineStatus.SwitchOnDisabled : (EStateMachineStatus?)null;
            if ((u16Controlword & 0x80) != 0)
                return null;
            int c = u16Controlword & 0x0F;
            bool disableVoltage = (c & 0x02) == 0, quickStop = (c & 0x06) == 0x02, shutdown = (c & 0x07) == 0x06;
            bool switchOn = c == 0x07, enableOperation = c == 0x0F;
            switch (eState)
            {
                case EStateMachineStatus.SwitchOnDisabled:
                    return shutdown ? EStateMachineStatus.ReadyToSwitchOn : (EStateMachineStatus?)null;
                case EStateMachineStatus.ReadyToSwitchOn:
                    return switchOn ? EStateMachineStatus.SwitchOn : enableOperation ? EStateMachineStatus.OperationEnabled
                        : disableVoltage || quickStop ? EStateMachineStatus.SwitchOnDisabled : (EStateMachineStatus?)null;
                case EStateMachineStatus.SwitchOn:
                    return enableOperation ? EStateMachineStatus.OperationEnabled : shutdown ? EStateMachineStatus.ReadyToSwitchOn
                        : disableVoltage || quickStop ? EStateMachineStatus.SwitchOnDisabled : (EStateMachineStatus?)null;
                case EStateMachineStatus.OperationEnabled:
                    return switchOn ? EStateMachineStatus.SwitchOn : shutdown ? EStateMachineStatus.ReadyToSwitchOn
                        : disableVoltage ? EStateMachineStatus.SwitchOnDisabled : quickStop ? EStateMachineStatus.QuickStopActive : (EStateMachineStatus?)null;
                case EStateMachineStatus.QuickStopActive:
                    return disableVoltage ? EStateMachineStatus.SwitchOnDisabled : enableOperation ? EStateMachineStatus.OperationEnabled : (EStateMachineStatus?)null;
            }
            return null;
        }

        private void ApplyControlword(ushort u16Previous, ushort u16Controlword)
        {
            EStateMachineStatus? next = NextState(_state, u16Controlword, u16Previous);
            if (next.HasValue)
            {
                // Operation is enabled holding the actual position.
                if (next.Value == EStateMachineStatus.OperationEnabled)
                    _positionSetpoint = _position;
                _state = next.Value;
            }
            // Bit 4 rising: new set-point (profile position) or homing start.
            if (_state == EStateMachineStatus.OperationEnabled && (u16Controlword & 0x10) != 0 && (u16Previous & 0x10) == 0)
            {
                long mode = ValueGet(MODES_OF_OPERATION, 0);
                if (mode == 1)
                    _positionSetpoint = ((u16Controlword & 0x40) != 0 ? _positionSetpoint : 0) + ValueGet(TARGET_POSITION, 0);
                else if (mode == 6)
                {
                    _position = _positionSetpoint = ValueGet(HOME_OFFSET, 0);
                    _homingAttained = true;
                }
            }
        }

        /// <summary>
        /// Moves the motor on to the present time: while operation is enabled (and not halted) the
        /// actual values follow the targets of the mode of operation.
        /// </summary>
        private void Update()
        {
            double now = _clock.Elapsed.TotalSeconds;
            double dt = now - _lastUpdate;
            _lastUpdate = now;
            _velocity = 0;
            _torque = 0;
            if (_state != EStateMachineStatus.OperationEnabled || (ValueGet(CONTROLWORD, 0) & 0x100) != 0)
                return;
            switch (ValueGet(MODES_OF_OPERATION, 0))
            {
                case 1:
                    _velocity = MoveTo(_positionSetpoint, ValueGet(PROFILE_VELOCITY, 0), dt);
                    break;
                case 2:
                case 3:
                case 9:
                    _velocity = ValueGet(TARGET_VELOCITY, 0);
                    _position += _velocity * dt;
                    break;
                case 4:
                case 10:
                    _torque = ValueGet(TARGET_TORQUE, 0);
                    break;
                case 7:
                case 8:
                    long target = ValueGet(TARGET_POSITION, 0);
                    _velocity = MoveTo(target, ValueGet(MAX_MOTOR_SPEED, 0), dt);
                    long window = ValueGet(FOLLOWING_ERROR_WINDOW, 0);
                    if (window != FOLLOWING_ERROR_OFF && Math.Abs(target - _position) > window)
                        Fault(FOLLOWING_ERROR_FAULT);
                    break;
            }
        }

        /// <summary>
        /// Moves the position towards the target at the given speed (at once when it is 0) and
        /// returns the velocity.
        /// </summary>
        private double MoveTo(double dTarget, double dSpeed, double dt)
        {
            double distance = dTarget - _position;
            double step = dSpeed > 0 ? dSpeed * dt : Math.Abs(distance);
            if (Math.Abs(distance) <= step)
            {
                _position = dTarget;
                return 0;
            }
            _position += Math.Sign(distance) * step;
            return Math.Sign(distance) * dSpeed;
        }

        /// <summary>
        /// Enters Fault: the error code goes to 0x603F and to the top of the error history 0x1003.
        /// </summary>
        private void Fault(uint u32ErrorCode)
        {
            _state = EStateMachineStatus.Fault;
            _velocity = 0;
            _values[Key(ERROR_CODE, 0)] = u32ErrorCode;
            int count = (int)Math.Min(ValueGet(ERROR_HISTORY, 0) + 1, MAX_ERROR_HISTORY);
            for (int sub = count; sub > 1; sub--)
                _values[Key(ERROR_HISTORY, (byte)sub)] = ValueGet(ERROR_HISTORY, (byte)(sub - 1));
            _values[Key(ERROR_HISTORY, 1)] = u32ErrorCode;
            _values[Key(ERROR_HISTORY, 0)] = count;
        }

        private long Statusword()
        {
            long mode = ValueGet(MODES_OF_OPERATION, 0);
            bool targetReached = mode == 1 ? _position == _positionSetpoint
                : mode == 6 ? _homingAttained
                : mode == 7 || mode == 8 ? _position == ValueGet(TARGET_POSITION, 0)
                : mode == 2 || mode == 3 || mode == 9 ? _velocity == ValueGet(TARGET_VELOCITY, 0) : false;
            bool bit12 = mode == 1 ? (ValueGet(CONTROLWORD, 0) & 0x10) != 0 : mode == 6 && _homingAttained;
            return _stateBits[(int)_state] | (targetReached ? 0x0400 : 0) | (bit12 ? 0x1000 : 0);
        }

        private long ValueGet(uint u32Index, byte u8SubIndex)
        {
            switch (u32Index)
            {
                case STATUSWORD:
                    return Statusword();
                case MODES_OF_OPERATION_DISPLAY:
                    return ValueGet(MODES_OF_OPERATION, 0);
                case POSITION_ACTUAL:
                    return (long)Math.Round(_position);
                case VELOCITY_ACTUAL:
                    return (long)Math.Round(_velocity);
                case TORQUE_ACTUAL:
                    return (long)Math.Round(_torque);
                case STORE_PARAMETERS:
                    // Sub 0: one sub-index; sub 1: the node saves on command.
                    return 1;
                case MACRO_DATA:
                    if (u8SubIndex == 3)
                        return MacroSlotGet();
                    break;
                case ANALOG_HALLS:
                    if (u8SubIndex >= 1 && u8SubIndex <= 3)
                        return AnalogHall(u8SubIndex - 1);
                    break;
            }
            long value;
            if (_values.TryGetValue(Key(u32Index, u8SubIndex), out value) || _defaults.TryGetValue(Key(u32Index, u8SubIndex), out value))
                return value;
            return 0;
        }

        /// <summary>
        /// Analog hall signal n (0-2) at the rotor's position: offset + amplitude * sin(electrical
        /// angle - n * 120 degrees). The motor has one pole pair (no object holds its pole pairs),
        /// so the electrical angle is the rotor's angle: the actual position over the encoder's
        /// increments per revolution (0x608F subs 1, 2).
        /// </summary>
        private long AnalogHall(int n)
        {
            double turns = _position * ValueGet(POSITION_ENCODER, 2) / ValueGet(POSITION_ENCODER, 1);
            return (long)Math.Round(_hallOffsets[n] + _hallAmplitudes[n] * Math.Sin(2 * Math.PI * (turns - n / 3.0)));
        }

        /// <summary>
        /// The instruction in the slot (0x2C05 sub 2) of the macro (0x2C05 sub 1) selected.
        /// </summary>
        private long MacroSlotGet()
        {
            long[] slots;
            long slot = ValueGet(MACRO_DATA, 2);
            if (slot < 0 || slot >= MACRO_SIZE || !_macros.TryGetValue(ValueGet(MACRO_DATA, 1), out slots))
                return EMPTY_SLOT;
            return slots[slot];
        }

        private void MacroSlotSet(long i64Value)
        {
            long macro = ValueGet(MACRO_DATA, 1);
            long slot = ValueGet(MACRO_DATA, 2);
            if (slot < 0 || slot >= MACRO_SIZE)
                return;
            long[] slots;
            if (!_macros.TryGetValue(macro, out slots))
            {
                slots = Enumerable.Repeat(EMPTY_SLOT, MACRO_SIZE).ToArray();
                _macros[macro] = slots;
            }
            slots[slot] = i64Value;
        }

        /// <summary>
        /// A node answers while its channel is started at its baud rate, for objects of the
        /// communication, manufacturer and device profile areas (0x1000-0x9FFF).
        /// </summary>
        private int CheckAccess(uint u32Index)
        {
            if (!_channel.Started)
                return unchecked((int)SimulatedErrors.CHANNEL_NOT_STARTED);
            if (_baudRate != _channel.BaudRate)
                return unchecked((int)SimulatedErrors.READ_TIMEOUT);
            if (u32Index < 0x1000 || u32Index > 0x9FFF)
                return unchecked((int)SimulatedErrors.UNKNOWN_PARAMETER);
            return 0;
        }

        /// <summary>
        /// CiA 301: a PDO's mapping (0x1600-0x17FF, 0x1A00-0x1BFF) and its inhibit time (sub 3 of
        /// 0x1400-0x15FF, 0x1800-0x19FF) change only while the PDO is invalid, bit 31 of its COB-ID
        /// (sub 1 of the communication object) set.
        /// </summary>
        private bool IsPdoLocked(uint u32Index, byte u8SubIndex)
        {
            uint u32Communication;
            if ((u32Index >= 0x1600 && u32Index <= 0x17FF) || (u32Index >= 0x1A00 && u32Index <= 0x1BFF))
                u32Communication = u32Index - 0x200;
            else if (u8SubIndex == 3 && ((u32Index >= 0x1400 && u32Index <= 0x15FF) || (u32Index >= 0x1800 && u32Index <= 0x19FF)))
                u32Communication = u32Index;
            else
                return false;
            return (ValueGet(u32Communication, 1) & 0x80000000) == 0;
        }

        private IntPtr[] HandlersGet(uint u32Key)
        {
            return _handlers.Where(h => h.Key == u32Key).Select(h => h.Value).ToArray();
        }

        private void RaiseEvent(IntPtr[] handlers, uint u32Index, byte u8SubIndex, uint u32Size, long i64Value, bool isReadOperation)
        {
            foreach (IntPtr handler in handlers)
            {
                try
                {
                    ((Delegate)GCHandle.FromIntPtr(handler).Target).DynamicInvoke(NodeID, u32Index, u8SubIndex, u32Size, i64Value, isReadOperation);
                }
                catch
                {
                    // A handler's failure stays on the managed side, as it would with a native caller.
                }
            }
        }

        /// <summary>
        /// Sends the statusword to its handlers when it has changed.
        /// </summary>
        private void SendStatuswordChange()
        {
            if (!_channel.Started)
                return;
            IntPtr[] handlers;
            long statusword;
            lock (_lock)
            {
                Update();
                statusword = Statusword();
                if (statusword == _lastStatuswordSent)
                    return;
                _lastStatuswordSent = statusword;
                handlers = HandlersGet(Key(STATUSWORD, 0));
            }
            RaiseEvent(handlers, STATUSWORD, 0, 2, statusword, true);
        }
    }
}

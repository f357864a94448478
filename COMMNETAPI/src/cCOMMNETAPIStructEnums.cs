/*
 * Declares the managed enums and structs the wrapper exposes for bus speeds, command sources,
 * interfaces, drive modes, driver types, feedback, motor types, node types, and state-machine
 * commands and statuses. Enum values are fixed numbers rather than sequential defaults, so
 * reordering members leaves their values unchanged.
 */
using System;

namespace COMMNETAPI
{
	/// <summary>
	/// No member has the value 1, so casting 1 to this type yields an unnamed value rather than an
	/// error.
	/// </summary>
	public enum EBaudRateManaged
	{
		BaudRate_1M = 0,
		BaudRate_500k = 2,
		BaudRate_250k = 3,
		BaudRate_125k = 4,
		BaudRate_100k = 5,
		BaudRate_50k = 6
	}


	public enum ECommandSourcesManaged
	{
		
		InternalGenerator = 6,
		ElectronicGearing = 5,
		StepAndDirection = 3,
		PWM = 2,
		AnalogInput = 1,
		Network = 0
	}


	public enum ECommunicationInterfacesManaged
	{
		EtherCAT = 3,
		CAN = 2,
		USB = 1,
		SerialUART = 0,
	}


	public enum EDriveModesManaged
	{
		CyclicSyncTorque = 10,
		CyclicSyncVelocity = 9,
		CyclicSyncPosition = 8,
		InterpolatedPosition = 7,
		Homing = 6,
		Velocity = 2,
		ProfileTorque = 4,
		ProfileVelocity = 3,
		ProfilePosition = 1,
		OpenLoopVector = -2,
		OpenLoopScalar = -1 
	}


	/// <summary>
	/// commNet_LibLoad and commNet_LibUnload cast these members by number to the native driver
	/// type, so the values here must stay in step with it.
	/// </summary>
	public enum EDriverTypeManaged
	{
		DriverNotDefined = 0,
		SerialRS232 = 1,
		CANKvaser = 2,
		CANPeak = 3,
		CANIXXAT = 4
	} 


	public enum EFeedbacksManaged
	{
		DigitalEncoder = 0,
		DigitalHalls = 1,
		AnalogHalls = 2,
		AnalogSignal = 3,
		SinCos = 4,
		PWMSignal = 5,
		Tachometer = 7,
		Resolver = 6
	}


	public enum EMotorTypesManaged
	{
		/// <summary>
		/// Linear motors and the rotary voice coil start at 32768, while the other rotary motor
		/// kinds use small values.
		/// </summary>
		RotaryVoiceCoil = 32768,
		LinearBrushlessAC = 32769,
		LinearBrushlessDC = 32770,
		LinearVoiceCoil = 32771,
		LinearBrushedDC = 32772,
		RotaryBrushlessAC = 10,
		RotaryBrushlessDC = 11,
		RotaryBrushedDC = 13,
		Stepper = 9,
		SquirrelCageInduction = 7
	}


	public enum ENodeTypeManaged
	{
		Serial = 0,
		CAN = 1
	}

	
	public enum EStateMachineCommandManaged
	{
		Shutdown = 0,
		SwitchOn = 1,
		SwitchOnAndEnableOperation = 2,
		DisableVoltage = 3,
		QuickStop = 4,
		DisableOperation = 5,
		EnableOperation = 6,
		FaultReset = 7
	
	}


	public enum EStateMachineStatusManaged
	{
		Fault = 7,
		FaultReactionActive = 6,
		QuickStopActive = 5,
		OperationEnabled = 4,
		SwitchOn = 3,
		ReadyToSwitchOn = 2,
		SwitchOnDisabled = 1,
		NotReadyToSwitchOn = 0,
		/// <summary>
		/// Unknown takes the next number after the highest named state.
		/// </summary>
		Unknown = 8
	}
	
	
	public struct tProposedObjectManaged
	{
	
		public uint u32ObjectIndex;                	// Index associated with the property value-range.
		
		public byte u8ObjectSubindex;              	// 8 bits. Subindex associated with the property value-range.
		
		public long i64ObjectValue;               	// 64 bits. Proposed Motor's property value.
	}


	public struct sCOMMNETAPIDeviceInfo
	{
		public string 	strDriverVersion;    		// Driver version.
		
		public string	strFriendlyName;     		// Device friendly name.  
		
		public string	strHardwareID;       		// Harware ID.
		
		public string 	strManufacturer;     		// Manufacterer.
	}
}

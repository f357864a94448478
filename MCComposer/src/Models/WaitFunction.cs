/*
 * Models one wait step of a motion-controller macro. The user picks a fixed time, a time read from
 * a register, or a loop on a condition, and getMacroCode turns those fields into MacroInstruction
 * entries and updates Size. Property setters drive the editor in a chain: setting WaitType shows
 * or hides fields and re-sets Condition, whose setter does the same and re-sets Threshold, whose
 * setter finishes by invoking the change delegate when _bDelegateActive is true. Captions and
 * visibility are changed by editing the DisplayAttribute objects that TypeDescriptor returns for
 * the type, so they are shared by every instance. Register fields are checked with the
 * controller's getObjectByIndex, and an unknown entry makes code generation throw.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using MCManager.Models;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// ViewModelBase supplies OnPropertyChanged, which every setter calls so bound editors refresh;
    /// the class also implements IComposerFunction so the composer can treat it like its other step
    /// types.
    /// </summary>
    public class WaitFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Callback run at the end of the visibility chain in SetFieldsVisibilityByThreshold; it
        /// must be non-null whenever _bDelegateActive is true, or the Invoke there throws.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        /// <summary>
        /// Number of controller instructions emitted by the last getMacroCode call, not counting
        /// the leading entry that only carries the comment.
        /// </summary>
        private UInt16 _u16Size;
        private String _sComment;
        private UInt16 _u16Instruction;
        private String _sLabel;
        private EWaitFunctionType _waitType;
        private String _sTime;
        private String _sVariableTimeIndex;
        private String _sVariableTimeSubIndex;
        private EWaitFunctionCondition _waitCondition;
        private String _sRegisterCondIndex;
        private String _sRegisterCondSubIndex;
        private EWaitFunctionAnalogInput _analogInput;
        private EWaitFunctionDigitalInput _digitalInput;
        private EWaitFunctionConditionValue _conditionValue;
        private EWaitFunctionConditionDigitalOutput _conditionDigitalOutput;
        private EWaitFunctionThreshold _threshold;
        private String _sConstantValue;
        private String _sVariableValueIndex;
        private String _sVariableValueSubIndex;
        /// <summary>
        /// Carry visibility decisions down the chain: the wait-type step sets _bConditionVisible,
        /// which gates every condition field, and the condition step sets _bThresholdVisible, which
        /// gates the threshold value fields.
        /// </summary>
        private bool _bConditionVisible, _bThresholdVisible;
        /// <summary>
        /// When false, the last link of the chain skips Delegate.Invoke; constructors clear it
        /// while assigning fields so no change notice fires on a half-built step.
        /// </summary>
        private bool _bDelegateActive;
        /// <summary>
        /// Controller whose getObjectByIndex lookup getMacroCode uses to validate each register
        /// index/subindex pair before encoding it.
        /// </summary>
        private readonly MotionController _myMC;

        /// <summary>
        /// The order of assignments matters. Condition and Threshold are set with the delegate
        /// muted. The delegate is re-enabled before WaitType, whose setter re-runs the whole chain
        /// and so invokes valuesDelegate once; valuesDelegate therefore must not be null.
        /// </summary>
        public WaitFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            Active = true;
            Label = "";
            _bDelegateActive = true;
            //Defaults when creating new WaitFunction
            _bConditionVisible = false;
            _bThresholdVisible = false;
            Time = "0";
            RegisterTimeIndex = "0x6040";
            RegisterTimeSubIndex = "0x00";
            ConstantValue = "0";
            RegisterConditionIndex = "0x6040";
            RegisterConditionSubIndex = "0x00";
            RegisterValueIndex = "0x6040";
            RegisterValueSubIndex = "0x00";
            AnalogInput = EWaitFunctionAnalogInput.AN1;
            DigitalInput = EWaitFunctionDigitalInput.GPI1;
            ConditionValue = EWaitFunctionConditionValue.Equal;
            ConditionInput = EWaitFunctionConditionDigitalOutput.On;
            // Muted because the Threshold and Condition setters each end in the visibility chain.
            // While Condition is set here, _waitType still holds the enum's default value, and the
            // getMacroCode call inside that setter uses it.
            _bDelegateActive = false;
            Threshold = EWaitFunctionThreshold.Constant;
            Condition = EWaitFunctionCondition.TargetReached;
            _bDelegateActive = true;
            // Set last: with Timer the chain shows only Time, hides condition fields, regenerates
            // code and invokes the delegate once.
            WaitType = EWaitFunctionType.Timer;
            // The returned macro is discarded; only the Size update matters here.
            getMacroCode();
        }

        /// <summary>
        /// Copies every user field from another WaitFunction, sharing its controller and delegate.
        /// origin_func must be a WaitFunction. A failed cast, or any exception from a setter (such
        /// as getMacroCode rejecting an unknown register), is rethrown wrapped, with the original
        /// as the inner exception.
        /// </summary>
        public WaitFunction(IComposerFunction origin_func)
        {

            try
            {
                _myMC = ((WaitFunction) origin_func).SelectedController;
                // Kept false for the whole copy, so this constructor never invokes the delegate
                // even though several setters run the visibility chain.
                _bDelegateActive = false;
                Active = ((WaitFunction) origin_func).Active;
                Delegate = ((WaitFunction) origin_func).Delegate;
                Size = ((WaitFunction) origin_func).Size;
                Comment = ((WaitFunction) origin_func).Comment;
                Label = ((WaitFunction)origin_func).Label;

                Time = ((WaitFunction) origin_func).Time;
                RegisterTimeIndex = ((WaitFunction) origin_func).RegisterTimeIndex;
                RegisterTimeSubIndex = ((WaitFunction) origin_func).RegisterTimeSubIndex;
                ConstantValue = ((WaitFunction) origin_func).ConstantValue;
                RegisterConditionIndex = ((WaitFunction) origin_func).RegisterConditionIndex;
                RegisterConditionSubIndex = ((WaitFunction) origin_func).RegisterConditionSubIndex;
                RegisterValueIndex = ((WaitFunction) origin_func).RegisterValueIndex;
                RegisterValueSubIndex = ((WaitFunction) origin_func).RegisterValueSubIndex;
                AnalogInput = ((WaitFunction) origin_func).AnalogInput;
                DigitalInput = ((WaitFunction) origin_func).DigitalInput;
                ConditionValue = ((WaitFunction) origin_func).ConditionValue;
                ConditionInput = ((WaitFunction) origin_func).ConditionInput;
                Threshold = ((WaitFunction) origin_func).Threshold;
                Condition = ((WaitFunction) origin_func).Condition;
                // Assigned after every other field, so its chain and code generation see the
                // copied Condition, Threshold and register values.
                WaitType = ((WaitFunction) origin_func).WaitType;
                _bDelegateActive = true;
            }
            catch (Exception e)
            {
                throw (new Exception("Unable to create function by copy", e));
            }

        }

        /// <summary>
        /// Read-only; the copy constructor reads it to give the new step the same controller.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController {
            get{return _myMC;}
        }       

        [Display(AutoGenerateField = false)]
        public bool Active { 
            get{return _bIsActive;}
            set{_bIsActive = value; OnPropertyChanged("Active");}
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set { _changedValuesDelegate = value; OnPropertyChanged("Delegate"); }
        }

        [Display(AutoGenerateField = false)]
        public String Name { get { return "Wait Function"; } }

        /// <summary>
        /// Computed on every read by GetDescription; setters of the fields it summarizes raise
        /// PropertyChanged for Description so views re-read it.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public String Description { get {return GetDescription();} }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type { get{return EFunctionType.Wait;} }

        [Display(AutoGenerateField = false)]
        public String TypeString
        {
            get
            {
                String sType = Type.ToString();
                // Looks up the enum member's field by name and returns its DescriptionAttribute
                // text, falling back to the member name when the attribute is absent.
                System.Reflection.FieldInfo fi = Type.GetType().GetField(Type.ToString());
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    sType = attributes[0].Description;
                }
                return sType;
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get { return _u16Instruction; }
            set { _u16Instruction = value; OnPropertyChanged("Instruction"); }
        }

        [Display(AutoGenerateField = false)]
        public String Label
        {
            get { return _sLabel; }
            set { _sLabel = value; OnPropertyChanged("Label"); }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get { return _u16Size; }
            set { _u16Size = value; OnPropertyChanged("Size"); }
        }

        [Display(AutoGenerateField = false)]
        public String Comment
        {
            get { return _sComment; }
            set { _sComment = value; OnPropertyChanged("Comment"); }
        }
        
        /// <summary>
        /// Order sets each field's position in the generated editor; AutoGenerateField here is only
        /// the starting state, because SetFieldVisible rewrites it at run time.
        /// </summary>
        [Display(Name = "Wait Type", Order = 1, AutoGenerateField = true)]
        public EWaitFunctionType WaitType
        {
            get { return _waitType; }
            // Besides notifying, runs the visibility chain (which re-sets Condition and Threshold)
            // and regenerates code so Size matches the new type; with RegisterTimer an unknown
            // time register makes generation, and so this setter, throw.
            set { _waitType = value; OnPropertyChanged("WaitType"); OnPropertyChanged("Description"); SetFieldsVisibilityByWaitType(value); getMacroCode(); }
        }

        [Display(Name = "Time (ms)", Order = 2, AutoGenerateField = true)]
        public String Time
        {
            get { return _sTime; }
            // Does not regenerate code; the new text is encoded on the next getMacroCode call.
            set { _sTime = value; OnPropertyChanged("Time"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Register Index", Order = 3, AutoGenerateField = true)]
        public String RegisterTimeIndex
        {
            get { return _sVariableTimeIndex; }
            set { _sVariableTimeIndex = value; OnPropertyChanged("RegisterTimeIndex"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Register SubIndex", Order = 4, AutoGenerateField = true)]
        public String RegisterTimeSubIndex
        {
            get { return _sVariableTimeSubIndex; }
            set { _sVariableTimeSubIndex = value; OnPropertyChanged("RegisterTimeSubIndex"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "While", Order = 5, AutoGenerateField = true)]
        public EWaitFunctionCondition Condition
        { 
            get { return _waitCondition; }
            set { _waitCondition = value; OnPropertyChanged("Condition"); OnPropertyChanged("Description"); SetFieldsVisibilityByCondition(value); 
                // TargetReached, SetPointAck and IndexPulse caption the field "Until", every other
                // condition "While"; the caption is written into the type-wide DisplayAttribute.
                if (value == EWaitFunctionCondition.IndexPulse || value == EWaitFunctionCondition.SetPointAck || value == EWaitFunctionCondition.TargetReached) {SetFieldName("Condition", "Until");} else {SetFieldName("Condition", "While");}
                // Regenerates so Size follows the condition, e.g. TargetReached gives 3.
                getMacroCode(); }
        }

        [Display(Name = "", Order = 6, AutoGenerateField = true)]
        public EWaitFunctionAnalogInput AnalogInput
        {
            get { return _analogInput; }
            // AnalogInput, DigitalInput, ConditionValue, ConditionInput, ConstantValue and the
            // value-register fields neither regenerate code nor raise Description; their values
            // are picked up on the next getMacroCode call.
            set { _analogInput = value; OnPropertyChanged("AnalogInput");}
        }

        [Display(Name = "", Order = 7, AutoGenerateField = true)]
        public EWaitFunctionDigitalInput DigitalInput
        {
            get { return _digitalInput; }
            set { _digitalInput = value; OnPropertyChanged("DigitalInput");}
        }
        [Display(Name = "Register Index", Order = 8, AutoGenerateField = true)]
        public String RegisterConditionIndex
        {
            get { return _sRegisterCondIndex; }
            set { _sRegisterCondIndex = value; OnPropertyChanged("RegisterConditionIndex"); OnPropertyChanged("Description"); }
        }
        
        [Display(Name = "Register SubIndex", Order = 9, AutoGenerateField = true)]
        public String RegisterConditionSubIndex
        {
            get { return _sRegisterCondSubIndex; }
            set { _sRegisterCondSubIndex = value; OnPropertyChanged("RegisterConditionSubIndex"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Is", Order = 10, AutoGenerateField = true)]
        public EWaitFunctionConditionValue ConditionValue
        {
            get { return _conditionValue; }
            set { _conditionValue = value; OnPropertyChanged("ConditionValue");
                // Equal and Unequal caption the threshold field "To", Higher and Lower "Than"; the
                // attribute starts as "Than".
                if (value == EWaitFunctionConditionValue.Equal || value == EWaitFunctionConditionValue.Unequal) { SetFieldName("Threshold", "To"); } else { SetFieldName("Threshold", "Than");} }
        }

        [Display(Name = "Is", Order = 11, AutoGenerateField = true)]
        public EWaitFunctionConditionDigitalOutput ConditionInput
        {
            get { return _conditionDigitalOutput; }
            set { _conditionDigitalOutput = value; OnPropertyChanged("ConditionInput"); }
        }

        [Display(Name = "Than", Order = 12, AutoGenerateField = true)]
        public EWaitFunctionThreshold Threshold
        {
            get { return _threshold; }
            // Re-running the threshold visibility step is the last link of the chain, where the
            // delegate fires.
            set { _threshold = value; OnPropertyChanged("Threshold");  SetFieldsVisibilityByThreshold(value); }
        }

        /// <summary>
        /// Starts hidden; SetFieldsVisibilityByThreshold shows it only when thresholds are visible
        /// and Threshold is Constant.
        /// </summary>
        [Display(Name = "Constant Value", Order = 13, AutoGenerateField = false)]
        public String ConstantValue
        {
            get { return _sConstantValue; }
            set { _sConstantValue = value; OnPropertyChanged("ConstantValue"); }
        }

        [Display(Name = "Register Index", Order = 14, AutoGenerateField = false)]
        public String RegisterValueIndex
        {
            get { return _sVariableValueIndex; }
            set { _sVariableValueIndex = value; OnPropertyChanged("RegisterValueIndex"); }
        }

        [Display(Name = "Register SubIndex", Order = 15, AutoGenerateField = false)]
        public String RegisterValueSubIndex
        {
            get { return _sVariableValueSubIndex; }
            set { _sVariableValueSubIndex = value; OnPropertyChanged("RegisterValueSubIndex"); }
        }

        /// <summary>
        /// Rebuilds the macro from the current fields and recounts Size. Every entry passes
        /// "0x2c05" and "0x03" as its first two fields, and its value is a 64-bit word whose upper
        /// bytes are a fixed pattern per operation and whose low bits carry the operand. Throws if
        /// a referenced register is not found by the controller.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            int val;
            long instruction;
            ulong instructionU;

            DataTransformer dt = new DataTransformer();
            EmclMacro macro = new EmclMacro();
            // Reset first, because each branch below adds the number of instructions it emits.
            Size = 0;
            macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));
            if (_waitType == EWaitFunctionType.Timer)
            {
                //Wait Specific Time Event
                val = dt.getNumericValue32(_sTime);
                // The value's low 32 bits fill the lower half; e.g. if Time parses to 100 the word
                // is 0x0D2C024000000064. Casting through uint zero-extends, so a negative value
                // cannot set bits above bit 31.
                instruction = (long) (0x0D2C024000000000UL | ((uint) val & 0xffffffff));
                // ToString writes the word as decimal digits, whereas the conditional branches
                // pass hex literals.
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Wait Specific Time"));
                Size += 1;
            }
            

            if (_waitType == EWaitFunctionType.RegisterTimer)
            {
                //Wait Register Time Event
                ulong val_subin = dt.getNumericValueU32(_sVariableTimeIndex);
                ulong val_subsubin = dt.getNumericValueU32(_sVariableTimeSubIndex);
                // Only a presence check: the object itself is not used, but a null result aborts
                // generation.
                MCObject val_object = _myMC.getObjectByIndex(_sVariableTimeIndex, _sVariableTimeSubIndex);
                if (val_object == null) { throw new Exception();}
                // Subindex goes to bits 16 and up, index to the low bits; e.g. 0x6041 sub 0x02
                // gives 0x172C024000026041. A zero subindex needs no shift.
                if (val_subsubin != 0)
                {
                    val_subsubin <<= 16;
                }
                instructionU = 0x172C024000000000UL | val_subsubin | val_subin;
                macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Wait Register Time Value"));
                Size += 1;            
            }

            if (_waitType == EWaitFunctionType.Conditional)
            {
                if (_waitCondition == EWaitFunctionCondition.TargetReached)
                {
                    // Fixed three-instruction sequence: load, test, loop. The loop's low word
                    // 0xFFFFFFFE is -2, the same value the general branch below computes for a
                    // load followed by one comparison.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Write StatusWord to Acc"));
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000A", "Check if Target Reached"));
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFE", "Loop until Target Reached"));
                    Size += 3;
                }
                else if (_waitCondition == EWaitFunctionCondition.SetPointAck)
                {
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Write StatusWord to Acc"));
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000C", "Check if Set Acknowledge"));
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFE", "Loop until Set Acknowledge"));
                    Size += 3;
                }
                else if (_waitCondition == EWaitFunctionCondition.IndexPulse)
                {
                    // IndexPulse is a single fixed instruction with no loop, so Size grows by 1.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xE2C024000000000", "Wait Register Time Value"));
                    Size += 1;
                }
                else if (_waitCondition == EWaitFunctionCondition.DigitalInput)
                {
                    // The input enum's numeric value becomes the low 32-bit operand; On and Off
                    // differ only in the top byte, 0x09 versus 0x08.
                    if (_conditionDigitalOutput == EWaitFunctionConditionDigitalOutput.On)
                    {
                        val = (Convert.ToInt32(_digitalInput));
                        instruction = (long)(0x092C024000000000UL | ((uint)val & 0xffffffff));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if Set Digital input is On"));
                    }
                    if (_conditionDigitalOutput == EWaitFunctionConditionDigitalOutput.Off)
                    {
                        val = (Convert.ToInt32(_digitalInput));
                        instruction = (long)(0x082C024000000000UL | ((uint)val & 0xffffffff));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if Set Digital input is Off"));
                    }
                    
                    // Loop operand 0xFFFFFFFF is -1, matching a body of one test instruction. Size
                    // counts the test and the loop, so 2.
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFFF", "Loop until Digital Input On"));
                    Size += 2;
                }
                else
                {
                    // Counts emitted instructions as a negative number so the closing loop can
                    // carry it; the load and the comparison each subtract 1, giving -2 for a load
                    // plus comparison.
                    short loopSizeOffset = 0;
                    if (_waitCondition == EWaitFunctionCondition.ActualPosition)
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006064", "Acc = Actual Position"));
                        Size += 1;
                        loopSizeOffset--;
                    }
                    if (_waitCondition == EWaitFunctionCondition.ActualVelocity)
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C01400000606C", "Acc = Actual Velocity"));
                        Size += 1;
                        loopSizeOffset--;
                    }
                    if (_waitCondition == EWaitFunctionCondition.ActualForce)
                    {
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006077", "Acc = Actual Force"));
                        Size += 1;
                        loopSizeOffset--;
                    }
                    if (_waitCondition == EWaitFunctionCondition.AnalogInput)
                    {
                        // The input's enum value is shifted to bits 16 and up and ORed into the
                        // load; e.g. an enum value of 1 gives 0x162C014000012A03.
                        val = (Convert.ToInt32(_analogInput) << 16);
                        instruction = (long)(0x162C014000002A03UL | ((uint)val & 0xffffffff));
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Acc = Analog Input " + EIfFunctionAnalogInput.AN1));
                        Size += 1;
                        loopSizeOffset--;
                    }
                    if (_waitCondition == EWaitFunctionCondition.Register)
                    {
                        ulong val_subin = dt.getNumericValueU32(_sRegisterCondIndex);
                        ulong val_subsubin = dt.getNumericValueU32(_sRegisterCondSubIndex);
                        MCObject val_object = _myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex);
                        if (val_object == null) { throw new Exception(); }
                        // The operand uses the U64 parses, subindex at bit 16 and index in the low
                        // bits; e.g. 0x2000 sub 0x01 gives 0x162C014000012000.
                        val_subsubin = dt.getNumericValueU64(_sRegisterCondSubIndex) << 16;
                        val_subin = dt.getNumericValueU64(_sRegisterCondIndex);
                        instructionU = 0x162C014000000000UL | val_subsubin | val_subin;
                        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Acc = Variable If"));
                        Size += 1;
                        loopSizeOffset--;
                    }
                    // Equal, Unequal, Higher and Lower pick top byte 0x06, 0x07, 0x05 or 0x04 for
                    // a constant, or 0x15, 0x16, 0x14 or 0x13 for a register, with the constant or
                    // register address filling the operand as above.
                    if (_conditionValue == EWaitFunctionConditionValue.Equal)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            //If ConstValueEqualtoACC
                            val = dt.getNumericValue32(_sConstantValue);
                            // e.g. a constant that parses to -5 becomes 0x062C0240FFFFFFFB.
                            instruction = (long)(0x062C024000000000UL | ((uint)val & 0xffffffff));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            //If Variable Value equal to ACC
                            ulong val_subin = dt.getNumericValueU32(_sVariableValueIndex);
                            ulong val_subsubin = dt.getNumericValueU32(_sVariableValueSubIndex);
                            // Register thresholds are validated like register conditions; an
                            // unknown pair throws before the comparison is added, though earlier
                            // entries are already in the local macro.
                            MCObject val_object = _myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex);
                            if (val_object == null) { throw new Exception(); }
                            val_subsubin = dt.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            val_subin = dt.getNumericValueU64(_sVariableValueIndex);
                            instructionU = 0x152C024000000000UL | val_subsubin | val_subin;
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Check if equal to Register Value"));
                        }
                    }
                    if (_conditionValue == EWaitFunctionConditionValue.Unequal)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            //If ConstValueNotEqualtoACC
                            val = dt.getNumericValue32(_sConstantValue);
                            instruction = (long)(0x072C024000000000UL | ((uint)val & 0xffffffff));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            //If Variable Value Not Equal to ACC
                            ulong val_subin = dt.getNumericValueU32(_sVariableValueIndex);
                            ulong val_subsubin = dt.getNumericValueU32(_sVariableValueSubIndex);
                            MCObject val_object = _myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex);
                            if (val_object == null) { throw new Exception(); }
                            val_subsubin = dt.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            val_subin = dt.getNumericValueU64(_sVariableValueIndex );
                            instructionU = 0x162C024000000000UL | val_subsubin | val_subin;
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Check if equal to Register Value"));
                        }
                    }
                    if (_conditionValue == EWaitFunctionConditionValue.Higher)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            //If ConstValGreaterThanACC
                            val = dt.getNumericValue32(_sConstantValue);
                            instruction = (long)(0x052C024000000000UL | ((uint)val & 0xffffffff));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            //If Variable Value Greater than ACC

                            ulong val_subin = dt.getNumericValueU32(_sVariableValueIndex);
                            ulong val_subsubin = dt.getNumericValueU32(_sVariableValueSubIndex);
                            MCObject val_object = _myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex);
                            if (val_object == null) { throw new Exception(); }
                            val_subsubin = dt.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            val_subin = dt.getNumericValueU64(_sVariableValueIndex);
                            instructionU = 0x142C024000000000UL | val_subsubin | val_subin;
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Check if equal to Register Value"));
                        }
                    }
                    if (_conditionValue == EWaitFunctionConditionValue.Lower)
                    {
                        if (_threshold == EWaitFunctionThreshold.Constant)
                        {
                            //If ConstValLowerThanACC
                            val = dt.getNumericValue32(_sConstantValue);
                            instruction = (long)(0x042C024000000000UL | ((uint)val & 0xffffffff));
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Check if equal to Constant"));
                        }
                        else
                        {
                            //If Variable Value Lower Than ACC
                            ulong val_subin = dt.getNumericValueU32(_sVariableValueIndex);
                            ulong val_subsubin = dt.getNumericValueU32(_sVariableValueSubIndex);
                            MCObject val_object = _myMC.getObjectByIndex(_sVariableValueIndex, _sVariableValueSubIndex);
                            if (val_object == null) { throw new Exception(); }
                            val_subsubin = dt.getNumericValueU64(_sVariableValueSubIndex) << 16;
                            val_subin = dt.getNumericValueU64(_sVariableValueIndex );
                            instructionU = 0x132C024000000000UL | val_subsubin | val_subin;
                            macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instructionU.ToString(), "Check if equal to Register Value"));
                        }
                    }
                    
                    // The comparison is counted here, outside the four branches, together with its
                    // offset step.
                    Size += 1;
                    loopSizeOffset--;

                    //Add Loop Instruction
                    val = Convert.ToInt32(loopSizeOffset);
                    // Worked example: ActualPosition with a constant threshold gives offset -2, so
                    // the loop word is 0x062C0440FFFFFFFE and Size ends at 3.
                    instruction = (long)(0x062C044000000000UL | ((uint)val & 0xffffffff));
                    macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", instruction.ToString(), "Loop until Condition"));
                    Size += 1;
                }
            }

            // Callers in this class discard the macro and rely only on the Size side effect.
            return macro;
        }

        public void RefreshFieldsVisibility()
        {
            // Assigning WaitType to itself re-runs the setter, reapplying this instance's
            // visibility and captions to the shared attributes, regenerating code and invoking the
            // delegate if active.
            WaitType = WaitType;
        }

        private String GetDescription()
        {
            String sDesc = "";
            // A type outside the three cases yields an empty string.
            switch(_waitType)
            {
                case EWaitFunctionType.Timer:
                    sDesc += "Time (ms): " + _sTime;
                    break;
                case EWaitFunctionType.RegisterTimer:
                    sDesc += "Register Value: " + _sVariableTimeIndex + " sub " + _sVariableTimeSubIndex;
                    break;
                case EWaitFunctionType.Conditional:
                    // Shows the condition's enum name, e.g. "Conditional: TargetReached".
                    sDesc += "Conditional: " + _waitCondition;
                    break;
            }
            return sDesc;
        }

        private void SetFieldName(String sPropertyName, String sNameValue)
        {
            // The DisplayAttribute is taken from the type's property descriptors, not from this
            // instance, so a new caption applies to every WaitFunction until another instance sets
            // it again.
            var descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];
            var DisplayAttr = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            if (DisplayAttr.Name != sNameValue)
            {
                DisplayAttr.Name = sNameValue;
            }   
        }
        private void SetFieldVisible(String sPropertyName, bool bVisible)
        {
            // Same mechanism as SetFieldName, toggling AutoGenerateField, which the editor checks
            // to decide whether to generate a field for the property.
            var descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];
            var DisplayAttr = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            if (DisplayAttr.AutoGenerateField != bVisible)
            {
                DisplayAttr.AutoGenerateField = bVisible;
            }
        }


        /// <summary>
        /// First link of the visibility chain: Time shows only for Timer, the register time pair
        /// only for RegisterTimer, and Condition only for Conditional.
        /// </summary>
        private void SetFieldsVisibilityByWaitType(EWaitFunctionType waitType)
        {
            bool bTime = false;
            bool bVariableTime = false;
            switch (waitType)
            {
                case EWaitFunctionType.Timer:
                    bTime = true;
                    bVariableTime = false;
                    _bConditionVisible = false;
                    // Timer and RegisterTimer also clear _bThresholdVisible, while Conditional
                    // leaves it for the condition step to set.
                    _bThresholdVisible = false;
                    break;
                case EWaitFunctionType.RegisterTimer:
                    bTime = false;
                    bVariableTime = true;
                    _bConditionVisible = false;
                    _bThresholdVisible = false;
                    break;
                case EWaitFunctionType.Conditional:
                    bTime = false;
                    bVariableTime = false;
                    _bConditionVisible = true;
                    break;
            }
            SetFieldVisible("Time", bTime);
            SetFieldVisible("RegisterTimeIndex", bVariableTime);
            SetFieldVisible("RegisterTimeSubIndex", bVariableTime);
            SetFieldVisible("Condition", _bConditionVisible);
            // The self-assignment moves the chain on to the condition step with the new
            // _bConditionVisible; the Condition setter also regenerates code.
            Condition = _waitCondition;
        }

        private void SetFieldsVisibilityByCondition(EWaitFunctionCondition condition)
        {
            bool bAnalog = false;
            bool bDigital = false;
            bool bRegister = false;
            bool bCondValue = false;
            bool bDigitalOut = false;
            // When conditions are hidden, every local flag stays false, so all condition fields
            // are hidden; _bThresholdVisible keeps its previous value, which the wait-type step
            // has already cleared for Timer and RegisterTimer.
            if (_bConditionVisible)
            {
                switch (condition)
                {
                    case EWaitFunctionCondition.TargetReached:
                    case EWaitFunctionCondition.SetPointAck:
                    case EWaitFunctionCondition.IndexPulse:
                        bAnalog = false;
                        bDigital = false;
                        bRegister = false;
                        bCondValue = false;
                        bDigitalOut = false;
                        _bThresholdVisible = false;
                        break;
                    // DigitalInput shows the input picker and the On/Off choice but no comparison
                    // or threshold fields.
                    case EWaitFunctionCondition.DigitalInput:
                        bAnalog = false;
                        bDigital = true;
                        bRegister = false;
                        bCondValue = false;
                        bDigitalOut = true;
                        _bThresholdVisible = false;
                        break;
                    case EWaitFunctionCondition.AnalogInput:
                        bAnalog = true;
                        bDigital = false;
                        bRegister = false;
                        bCondValue = true;
                        bDigitalOut = false;
                        _bThresholdVisible = true;
                        break;
                    case EWaitFunctionCondition.ActualPosition:
                    case EWaitFunctionCondition.ActualVelocity:
                    case EWaitFunctionCondition.ActualForce:
                        bAnalog = false;
                        bDigital = false;
                        bRegister = false;
                        bCondValue = true;
                        bDigitalOut = false;
                        _bThresholdVisible = true;
                        break;
                    // Register shows the condition index/subindex pair, the comparison and the
                    // threshold; the analog and position-style cases show the comparison and
                    // threshold without the register pair.
                    case EWaitFunctionCondition.Register:
                        bAnalog = false;
                        bDigital = false;
                        bRegister = true;
                        bCondValue = true;
                        bDigitalOut = false;
                        _bThresholdVisible = true;
                        break;
                }

               
            }
            SetFieldVisible("AnalogInput", bAnalog);
            SetFieldVisible("DigitalInput", bDigital);
            SetFieldVisible("RegisterConditionIndex", bRegister);
            SetFieldVisible("RegisterConditionSubIndex", bRegister);
            SetFieldVisible("ConditionValue", bCondValue);
            SetFieldVisible("ConditionInput", bDigitalOut);
            SetFieldVisible("Threshold", _bThresholdVisible);
            // Self-assignment runs the threshold step, the last link of the chain.
            Threshold = _threshold;
        }

        private void SetFieldsVisibilityByThreshold(EWaitFunctionThreshold threshold)
        {
            bool bConstant = false;
            bool bRegister = false;
            // Constant and register value fields show only when thresholds are visible, so hiding
            // thresholds hides both.
            if (_bThresholdVisible)
            {
                switch (threshold)
                {
                    case EWaitFunctionThreshold.Constant:
                        bConstant = true;
                        bRegister = false;
                        break;
                    case EWaitFunctionThreshold.Register:
                        bConstant = false;
                        bRegister = true;
                        break;
                }
            }
            SetFieldVisible("ConstantValue", bConstant);
            SetFieldVisible("RegisterValueSubIndex", bRegister);
            SetFieldVisible("RegisterValueIndex", bRegister);
            // The only place in this class where the delegate is invoked; constructors suppress it
            // by clearing _bDelegateActive.
            if (_bDelegateActive) { Delegate.Invoke(); }
        }

    }
    
}

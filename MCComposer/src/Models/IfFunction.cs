/*
 * Models one If step of a macro composer. Its properties hold the condition, the comparison and
 * the Then/Else actions that a user edits in a property grid. getMacroCode turns them into an
 * EmclMacro whose instruction values are 64-bit words, each built by ORing or adding an operand
 * onto a fixed opcode. Setting Condition, Threshold, ActionThen, ActionElse or a jump type
 * rewrites the Display attributes of other properties to show or hide them, and the helpers for
 * threshold, actions and jump types then call the Delegate callback while _bDelegateActive is
 * true. The Condition setter also rebuilds the macro, which stores its instruction count in Size,
 * so Size follows every condition change. Register operands are looked up on the MotionController
 * before they are encoded, and a missing object or an unhandled comparison throws.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// Change notifications go through ViewModelBase's OnPropertyChanged. The Display attributes on
    /// the properties below set each grid caption and its Order, and their AutoGenerateField flags
    /// are switched at run time by SetFieldVisible to show or hide fields.
    /// </summary>
    public class IfFunction : ViewModelBase, IComposerFunction
    {
        //Global Variables
        const Int64 i64Operator = 0xFFFFFFFF;

        /// <summary>
        /// Called by the visibility helpers after they change which fields are shown. It is invoked
        /// without a null check, so it must be set whenever _bDelegateActive is true.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        /// <summary>
        /// Instruction count of the last generated macro, not counting its leading comment-only
        /// entry. It is written by getMacroCode each time the macro is rebuilt.
        /// </summary>
        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;
        /// <summary>
        /// Drives both which grid fields are shown and which instruction block getMacroCode emits
        /// for the test.
        /// </summary>
        private EIfFunctionCondition _condition;
        private EIfFunctionAnalogInput _condAnalogInput;
        private EIfFunctionDigitalInput _condDigitalInput;
        /// <summary>
        /// Register operand of the Register condition, kept as text. _dt parses it, and the index
        /// ends up in the low 16 bits of the accumulator-load word while the subindex lands in the
        /// bits above them.
        /// </summary>
        private string _sRegisterIfIndex;
        private string _sRegisterIfSubIndex;
        /// <summary>
        /// Comparison used by the numeric conditions. Its setter also renames the Threshold
        /// caption.
        /// </summary>
        private EIfFunctionConditionValue _conditionValue;
        private EIfFunctionConditionDigitalInput _conditionDigitalInput;
        /// <summary>
        /// Motor state tested by the MotorStatus condition. Its setter also picks a matching
        /// ActionMotorThen.
        /// </summary>
        private EIfFunctionMotorOptions _conditionMotor;
        /// <summary>
        /// Chooses whether a comparison reads its operand from ConstantCondition or from the
        /// RegisterCondition index/subindex pair.
        /// </summary>
        private EIFFunctionThreshold _threshold;
        private string _sConstantCond;
        private string _sRegisterCondIndex;
        private string _sRegisterCondSubIndex;
        private EIfFunctionAction _actionThen;
        /// <summary>
        /// Parsed as a signed 32-bit number when ActionThen is MacroCall or MacroJump, and ignored
        /// for the other actions.
        /// </summary>
        private string _sMacroNumberThen;
        private EIfFunctionAction _actionElse;
        private string _sMacroNumberElse;
        private EIfFunctionMotorActions _actionMotorThen;
        private EIFFunctionJumpType _thenJumpType;
        private string _sThenLabelName;
        /// <summary>
        /// Shown and edited in the grid but never read by getMacroCode. Jump targets reach the
        /// encoder only through the parameters of its two-argument overload.
        /// </summary>
        private uint _u32ThenInstructionNumber;
        private EIFFunctionJumpType _elseJumpType;
        private string _sElseLabelName;
        private uint _u32ElseInstructionNumber;
        /// <summary>
        /// Set by SetFieldsVisibilityByCondition for the conditions that compare against a value.
        /// While it is false, SetFieldsVisibilityByThreshold hides both threshold inputs whatever
        /// Threshold holds.
        /// </summary>
        private bool _bThresholdVisible;
        /// <summary>
        /// Gates every Delegate call made by the visibility helpers. The constructors keep it false
        /// while they assign fields in bulk, so those assignments do not report back to the owner.
        /// </summary>
        private bool _bDelegateActive;
        /// <summary>
        /// Controller whose object table is used to check register index/subindex pairs before they
        /// are encoded. It is used without a null check, so a Register condition or a register
        /// threshold needs it set.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Parses the string-typed numeric fields, such as register indices, the constant and the
        /// macro numbers, into integers.
        /// </summary>
        private DataTransformer _dt;

        //Constructor
        public IfFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            // _bThresholdVisible starts false, so the Threshold assignment further down hides both
            // threshold inputs until the Condition setter recomputes visibility.
            _bThresholdVisible = false;
            _myMC = mc;
            _dt = new DataTransformer();
            Active = true;
            Label = "";
            // With the gate closed, the default assignments below update field visibility through
            // their setters without calling the Delegate.
            _bDelegateActive = false;
            // The register fields start with text, so switching to a register condition or a
            // register threshold already has values for _dt to parse.
            RegisterIfIndex = "0x6040";
            RegisterIfSubIndex = "0x00";
            ConstantCondition = "0";
            RegisterConditionIndex = "0x6040";
            RegisterConditionSubIndex = "0x00";
            MacroNumberThen = "0";
            MacroNumberElse = "0";
            AnalogInput = EIfFunctionAnalogInput.AN1;
            DigitalInput = EIfFunctionDigitalInput.GPI1;
            ConditionValue = EIfFunctionConditionValue.Equal;
            ConditionDigitalInput = EIfFunctionConditionDigitalInput.On;
            // The ConditionMotor setter overwrites ActionMotorThen. Off already selects MotorOn,
            // and the next line assigns MotorOn again.
            ConditionMotor = EIfFunctionMotorOptions.Off;
            // Because _bThresholdVisible is still false at this point, this assignment hides both
            // ConstantCondition and the register threshold fields.
            Threshold = EIFFunctionThreshold.Constant;
            ActionThen = EIfFunctionAction.MacroCall;
            ActionElse = EIfFunctionAction.MacroContinue;
            ActionMotorThen = EIfFunctionMotorActions.MotorOn;
            ThenJumpType = EIFFunctionJumpType.Instruction;
            ThenLabelName = "";
            ThenInstructionNumber = 0;
            ElseJumpType = EIFFunctionJumpType.Instruction;
            ElseLabelName = "";
            ElseInstructionNumber = 0;
            // The gate opens before Condition is assigned. The full visibility pass run by the
            // Condition setter therefore reaches the Delegate, and the setter also builds the
            // default macro and fills Size.
            _bDelegateActive = true;
            Condition = EIfFunctionCondition.TargetReached;
            // Rebuilds the TargetReached macro. The returned macro is discarded; the call only
            // refreshes Size.
            getMacroCode();
        }
        /// <summary>
        /// Copy constructor. Every member is read through an "as IfFunction" cast, so a source of
        /// any other type, or null, produces a NullReferenceException that is wrapped by the catch
        /// below.
        /// </summary>
        public IfFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = (origin_func as IfFunction).SelectedController;
                _dt = new DataTransformer();
                this.Active = (origin_func as IfFunction).Active;
                // The copy keeps a reference to the same callback, so both objects invoke one
                // Delegate.
                this.Delegate = (origin_func as IfFunction).Delegate;

                this.Comment = (origin_func as IfFunction).Comment;
                this.Label = (origin_func as IfFunction).Label;
                // Size is copied here but is overwritten when Condition is assigned below, because
                // its setter rebuilds the macro.
                this.Size = (origin_func as IfFunction).Size;
                // Notifications stay off while fields are copied, so the visibility side effects
                // of the setters below never reach the Delegate.
                _bDelegateActive = false;
                this.RegisterIfIndex = (origin_func as IfFunction).RegisterIfIndex;
                this.RegisterIfSubIndex = (origin_func as IfFunction).RegisterIfSubIndex;
                this.ConstantCondition = (origin_func as IfFunction).ConstantCondition;
                this.RegisterConditionIndex = (origin_func as IfFunction).RegisterConditionIndex;
                this.RegisterConditionSubIndex = (origin_func as IfFunction).RegisterConditionSubIndex;
                this.MacroNumberThen = (origin_func as IfFunction).MacroNumberThen;
                this.MacroNumberElse = (origin_func as IfFunction).MacroNumberElse;
                // Assigning Condition runs the visibility pass and the macro build. The
                // assignments after it then adjust visibility for their own fields through their
                // setters.
                this.Condition = (origin_func as IfFunction).Condition;
                this.AnalogInput = (origin_func as IfFunction).AnalogInput;
                this.DigitalInput = (origin_func as IfFunction).DigitalInput;
                this.ConditionValue = (origin_func as IfFunction).ConditionValue;
                this.ConditionDigitalInput = (origin_func as IfFunction).ConditionDigitalInput;
                // ConditionMotor is copied before ActionMotorThen because its setter overwrites
                // ActionMotorThen. The later copy restores the source's motor action.
                this.ConditionMotor = (origin_func as IfFunction).ConditionMotor;
                this.Threshold = (origin_func as IfFunction).Threshold;
                this.ActionThen = (origin_func as IfFunction).ActionThen;
                this.ActionElse = (origin_func as IfFunction).ActionElse;
                this.ActionMotorThen = (origin_func as IfFunction).ActionMotorThen;
                this.ThenJumpType = (origin_func as IfFunction).ThenJumpType;
                this.ThenLabelName = (origin_func as IfFunction).ThenLabelName;
                this.ThenInstructionNumber = (origin_func as IfFunction).ThenInstructionNumber;
                this.ElseJumpType = (origin_func as IfFunction).ElseJumpType;
                this.ElseLabelName = (origin_func as IfFunction).ElseLabelName;
                this.ElseInstructionNumber = (origin_func as IfFunction).ElseInstructionNumber;
                // Notifications resume only once copying has finished, so constructing the copy
                // makes no Delegate call.
                _bDelegateActive = true;
            }
            catch(Exception ex)
            {
                // Any failure, including a source that is not an IfFunction, is raised as this
                // exception with the original one as its InnerException.
                throw new Exception("Unable to create function by copy", ex);
            }
        }
        //Global properties and methods
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
        }
        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set
            {
                _bIsActive = value;
                OnPropertyChanged("Active");
            }
        }
        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
        }
        [Display(AutoGenerateField = false)]
        public string Name
        {
            get { return "If Function"; }
        }
        [Display(AutoGenerateField = false)]
        public string Description
        {
            // Derived from Condition, which is why the Condition setter also raises a change for
            // Description. For example, TargetReached gives "Condition: TargetReached".
            get { return "Condition: " + Condition.ToString(); }
        }
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.If; }
        }
        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Falls back to the enum member name when the member carries no
                // DescriptionAttribute.
                string returnValue = Type.ToString();
                // Reflection looks up the field of the EFunctionType enum whose name matches Type
                // and reads the DescriptionAttribute on it. The first attribute's text replaces
                // the name when one exists.
                System.Reflection.FieldInfo fi = Type.GetType().GetField(Type.ToString());
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                    returnValue = attributes[0].Description;
                return returnValue;
            }
        }
        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get
            {
                return _u16Instruction;
            }
            set
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }
        [Display(AutoGenerateField = false)]
        public string Label
        {
            get { return _sLabel; }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }
        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get
            {
                return _u16Size;
            }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }
        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }
        //Properties visible on the PropertyGrid
        [Display(Name = "If", Order = 1, AutoGenerateField = true)]
        public EIfFunctionCondition Condition
        {
            get { return _condition; }
            set
            {
                // Order of steps: the field is stored, listeners are told that Condition and the
                // derived Description changed, the grid fields are shown or hidden, and the macro
                // is rebuilt so Size matches. getMacroCode can throw from here, for example for a
                // Register condition whose index is not found on the controller.
                _condition = value;
                OnPropertyChanged("Condition");
                OnPropertyChanged("Description");
                // Has to run before getMacroCode only for the grid. Generation itself reads
                // fields, not visibility.
                SetFieldsVisibilityByCondition(value);
                getMacroCode();
            }
        }
        [Display(Name = "Analog Input", Order = 2, AutoGenerateField = true)]
        public EIfFunctionAnalogInput AnalogInput
        {
            get { return _condAnalogInput; }
            set
            {
                _condAnalogInput = value;
                OnPropertyChanged("AnalogInput");
            }
        }
        [Display(Name = "Digital Input", Order = 3, AutoGenerateField = true)]
        public EIfFunctionDigitalInput DigitalInput
        {
            get { return _condDigitalInput; }
            set
            {
                _condDigitalInput = value;
                OnPropertyChanged("DigitalInput");
            }
        }
        [Display(Name = "Register Index", Order = 4, AutoGenerateField = true)]
        public string RegisterIfIndex
        {
            get { return _sRegisterIfIndex; }
            set
            {
                _sRegisterIfIndex = value;
                OnPropertyChanged("RegisterIfIndex");
            }
        }
        [Display(Name = "Register SubIndex", Order = 5, AutoGenerateField = true)]
        public string RegisterIfSubIndex
        {
            get { return _sRegisterIfSubIndex; }
            set
            {
                _sRegisterIfSubIndex = value;
                OnPropertyChanged("RegisterIfSubIndex");
            }
        }
        [Display(Name = "Is", Order = 6, AutoGenerateField = true)]
        public EIfFunctionConditionValue ConditionValue
        {
            get { return _conditionValue; }
            set
            {
                _conditionValue = value;
                OnPropertyChanged("ConditionValue");
                // Only the grid caption of Threshold changes: Equal and Unequal give "To", and any
                // other value, such as Higher or Lower, gives "Than". The caption is stored on the
                // shared DisplayAttribute.
                if (value == EIfFunctionConditionValue.Equal ||
                    value == EIfFunctionConditionValue.Unequal)
                {
                    SetFieldName("Threshold", "To");
                }else{
                    SetFieldName("Threshold", "Than");
                }
            }
        }
        [Display(Name = "Is", Order = 7, AutoGenerateField = true)]
        public EIfFunctionConditionDigitalInput ConditionDigitalInput
        {
            get { return _conditionDigitalInput; }
            set
            {
                _conditionDigitalInput = value;
                OnPropertyChanged("ConditionDigitalInput");
            }
        }
        [Display(Name = "Is", Order = 8, AutoGenerateField = true)]
        public EIfFunctionMotorOptions ConditionMotor
        {
            get { return _conditionMotor; }
            set
            {
                _conditionMotor = value;
                OnPropertyChanged("ConditionMotor");
                // Chooses the action that suits the tested state: a motor that is On gets
                // MotorOff, Off gets MotorOn and Error gets ResetError. Any other value leaves
                // ActionMotorThen unchanged. A user can still pick another action afterwards.
                switch (value)
                {
                    case EIfFunctionMotorOptions.On:
                        this.ActionMotorThen = EIfFunctionMotorActions.MotorOff;
                        break;
                    case EIfFunctionMotorOptions.Off:
                        this.ActionMotorThen = EIfFunctionMotorActions.MotorOn;
                        break;
                    case EIfFunctionMotorOptions.Error:
                        this.ActionMotorThen = EIfFunctionMotorActions.ResetError;
                        break;
                }
            }
        }
        [Display(Name = "Than", Order = 9, AutoGenerateField = true)]
        public EIFFunctionThreshold Threshold
        {
            get { return _threshold; }
            set
            {
                _threshold = value;
                OnPropertyChanged("Threshold");
                // The result depends on _bThresholdVisible from the last condition pass. The
                // helper also calls the Delegate when the gate is open.
                SetFieldsVisibilityByThreshold(value);
            }
        }
        [Display(Name = "Constant Value", Order = 10, AutoGenerateField = true)]
        public string ConstantCondition
        {
            // Parsed by _dt as a signed 32-bit value, of which only the low 32 bits enter the
            // compare instruction.
            get { return _sConstantCond; }
            set
            {
                _sConstantCond = value;
                OnPropertyChanged("ConstantCondition");
            }
        }
        [Display(Name = "Register Index", Order = 11, AutoGenerateField = true)]
        public string RegisterConditionIndex
        {
            get { return _sRegisterCondIndex; }
            set
            {
                _sRegisterCondIndex = value;
                OnPropertyChanged("RegisterConditionIndex");
            }
        }
        [Display(Name = "Register SubIndex", Order = 12, AutoGenerateField = true)]
        public string RegisterConditionSubIndex
        {
            get { return _sRegisterCondSubIndex; }
            set
            {
                _sRegisterCondSubIndex = value;
                OnPropertyChanged("RegisterConditionSubIndex");
            }
        }

        [Display(Name = "Then", Order = 13, AutoGenerateField = true)]
        public EIfFunctionAction ActionThen
        {
            get { return _actionThen; }
            set
            {
                _actionThen = value;
                // Visibility is updated before the change notification is raised. The pass runs
                // even under MotorStatus, where getMacroCode ignores ActionThen.
                SetFieldsVisibilityByActionThen(value);
                OnPropertyChanged("ActionThen");
            }
        }
        [Display(Name = "Then", Order = 14, AutoGenerateField = true)]
        public EIfFunctionMotorActions ActionMotorThen
        {
            get { return _actionMotorThen; }
            set
            {
                // Read only when Condition is MotorStatus. There it replaces ActionThen as the
                // source of the Then block.
                _actionMotorThen = value;
                OnPropertyChanged("ActionMotorThen");
            }
        }
        [Display(Name = "Macro Number", Order = 15, AutoGenerateField = true)]
        public string MacroNumberThen
        {
            get { return _sMacroNumberThen; }
            set
            {
                _sMacroNumberThen = value;
                OnPropertyChanged("MacroNumberThen");
            }
        }
        [Display(Name = "To", Order = 16, AutoGenerateField = true)]
        public EIFFunctionJumpType ThenJumpType
        {
            get { return _thenJumpType; }
            set
            {
                _thenJumpType = value;
                OnPropertyChanged("ThenJumpType");
                // Switches between the instruction-number field and the label-name field for the
                // Then jump.
                SetFieldsVisibilityByJumpTypeThen(value);
            }
        }
        [Display(Name = "Instruction #", Order = 17, AutoGenerateField = true)]
        public uint ThenInstructionNumber
        {
            get { return _u32ThenInstructionNumber; }
            set
            {
                _u32ThenInstructionNumber = value;
                OnPropertyChanged("ThenInstructionNumber");
            }
        }
        [Display(Name = "Label Name", Order = 18, AutoGenerateField = true)]
        public string ThenLabelName
        {
            get { return _sThenLabelName; }
            set
            {
                _sThenLabelName = value;
                OnPropertyChanged("ThenLabelName");
            }
        }

        [Display(Name = "Else", Order = 19, AutoGenerateField = true)]
        public EIfFunctionAction ActionElse
        {
            get { return _actionElse; }
            set
            {
                _actionElse = value;
                // Updates the Else macro-number and jump fields before the change notification is
                // raised.
                SetFieldsVisibilityByActionElse(value);
                OnPropertyChanged("ActionElse");
            }
        }
        [Display(Name = "Macro Number", Order = 20, AutoGenerateField = true)]
        public string MacroNumberElse
        {
            get { return _sMacroNumberElse; }
            set
            {
                _sMacroNumberElse = value;
                OnPropertyChanged("MacroNumberElse");
            }
        }
        [Display(Name = "To", Order = 21, AutoGenerateField = true)]
        public EIFFunctionJumpType ElseJumpType
        {
            get { return _elseJumpType; }
            set
            {
                _elseJumpType = value;
                OnPropertyChanged("ElseJumpType");
                // Switches between the instruction-number field and the label-name field for the
                // Else jump.
                SetFieldsVisibilityByJumpTypeElse(value);
            }
        }
        [Display(Name = "Instruction #", Order = 22, AutoGenerateField = true)]
        public uint ElseInstructionNumber
        {
            get { return _u32ElseInstructionNumber; }
            set
            {
                _u32ElseInstructionNumber = value;
                OnPropertyChanged("ElseInstructionNumber");
            }
        }
        [Display(Name = "Label Name", Order = 23, AutoGenerateField = true)]
        public string ElseLabelName
        {
            get { return _sElseLabelName; }
            set
            {
                _sElseLabelName = value;
                OnPropertyChanged("ElseLabelName");
            }
        }


        //Methods
        public EmclMacro getMacroCode()
        {
            // Jump actions get an operand of 0 in this overload. Callers that know the absolute
            // targets use the two-argument form.
            return getMacroCode(0, 0);
        }

        /// <summary>
        /// Layout of the macro: one comment-only entry, the condition instructions, a fixed "Jump
        /// to Then" and a "Jump to Else", then the Then block, then the Else block. The Else jump
        /// and the jump that closes the Then block are created early, and their operands are
        /// assigned once the length of the block each must skip is known. Numeric operands are
        /// encoded into the value strings here, so parsing failures in _dt and missing controller
        /// objects surface from this method.
        /// </summary>
        public EmclMacro getMacroCode(uint u32ThenJumpValue, uint u32ElseJumpValue)
        {
            EmclMacro emclMacro = new EmclMacro();
            // Carries only the user's comment and has no opcode. It is excluded from Size by the
            // "- 1" at the end.
            emclMacro.Instructions.Add(new MacroInstruction("", "", "", _sComment));
            Int32 i32Temp;
            Int64 i64Temp;
            UInt64 u64Temp;
            UInt64 u64Temp2;
            UInt64 u64Temp3;
            MCObject mcObjTemp;
            MacroInstruction CMP_instruction;
            // Each condition loads a value into the accumulator and adds a test. If _condition
            // matches no case, only the two branch jumps and the action blocks follow the comment
            // entry.
            switch (_condition)
            {
                case EIfFunctionCondition.TargetReached:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xA2C02400000000A", "Check if Target Reached"));
                    break;
                case EIfFunctionCondition.SetPointAck:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xB2C02400000000C", "Check if Set Acknowledge"));
                    break;
                case EIfFunctionCondition.DigitalInput:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = Status Word"));
                    if (_conditionDigitalInput == EIfFunctionConditionDigitalInput.On)
                    {
                        // The input's enum value becomes the low 32 bits of the word. It is
                        // sign-extended to 64 bits and then masked by i64Operator, so a negative
                        // value cannot reach the opcode bits. An input whose enum value is 3 gives
                        // 0x092C024000000003, which is stored as a decimal string, unlike the "0x"
                        // strings used for the jump words.
                        i32Temp = Convert.ToInt32(_condDigitalInput);
                        i64Temp = (i64Operator & i32Temp) | 0x092C024000000000;
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if Set Digital input is " + EIfFunctionConditionDigitalInput.On.ToString())); 
                    }
                    else if (_conditionDigitalInput == EIfFunctionConditionDigitalInput.Off)
                    {
                        // Same encoding with the Off test opcode. If ConditionDigitalInput is
                        // neither On nor Off, only the status-word load is emitted for this
                        // condition.
                        i32Temp = Convert.ToInt32(_condDigitalInput);
                        i64Temp = (i64Operator & i32Temp) | 0x082C024000000000;
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if Set Digital input is " + EIfFunctionConditionDigitalInput.Off.ToString()));
                    }
                    break;
                case EIfFunctionCondition.ActualPosition:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006064", "Acc = Actual Position"));
                    // Shared comparison step for the numeric conditions. A null result means
                    // ConditionValue matched no comparison, and generation stops with a bare
                    // Exception.
                    CMP_instruction = GetInstructionByCondition2(_conditionValue, _threshold);
                    if (CMP_instruction == null)
                    {
                        throw new Exception();
                    }
                    emclMacro.Instructions.Add(CMP_instruction);

                    break;
                case EIfFunctionCondition.ActualVelocity:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C01400000606C", "Acc = Actual Velocity"));
                    
                    CMP_instruction = GetInstructionByCondition2(_conditionValue, _threshold);
                    if (CMP_instruction == null)
                    {
                        throw new Exception();
                    }
                    emclMacro.Instructions.Add(CMP_instruction);

                    break;
                case EIfFunctionCondition.ActualForce:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006077", "Acc = Actual Torque"));
                    
                    CMP_instruction = GetInstructionByCondition2(_conditionValue, _threshold);
                    if (CMP_instruction == null)
                    {
                        throw new Exception();
                    }
                    emclMacro.Instructions.Add(CMP_instruction);

                    break;
                case EIfFunctionCondition.AnalogInput:
                    // The analog input's enum value is shifted 16 bits left before it is masked
                    // and ORed into the load word. An enum value of 1 gives 0x162C014000012A03.
                    i32Temp = Convert.ToInt32(_condAnalogInput) << 16;
                    i64Temp = (i64Operator & i32Temp) | 0x162C014000002A03;
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Acc = Analog Input " + EIfFunctionAnalogInput.AN1.ToString()));
                    
                    CMP_instruction = GetInstructionByCondition2(_conditionValue, _threshold);
                    if (CMP_instruction == null)
                    {
                        throw new Exception();
                    }
                    emclMacro.Instructions.Add(CMP_instruction);

                    break;
                case EIfFunctionCondition.Register:
                    u64Temp3 = _dt.getNumericValueU32(_sRegisterIfIndex);
                    u64Temp2 = _dt.getNumericValueU32(_sRegisterIfSubIndex);
                    // Confirms that the index/subindex pair exists on the selected controller. A
                    // missing object aborts generation with a bare Exception before anything is
                    // encoded.
                    mcObjTemp = _myMC.getObjectByIndex(_sRegisterIfIndex, _sRegisterIfSubIndex);
                    if (mcObjTemp == null)
                    {
                        throw new Exception();
                    }
                    u64Temp2 = _dt.getNumericValueU64(_sRegisterIfSubIndex) << 16;
                    u64Temp3 = _dt.getNumericValueU64(_sRegisterIfIndex);
                    // The index goes into the low 16 bits and the subindex, shifted by 16, above
                    // it. If they parse to 0x6040 and 0, the word is 0x162C014000006040. The parts
                    // are ORed without masking, so an index must fit in 16 bits to keep the
                    // subindex intact.
                    u64Temp = (0x162C014000000000 | u64Temp2 | u64Temp3);
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64Temp.ToString(), "Acc = Variable If"));

                    // The register condition then uses the same comparison builder as the other
                    // numeric conditions.
                    CMP_instruction = GetInstructionByCondition2(_conditionValue, _threshold);
                    if (CMP_instruction == null)
                    {
                        throw new Exception();
                    }
                    emclMacro.Instructions.Add(CMP_instruction);

                    break;
                case EIfFunctionCondition.MotorStatus:
                    // MotorStatus emits its own tests, following the inline comments. On and Off
                    // first test the masked status word for a fault and jump to Else if it
                    // matches; they then compare a second mask against 0x27, executing on equality
                    // for On and on inequality for Off. Error performs the fault test only. A
                    // value outside these cases emits no test.
                    switch (_conditionMotor)
                    {
                        case EIfFunctionMotorOptions.On:
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc AND 0x4f"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if  Acc == Fault"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000005", "Jump ELSE"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000006F", "Acc AND 0x6f"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000027", "Execute if ACC == 0x27"));
                            break;
                        case EIfFunctionMotorOptions.Off:
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc AND 0x4f"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if  Acc == Fault"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000005", "Jump ELSE"));

                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000006F", "Acc AND 0x6f"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x72C024000000027", "Execute if Acc != 0x27"));
                            break;
                        case EIfFunctionMotorOptions.Error:
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Acc = StatusWord"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Acc && 0x4f"));
                            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C024000000008", "Execute if Acc == Fault"));
                            break;
                    }
                    break;
            }
            // These two entries follow every condition block. The Then jump has a fixed operand,
            // while the operand of lastElse is assigned below from the Then block's count.
            emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000002", "Jump to Then"));
            MacroInstruction lastElse = new MacroInstruction("0x2c05", "0x03", "0x62C044000000000", "Jump to Else");
            emclMacro.Instructions.Add(lastElse);

            // Counters for the Then and Else blocks. They feed the operands of lastElse and
            // lastThen.
            UInt16 u16ThenPreCondactions = 0;
            UInt16 u16ElsePreCondactions = 0;
            // Created before the Then block and added inside it for the actions that fall through.
            // Its Value is assigned only after the Else block has been built.
            MacroInstruction lastThen = new MacroInstruction("0x2c05", "0x03", "0x62C044000000000", "Jump to End");

            // Under MotorStatus the Then block comes from ActionMotorThen and ActionThen is
            // ignored.
            if (_condition == EIfFunctionCondition.MotorStatus)
            {
                switch (_actionMotorThen)
                {
                    case EIfFunctionMotorActions.MotorOn:
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Axis Parameter: ON"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
                        emclMacro.Instructions.Add(lastThen);
                        // Three action entries plus lastThen give a count of 4.
                        u16ThenPreCondactions += 4;
                        break;
                    case EIfFunctionMotorActions.MotorOff:
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Axis Parameter: OFF"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
                        emclMacro.Instructions.Add(lastThen);
                        u16ThenPreCondactions += 4;
                        break;
                    case EIfFunctionMotorActions.ResetError:
                        // Per the inline comments, this block clears and then sets bit 7 of the
                        // control word with a 100 ms wait, counts passes in W92 against the 5000
                        // limit stored in W93, and polls the masked status word. It ends in a GOTO
                        // END or a RETURN ERROR before lastThen.
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006040", "ACC = ControlWord"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000FE0F", "BIT 7 = 0"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006040", "ControlWord = ACC"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xD2C024000000064", "WAIT 100 ms"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006040", "ACC = ControlWord"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C014000000080", "BIT 7 = 1"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006040", "ControlWord = ACC"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5C2C004000000000", "Reset TimeOut Counter"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5D2C004000001388", "TimeOut = 5000 loops"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C0140005C2C00", "Acc = W92"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C014000000001", "Acc++"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140005C2C00", "W92 = Acc"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x142C0240005D2C00", "if (Acc > W93)"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000006"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x162C014000006041", "Copy Status Word to Accumulator"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x52C01400000004F", "Mask accumulator"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x72C024000000040", "Wait until System reaches Switch on Disabled FIXED"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C0440FFFFFFF8", "Repeat bucle"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000003", "GOTO END"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x5B2C0040FFFFFFFF"));
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "RETURN ERROR"));
                        emclMacro.Instructions.Add(lastThen);
                        // The count added for this block is 21.
                        u16ThenPreCondactions += 21;
                        break;
                }
            }
            else
            {
                // For every other condition the Then block comes from ActionThen. MacroCall,
                // MacroContinue and MacroJump close with lastThen, while MacroReturn and Jump emit
                // one entry without it.
                switch (this._actionThen)
                {
                    case EIfFunctionAction.MacroCall:
                        // The macro number is masked to its low 32 bits and ORed with the call
                        // opcode. If "5" parses to 5, the word is 0x012C044000000005, stored as a
                        // decimal string.
                        i32Temp = _dt.getNumericValue32(_sMacroNumberThen);
                        i64Temp = (i64Operator & i32Temp) | 0x012C044000000000;
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Macro Call to " + _sMacroNumberThen.ToString()));
                        emclMacro.Instructions.Add(lastThen);
                        // The call entry plus lastThen give a count of 2.
                        u16ThenPreCondactions += 2;
                        break;
                    case EIfFunctionAction.MacroContinue:
                        emclMacro.Instructions.Add(lastThen);
                        // Only lastThen is emitted, so the count is 1.
                        u16ThenPreCondactions += 1;
                        break;
                    case EIfFunctionAction.MacroJump:
                        i32Temp = _dt.getNumericValue32(_sMacroNumberThen);
                        i64Temp = (i64Operator & i32Temp) | 0x032C044000000000;
                        // Same encoding as MacroCall with a different opcode.
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Macro Call to " + i32Temp.ToString()));
                        emclMacro.Instructions.Add(lastThen);
                        u16ThenPreCondactions += 2;
                        break;
                    case EIfFunctionAction.MacroReturn:
                        // Return entry with no lastThen after it.
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "Return"));
                        u16ThenPreCondactions += 1;
                        break;
                    case EIfFunctionAction.Jump:
                        // The jump value is added rather than ORed. The base has zero low 32 bits
                        // and a uint cannot exceed them, so the sum never carries into the opcode.
                        // A value of 12 gives "0x52C04400000000C", because "X" formatting drops
                        // the leading zero.
                        u64Temp = 0x052C044000000000;
                        u64Temp += u32ThenJumpValue;
                        string sInstruction = "0x" + u64Temp.ToString("X");
                        emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sInstruction, "Absolute Jump to " + u32ThenJumpValue.ToString()));
                        u16ThenPreCondactions += 1;
                        break;
                }
            }

            i32Temp = Convert.ToInt32(u16ThenPreCondactions);
            // The Else jump's operand is the Then count plus one. With a MacroCall Then block
            // (count 2), the value is 0x62C044000000000 | 3, written as "0x62C044000000003".
            i64Temp = 0x62C044000000000 | (((i64Operator & i32Temp) + 1));
            lastElse.Value = "0x" + i64Temp.ToString("X");
            // Each Else action adds exactly one entry and no closing jump, because the Else block
            // is the last part of the macro.
            switch (this._actionElse)
            {
                case EIfFunctionAction.MacroCall:
                    // Same masking as in the Then block: the macro number's low 32 bits are ORed
                    // with the call opcode.
                    i32Temp = _dt.getNumericValue32(_sMacroNumberElse);
                    i64Temp = (i64Operator & i32Temp) | 0x012C044000000000;
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Macro Call to " + _sMacroNumberElse.ToString()));
                    u16ElsePreCondactions += 1;
                    break;
                case EIfFunctionAction.MacroContinue:
                    // MacroContinue emits its own jump entry here, whereas the Then block reuses
                    // lastThen.
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x62C044000000001", "Jump to End"));
                    u16ElsePreCondactions += 1;
                    break;
                case EIfFunctionAction.MacroJump:
                    i32Temp = _dt.getNumericValue32(_sMacroNumberElse);
                    i64Temp = (i64Operator & i32Temp) | 0x032C044000000000;
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Macro Call to " + i32Temp.ToString()));
                    u16ElsePreCondactions += 1;
                    break;
                case EIfFunctionAction.MacroReturn:
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "Return"));
                    u16ElsePreCondactions += 1;
                    break;
                case EIfFunctionAction.Jump:
                    u64Temp2 = 0x052C044000000000;
                    // Added onto a base with zero low 32 bits, so the operand stays below the
                    // opcode bits. The value is written as "0x" plus uppercase hex.
                    u64Temp2 += u32ElseJumpValue;
                    string Value = "0x" + u64Temp2.ToString("X");
                    emclMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", Value, "Absolute Jump to " + u32ElseJumpValue.ToString()));
                    u16ElsePreCondactions += 1;
                    break;
            }
            i32Temp = Convert.ToInt32(u16ElsePreCondactions);
            // lastThen's operand is the Else count plus one. Every Else case counts 1, so it
            // becomes 0x62C044000000002 unless ActionElse matched none of the cases, which leaves
            // 0x62C044000000001.
            i64Temp = 0x62C044000000000 | ((i64Operator & i32Temp) + 1);
            lastThen.Value = "0x" + i64Temp.ToString("X");

            // Example: TargetReached with a MacroCall Then and a MacroContinue Else gives 8
            // entries (comment, 2 condition, 2 branch jumps, 2 Then, 1 Else), so Size is 7. The
            // ushort cast would wrap a count above 65535.
            Int32 i32Lenght = emclMacro.Instructions.Count - 1;
            this.Size = (ushort)i32Lenght;

            return emclMacro;
        }
        /// <summary>
        /// Builds the single compare instruction for the numeric conditions. The comparison picks
        /// the opcode, and Threshold chooses an immediate operand from ConstantCondition or a
        /// register operand from the RegisterCondition pair. It returns null when conditionValue
        /// matches none of its four cases, and a missing register object throws.
        /// </summary>
        private MacroInstruction GetInstructionByCondition2(
            EIfFunctionConditionValue conditionValue, 
            EIFFunctionThreshold threshold)
        {
            MacroInstruction macro = null;
            Int32 i32Temp;
            Int64 i64Temp;
            UInt64 u64Temp;
            UInt64 u64Temp2;
            UInt64 u64Temp3;
            MCObject mcObjTemp;
            switch (conditionValue)
            {
                case EIfFunctionConditionValue.Equal:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        // Constant operand: parsed as signed 32-bit and masked to the low 32 bits.
                        // A value that parses to -1 gives 0x062C0240FFFFFFFF, and 10 gives
                        // 0x062C02400000000A.
                        i32Temp = _dt.getNumericValue32(_sConstantCond);
                        i64Temp = (i64Operator & i32Temp) | 0x062C024000000000;
                        macro = new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if equal to Constant");
                    }
                    else
                    {
                        u64Temp3 = _dt.getNumericValueU32(_sRegisterCondIndex);
                        // Register operand: index in the low 16 bits, subindex shifted left by 16.
                        // For 0x6041 and 0x01 the word is 0x152C024000016041.
                        u64Temp2 = (ulong)_dt.getNumericValueU32(_sRegisterCondSubIndex) << 16;
                        // The lookup only checks that the pair exists, and the returned object is
                        // otherwise unused. A missing pair throws a bare Exception.
                        mcObjTemp = _myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex);
                        if (mcObjTemp == null)
                        {
                            throw new Exception();
                        }
                        u64Temp = 0x152C024000000000 | u64Temp2 | u64Temp3;
                        macro = new MacroInstruction("0x2c05", "0x03", u64Temp.ToString(), "Check if equal to Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Unequal:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        // Same layouts as Equal with the unequal opcodes, for both the constant
                        // and the register operand.
                        i32Temp = _dt.getNumericValue32(_sConstantCond);
                        i64Temp = (i64Operator & i32Temp) | 0x072C024000000000;
                        macro = new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if unequal to Constant");
                    }
                    else
                    {
                        u64Temp3 = _dt.getNumericValueU32(_sRegisterCondIndex);
                        u64Temp2 = (ulong)_dt.getNumericValueU32(_sRegisterCondSubIndex) << 16;
                        mcObjTemp = _myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex);
                        if (mcObjTemp == null)
                        {
                            throw new Exception();
                        }
                        u64Temp = 0x162C024000000000 | u64Temp2 | u64Temp3;
                        macro = new MacroInstruction("0x2c05", "0x03", u64Temp.ToString(), "Check if unequal to Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Higher:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        // Same layouts with the higher-than opcodes.
                        i32Temp = _dt.getNumericValue32(_sConstantCond);
                        i64Temp = (i64Operator & i32Temp) | 0x052C024000000000;
                        macro = new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if higher than Constant");
                    }
                    else
                    {
                        u64Temp3 = _dt.getNumericValueU32(_sRegisterCondIndex);
                        u64Temp2 = (ulong)_dt.getNumericValueU32(_sRegisterCondSubIndex) << 16;
                        mcObjTemp = _myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex);
                        if (mcObjTemp == null)
                        {
                            throw new Exception();
                        }
                        u64Temp = 0x142C024000000000 | u64Temp2 | u64Temp3;
                        macro = new MacroInstruction("0x2c05", "0x03", u64Temp.ToString(), "Check if higher than Register Value");
                    }
                    break;
                case EIfFunctionConditionValue.Lower:
                    if (threshold == EIFFunctionThreshold.Constant)
                    {
                        // Same layouts with the lower-than opcodes.
                        i32Temp = _dt.getNumericValue32(_sConstantCond);
                        i64Temp = (i64Operator & i32Temp) | 0x042C024000000000;
                        macro = new MacroInstruction("0x2c05", "0x03", i64Temp.ToString(), "Check if lower than Constant");
                    }
                    else
                    {
                        u64Temp3 = _dt.getNumericValueU32(_sRegisterCondIndex);
                        u64Temp2 = (ulong)_dt.getNumericValueU32(_sRegisterCondSubIndex) << 16;
                        mcObjTemp = _myMC.getObjectByIndex(_sRegisterCondIndex, _sRegisterCondSubIndex);
                        if (mcObjTemp == null)
                        {
                            throw new Exception();
                        }
                        u64Temp = 0x132C024000000000 | u64Temp2 | u64Temp3;
                        macro = new MacroInstruction("0x2c05", "0x03", u64Temp.ToString(), "Check if lower than Register Value");
                    }
                    break;
            }
            // Null when conditionValue matched none of the cases. Every caller in getMacroCode
            // turns that into an exception.
            return macro;
        }

        public void RefreshFieldsVisibility()
        {
            // Each self-assignment re-runs a setter's side effects. The action passes run first,
            // then Condition repeats them, recomputes threshold visibility and rebuilds the macro,
            // so the Delegate may be called several times while the gate is open.
            this.ActionThen = this.ActionThen;
            this.ActionElse = this.ActionElse;
            this.Condition = this.Condition;
        }

        private void SetFieldName(string sPropertyName, string sNameValue)
        {
            // The descriptor is looked up on the type rather than on this instance, and the
            // caption is written onto its DisplayAttribute. A misspelled property name or a
            // property without DisplayAttribute ends in a NullReferenceException.
            PropertyDescriptor pd = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute display = (pd.Attributes[typeof(DisplayAttribute)] as DisplayAttribute);
            if (display.Name != sNameValue)
                display.Name = sNameValue;
        }
        /// <summary>
        /// Same lookup as SetFieldName, toggling AutoGenerateField, which decides whether the grid
        /// generates the field. It writes only when the value differs.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute display = (pd.Attributes[typeof(DisplayAttribute)] as DisplayAttribute);
            if (display.AutoGenerateField != bVisible)
                display.AutoGenerateField = bVisible;
        }
        /// <summary>
        /// Computes the visibility flags for the condition, applies them, re-assigns Threshold so
        /// the threshold inputs follow the new _bThresholdVisible, and finally refreshes the action
        /// fields. A condition outside the listed cases hides every condition field and ActionThen,
        /// and keeps the previous _bThresholdVisible.
        /// </summary>
        private void SetFieldsVisibilityByCondition(EIfFunctionCondition ifCondition)
        {
            bool bAnalogInput = false;
            bool bDigitalInput = false;
            bool bRegister = false;
            bool bConditionValue = false;
            bool bConditionDigitalInput = false;
            bool bMotorStatus = false;
            bool bActionThen = false;
            bool bMotorActionThen = false;
            switch (ifCondition)
            {
                case EIfFunctionCondition.ActualPosition:
                case EIfFunctionCondition.ActualVelocity:
                case EIfFunctionCondition.ActualForce:
                    {
                        bAnalogInput = false;
                        bDigitalInput = false;
                        bRegister = false;
                        bConditionValue = true;
                        bConditionDigitalInput = false;
                        // Stored in the field rather than in a local because
                        // SetFieldsVisibilityByThreshold reads it later.
                        _bThresholdVisible = true;
                        bMotorStatus = false;
                        bActionThen = true;
                        bMotorActionThen = false;
                        break;
                    }
                case EIfFunctionCondition.AnalogInput:
                    {
                        bAnalogInput = true;
                        bDigitalInput = false;
                        bRegister = false;
                        bConditionValue = true;
                        bConditionDigitalInput = false;
                        // Analog input conditions show the input selector plus the comparison and
                        // threshold fields.
                        _bThresholdVisible = true;
                        bMotorStatus = false;
                        bActionThen = true;
                        bMotorActionThen = false;
                        break;
                    }
                case EIfFunctionCondition.DigitalInput:
                    {
                        bAnalogInput = false;
                        bDigitalInput = true;
                        bRegister = false;
                        bConditionValue = false;
                        bConditionDigitalInput = true;
                        // Digital inputs use the On/Off selector instead of a comparison, so the
                        // threshold is hidden.
                        _bThresholdVisible = false;
                        bMotorStatus = false;
                        bActionThen = true;
                        bMotorActionThen = false;
                        break;
                    }
                case EIfFunctionCondition.TargetReached:
                case EIfFunctionCondition.SetPointAck:
                    {
                        bAnalogInput = false;
                        bDigitalInput = false;
                        bRegister = false;
                        bConditionValue = false;
                        bConditionDigitalInput = false;
                        _bThresholdVisible = false;
                        bMotorStatus = false;
                        bActionThen = true;
                        bMotorActionThen = false;
                        break;
                    }
                case EIfFunctionCondition.Register:
                    {
                        bAnalogInput = false;
                        bDigitalInput = false;
                        bRegister = true;
                        bConditionValue = true;
                        bConditionDigitalInput = false;
                        // Register conditions show the If register pair as well as the comparison
                        // and threshold.
                        _bThresholdVisible = true;
                        bMotorStatus = false;
                        bActionThen = true;
                        bMotorActionThen = false;
                        break;
                    }
                case EIfFunctionCondition.MotorStatus:
                    {
                        bAnalogInput = false;
                        bDigitalInput = false;
                        bRegister = false;
                        bConditionValue = false;
                        bConditionDigitalInput = false;
                        _bThresholdVisible = false;
                        bMotorStatus = true;
                        // MotorStatus swaps the Then action selector for the motor action selector
                        // and shows the motor state selector.
                        bActionThen = false;
                        bMotorActionThen = true;
                        break;
                    }
            }
            SetFieldVisible("AnalogInput", bAnalogInput);
            SetFieldVisible("DigitalInput", bDigitalInput);
            SetFieldVisible("RegisterIfIndex", bRegister);
            SetFieldVisible("RegisterIfSubIndex", bRegister);
            SetFieldVisible("ConditionValue", bConditionValue);
            SetFieldVisible("ConditionDigitalInput", bConditionDigitalInput);
            SetFieldVisible("ConditionMotor", bMotorStatus);
            SetFieldVisible("Threshold", _bThresholdVisible);
            SetFieldVisible("ActionThen", bActionThen);
            SetFieldVisible("ActionMotorThen", bMotorActionThen);
            // The self-assignment triggers the Threshold setter, which applies threshold
            // visibility and may call the Delegate.
            this.Threshold = this._threshold;
            if (bActionThen)
            {
                // Only a visible ActionThen gets its macro-number and jump fields refreshed.
                SetFieldsVisibilityByActionThen(_actionThen);
            }
            else
            {
                // Hides the Then macro number. ThenJumpType and its target fields are not touched
                // here.
                SetFieldVisible("MacroNumberThen", false);
            }
            // Else actions apply under every condition, so their fields are refreshed
            // unconditionally.
            SetFieldsVisibilityByActionElse(_actionElse);
        }
        private void SetFieldsVisibilityByThreshold(EIFFunctionThreshold value)
        {
            bool bConstant = false;
            bool bRegister = false;
            // When the current condition has no threshold, both inputs stay hidden whatever value
            // is passed.
            if (_bThresholdVisible)
            {
                switch (value)
                {
                    case EIFFunctionThreshold.Constant:
                        {
                            bConstant = true;
                            bRegister = false;
                            break;
                        }
                    case EIFFunctionThreshold.Register:
                        {
                            bConstant = false;
                            bRegister = true;
                            break;
                        }
                }
            }
            SetFieldVisible("ConstantCondition", bConstant);
            SetFieldVisible("RegisterConditionIndex", bRegister);
            SetFieldVisible("RegisterConditionSubIndex", bRegister);
            // Notifies the owner after the visibility change. The Delegate must be non-null while
            // the gate is open.
            if (_bDelegateActive)
            {
                this.Delegate();
            }

        }
        /// <summary>
        /// Shows MacroNumberThen for MacroCall and MacroJump, and ThenJumpType for Jump.
        /// MacroReturn, MacroContinue and any other value hide both.
        /// </summary>
        private void SetFieldsVisibilityByActionThen(EIfFunctionAction value)
        {
            bool bMacroNumber = false;
            bool bJump = false;
            switch (value)
            {
                case EIfFunctionAction.MacroReturn:
                case EIfFunctionAction.MacroContinue:
                    {
                        bMacroNumber = false;
                        bJump = false;
                        break;
                    }
                case EIfFunctionAction.MacroCall:
                case EIfFunctionAction.MacroJump:
                    {
                        bMacroNumber = true;
                        bJump = false;
                        break;
                    }
                case EIfFunctionAction.Jump:
                    {
                        bMacroNumber = false;
                        bJump = true;
                        break;
                    }
            }
            SetFieldVisible("MacroNumberThen", bMacroNumber);
            SetFieldVisible("ThenJumpType", bJump);

            if (bJump)
            {
                // The self-assignment reruns the jump-type setter, so the instruction-number or
                // label field appears to match the current jump type.
                this.ThenJumpType = this.ThenJumpType;
            }
            else
            {
                // Without a jump both target fields are hidden, so the grid shows no jump target.
                SetFieldVisible("ThenInstructionNumber", false);
                SetFieldVisible("ThenLabelName", false);
            }
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
        /// <summary>
        /// Else counterpart of SetFieldsVisibilityByActionThen, with the same rules for the Else
        /// fields.
        /// </summary>
        private void SetFieldsVisibilityByActionElse(EIfFunctionAction value)
        {
            bool bMacroNumber = false;
            bool bJump = false;
            switch (value)
            {
                case EIfFunctionAction.MacroReturn:
                case EIfFunctionAction.MacroContinue:
                    {
                        bMacroNumber = false;
                        bJump = false;
                        break;
                    }
                case EIfFunctionAction.MacroCall:
                case EIfFunctionAction.MacroJump:
                    {
                        bMacroNumber = true;
                        bJump = false;
                        break;
                    }
                case EIfFunctionAction.Jump:
                    {
                        bMacroNumber = false;
                        bJump = true;
                        break;
                    }
            }
            SetFieldVisible("MacroNumberElse", bMacroNumber);
            SetFieldVisible("ElseJumpType", bJump);
            if (bJump)
            {
                // The self-assignment reruns the Else jump-type setter to reveal the matching
                // target field.
                this.ElseJumpType = this.ElseJumpType;
            }
            else
            {
                SetFieldVisible("ElseInstructionNumber", false);
                SetFieldVisible("ElseLabelName", false);
            }
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
        /// <summary>
        /// Instruction shows ThenInstructionNumber; Label, or any other value, shows ThenLabelName
        /// instead. Exactly one of the two fields is made visible.
        /// </summary>
        private void SetFieldsVisibilityByJumpTypeThen(EIFFunctionJumpType value)
        {
            bool isLabelSelected = false;
            switch (value)
            {
                case EIFFunctionJumpType.Instruction:
                    {
                        isLabelSelected = true;
                        break;
                    }
                case EIFFunctionJumpType.Label:
                default:
                    {
                        isLabelSelected = false;
                        break;
                    }
            }
            SetFieldVisible("ThenInstructionNumber", isLabelSelected);
            SetFieldVisible("ThenLabelName", !isLabelSelected);
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
        /// <summary>
        /// Else counterpart: Instruction shows ElseInstructionNumber, and any other value shows
        /// ElseLabelName. The Delegate is then called if the gate is open.
        /// </summary>
        private void SetFieldsVisibilityByJumpTypeElse(EIFFunctionJumpType value)
        {
            bool isLabelSelected = false;
            switch (value)
            {
                case EIFFunctionJumpType.Instruction:
                    {
                        isLabelSelected = true;
                        break;
                    }
                case EIFFunctionJumpType.Label:
                default:
                    {
                        isLabelSelected = false;
                        break;
                    }
            }
            SetFieldVisible("ElseInstructionNumber", isLabelSelected);
            SetFieldVisible("ElseLabelName", !isLabelSelected);
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
    }
}

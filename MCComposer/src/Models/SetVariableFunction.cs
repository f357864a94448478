/*
 * Models one set-variable step of a composed macro for a motion controller. Bindable properties
 * hold a destination object (Index and SubIndex), an operation, an operand mode for that
 * operation, and a constant plus up to two source variables. getMacroCode turns these into a list
 * of MacroInstruction entries and sets Size. Changing Operation or any operand property rewrites
 * the DisplayAttribute metadata of the operand and value properties (visibility, order and label),
 * so a generated form shows only the inputs the current combination uses. It then calls the
 * OnChangedValuesDelegate given by the owner. The _bDelegateActive flag gates that callback: both
 * constructors turn it off while filling properties and turn it on near the end.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;
using MCManager.Models;


namespace MCComposer.Models
{
    /// <summary>
    /// Implements the workflow function set variable
    /// </summary>
    public class SetVariableFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Functions list delegate declaration
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;

        /// <summary>
        /// its created?
        /// </summary>
        bool _bIsActive;

        /// <summary>
        /// Data property: Size
        /// </summary>
        ushort _u16Size;

        /// <summary>
        /// Data property: Comment
        /// </summary>
        string _sComment;

        /// <summary>
        /// Data property: Instruction
        /// </summary>
        ushort _u16Instruction;

        /// <summary>
        /// Data property: Label
        /// </summary>
        string _sLabel;

        /// <summary>
        /// Data property: Index
        /// </summary>
        string _sIndex;

        /// <summary>
        /// Data property: Subindex
        /// </summary>
        string _sSubindex;

        /// <summary>
        /// Data property: Operation
        /// </summary>
        ESetVariableOperationType _operation;

        /// <summary>
        /// Data property: AddOperration
        /// </summary>
        ESetVariableAddOperands _addOperands;

        /// <summary>
        /// Data property: MulriplyOperation
        /// </summary>
        ESetVariableMultiplyOperands _multiplyOperands;

        /// <summary>
        /// Data property: AndOperration
        /// </summary>
        ESetVariableAndOperands _andOperands;

        /// <summary>
        /// Data property: OrOperration
        /// </summary>
        ESetVariableOrOperands _orOperands;

        /// <summary>
        /// Data property: XorOperration
        /// </summary>
        ESetVariableXorOperands _xorOperands;

        /// <summary>
        /// Data property: SubtractOperation
        /// </summary>
        ESetVariableSubtractOperands _subtractOperands;

        /// <summary>
        /// Data property: DivideOperation
        /// </summary>
        ESetVariableDivideOperands _divideOperands;

        /// <summary>
        /// Data property: ShiftLeftOperation
        /// </summary>
        ESetVariableShiftLeftOperands _sleftOperands;

        /// <summary>
        /// Data property: ShiftRightOperation
        /// </summary>
        ESetVariableShiftRightOperands _srightOperands;

        /// <summary>
        /// Data property: ComplementOperation
        /// </summary>
        ESetVariableComplementOperands _complementOperands;

        /// <summary>
        /// Data property: ConstantValue
        /// </summary>
        string _sConstantValue;

        /// <summary>
        /// Data property: Variable1Index
        /// </summary>
        string _sVariable1Index;

        /// <summary>
        /// Data property: Variable1Subndex
        /// </summary>
        string _sVariable1SubIndex;

        /// <summary>
        /// Data property: Variable2Index
        /// </summary>
        string _sVariable2Index;

        /// <summary>
        /// Data property: Variable2Subndex
        /// </summary>
        string _sVariable2SubIndex;

        /// <summary>
        /// To know when the delegate is active
        /// </summary>
        bool _bDelegateActive;

        /// <summary>
        /// Motion Controller Selected for this function
        /// </summary>
        MCManager.Models.MotionController _myMC;

        /// <summary>
        /// Function constructor, reset properties
        /// </summary>
        /// <param name="valuesDelegate"></param>
        public SetVariableFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            // The delegate is stored first because the Operation assignment below ends in
            // SetFieldsVisibilityByOperands, which invokes it once _bDelegateActive is true. If it
            // were null at that point, construction would throw there.
            _changedValuesDelegate = valuesDelegate;
            // _myMC has to be set before getMacroCode runs at the end of this constructor, because
            // that method calls getObjectByIndex on it. A null controller therefore makes
            // construction itself fail.
            _myMC = mc;
            // Active only stores a flag and raises PropertyChanged. In this class it is read back
            // only by the copy constructor.
            Active = true;

            // Label starts as an empty string. Comment and Instruction keep their default values,
            // null and 0. The null Comment is what getMacroCode later puts into the first,
            // comment-only instruction.
            Label = "";

            //_bDelegateActive off
            _bDelegateActive = false;

            //default SetVariable function property
            Index = "0x6040";
            // The default destination is Index "0x6040", SubIndex "0x00". Both setters also raise
            // Description, so a list bound to it sees the new text. getMacroCode parses these
            // strings for bit fields and also passes them unparsed to getObjectByIndex.
            SubIndex = "0x00";

            // Each operand setter calls SetFieldsVisibilityByOperands with the current Operation,
            // which at this point still holds the default value of the _operation field. Because
            // _bDelegateActive is false, these calls only rewrite metadata and never reach the
            // owner's delegate.
            AddOperands = ESetVariableAddOperands.ConstantVariable;
            MultiplyOperands = ESetVariableMultiplyOperands.ConstantVariable;
            AndOperands = ESetVariableAndOperands.ConstantVariable;
            OrOperands = ESetVariableOrOperands.ConstantVariable;
            XorOperands = ESetVariableXorOperands.ConstantVariable;
            // Subtract, Divide and the two shifts also accept a VariableConstant mode in
            // getMacroCode. ConstantVariable, set here, is the constant-first layout for all of
            // them.
            SubtractOperands = ESetVariableSubtractOperands.ConstantVariable;
            DivideOperands = ESetVariableDivideOperands.ConstantVariable;
            ShiftLeftOperands = ESetVariableShiftLeftOperands.ConstantVariable;
            ShiftRightOperands = ESetVariableShiftRightOperands.ConstantVariable;
            // Complement uses its own operand enum, whose handled modes are Constant and Variable
            // rather than the two-input combinations used by the other operations.
            ComplementOperands = ESetVariableComplementOperands.Constant;

            // Every value field gets usable default text, so any operation or operand mode chosen
            // later already has numbers that DataTransformer can convert. With Operation set to
            // Constant, only ConstantValue ends up visible. The variable fields keep these values
            // unchanged until that changes.
            ConstantValue = "0";
            Variable1Index = "0x2c00";
            Variable1SubIndex = "0x03";
            Variable2Index = "0x2c00";
            // After this assignment the flag is switched on and Operation is set to Constant. That
            // runs SetFieldsVisibilityByOperation, then SetFieldsVisibilityByOperands, so this
            // constructor's own code calls the owner's delegate exactly once, at that step.
            Variable2SubIndex = "0x04";

            //_bDelegateActive on
            _bDelegateActive = true;

            //change operation to constant (and fire Delegate)
            Operation = ESetVariableOperationType.Constant;

            // The returned macro is discarded; the call is made for its effect on Size. With the
            // Constant operation, Size becomes 1 when the controller knows the destination object.
            // It stays 0 when getObjectByIndex returns null, because that path returns before any
            // assignment to Size.
            getMacroCode();

        }

        /// <summary>
        /// Created to clone a function
        /// </summary>
        /// <param name="origin_func"></param>
        public SetVariableFunction(IComposerFunction origin_func)
        {
            // All copy steps sit inside this try. Any failure, including a null origin or one that
            // is not a SetVariableFunction, is rethrown as one Exception that keeps the original
            // as its InnerException.
            try
            {
                // The direct cast throws InvalidCastException for any other IComposerFunction. So
                // the as casts that follow are never reached with an origin of the wrong type and
                // never yield null here.
                _myMC = ((SetVariableFunction)origin_func).SelectedController;

                //_bDelegateActive off
                _bDelegateActive = false;

                //copy all items
                Active = (origin_func as SetVariableFunction).Active;
                // The copy receives the same delegate instance as the origin. Visibility changes
                // on the copy therefore notify the same owner callback, once _bDelegateActive is
                // turned back on.
                Delegate = (origin_func as SetVariableFunction).Delegate;
                // Size is copied rather than recomputed, because this constructor never calls
                // getMacroCode. Instruction is not among the copied values and keeps its default
                // of 0.
                Size = (origin_func as SetVariableFunction).Size;
                Comment = (origin_func as SetVariableFunction).Comment;
                Label = (origin_func as SetVariableFunction).Label;

                // Operation is assigned while _bDelegateActive is false. Its setter still runs
                // SetFieldsVisibilityByOperation and rewrites the metadata, but it skips the
                // delegate call at the end of SetFieldsVisibilityByOperands.
                Operation = (origin_func as SetVariableFunction).Operation;
                Index = (origin_func as SetVariableFunction).Index;
                // Index and SubIndex setters each raise Description as well, since Description is
                // computed from them and from Operation.
                SubIndex = (origin_func as SetVariableFunction).SubIndex;
                //to avoid visibilty conflicts I copy operands in order
                //first overwrite all visible, than copy only the "in use"
                AddOperands = (origin_func as SetVariableFunction).AddOperands;
                // Each operand assignment reruns SetFieldsVisibilityByOperands for the Operation
                // already copied. After the last one, ComplementOperands, the metadata reflects
                // the origin's operation together with its operand mode.
                MultiplyOperands = (origin_func as SetVariableFunction).MultiplyOperands;
                AndOperands = (origin_func as SetVariableFunction).AndOperands;
                OrOperands = (origin_func as SetVariableFunction).OrOperands;
                XorOperands = (origin_func as SetVariableFunction).XorOperands;
                SubtractOperands = (origin_func as SetVariableFunction).SubtractOperands;
                DivideOperands = (origin_func as SetVariableFunction).DivideOperands;
                ShiftLeftOperands = (origin_func as SetVariableFunction).ShiftLeftOperands;
                ShiftRightOperands = (origin_func as SetVariableFunction).ShiftRightOperands;
                ComplementOperands = (origin_func as SetVariableFunction).ComplementOperands;
                // ConstantValue and the four variable texts only store a value and raise
                // PropertyChanged. They run no visibility logic, so their position after the
                // operands has no effect on the resulting layout.
                ConstantValue = (origin_func as SetVariableFunction).ConstantValue;
                Variable1Index = (origin_func as SetVariableFunction).Variable1Index;
                Variable1SubIndex = (origin_func as SetVariableFunction).Variable1SubIndex;
                Variable2Index = (origin_func as SetVariableFunction).Variable2Index;
                // All twenty values are now copied, and the flag is switched on below without a
                // final refresh. So the delegate is not called by this constructor.
                Variable2SubIndex = (origin_func as SetVariableFunction).Variable2SubIndex;

                //_bDelegateActive on
                _bDelegateActive = true;
            }
            catch (Exception e)
            {
                // Callers see a single exception type for every copy failure; the specific cause
                // is kept as InnerException.
                throw new Exception("Unable to create function by copy", e);
            }
            
        }



        /// <summary>
        /// Selected Controller for this function
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MCManager.Models.MotionController SelectedController
        {
            // Read-only. The controller is fixed by the constructors, and getMacroCode uses it to
            // look up the destination and each source object it encodes.
            get { return _myMC; }
        }
        
        /// <summary>
        /// Is set function used in the configuration?
        /// </summary>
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

        /// <summary>
        /// Delegate
        /// </summary>
        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            // This is the same field that SetFieldsVisibilityByOperands invokes. Assigning a new
            // delegate here redirects all later change notifications from this object.
            get { return _changedValuesDelegate; }
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
        }

        /// <summary>
        /// Function Name (to show on list)
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Name
        {
            // A fixed display name, identical for every instance and independent of the chosen
            // operation.
            get { return "Set Variable Function"; }
        }

        /// <summary>
        /// Function Description (to show on list)
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Description
        {
            // Built fresh on each read. Bindings stay current only through the Description
            // notifications raised by the Index, SubIndex and Operation setters. With the
            // constructor defaults it reads "Index: 0x6040; SubIndex: 0x00; Operation: Constant".
            get { return "Index: " + Index + "; SubIndex: " + SubIndex + "; Operation: " + Operation.ToString(); }
        }

        /// <summary>
        /// Function Type
        /// </summary>
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            // Always SetVariable. TypeString derives its text from this value by reflection.
            get { return EFunctionType.SetVariable; }
        }

        /// <summary>
        /// Function Type to String
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // The enum member's name is the fallback result when no DescriptionAttribute is
                // found.
                string value = Type.ToString();
                // Reflection exposes each enum member as a public static field named after the
                // member, so this finds the field carrying the member's attributes.
                System.Reflection.FieldInfo fieldInfo = Type.GetType().GetField(Type.ToString());
                // Filtering GetCustomAttributes by DescriptionAttribute yields an array of that
                // type, empty when the member has no such attribute, so the cast matches what
                // reflection returns.
                DescriptionAttribute[] attrs = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

                // When the member has a DescriptionAttribute, its text replaces the name.
                // Otherwise the plain member name, "SetVariable", is returned.
                if(attrs.Length > 0)
                {
                    value = attrs[0].Description;
                }

                return value;
            }
        }

        /// <summary>
        /// Instruction property
        /// </summary>
        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            // Instruction is only stored and announced. getMacroCode neither reads nor writes it.
            get { return _u16Instruction; }
            set 
            {
                _u16Instruction = value;
                OnPropertyChanged("Instruction");
            }
        }

        /// <summary>
        /// Label property
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Label
        {
            // Label is stored and announced only. It has no part in the generated instructions.
            get { return _sLabel; }
            set
            {
                _sLabel = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary> 
        /// Size property 
        /// </summary>
        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            // getMacroCode sets Size to the number of encoded instructions it emits, not counting
            // the leading comment entry. Every assignment raises PropertyChanged, so listeners can
            // see an intermediate value such as 2 before the final increment to 3.
            get { return _u16Size; }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary> 
        /// Comment property
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Comment
        {
            // getMacroCode places this text in the first MacroInstruction of every macro, with
            // empty strings in the other three arguments.
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Index
        /// </summary>
        [Display(Name = "Index", Order = 1, AutoGenerateField = true)]
        public string Index
        {
            get
            {
                return _sIndex;
            }
            set
            {
                // This is the text form of the destination index. getMacroCode converts it with
                // getNumericValueU32 and also passes it unchanged to getObjectByIndex.
                _sIndex = value;
                OnPropertyChanged("Index");
                // Description embeds Index, so its change is announced here as well.
                OnPropertyChanged("Description");
            }

        }

        /// <summary>
        /// SubIndex
        /// </summary>
        [Display(Name = "SubIndex", Order = 2, AutoGenerateField = true)]
        public string SubIndex
        {
            get
            {
                return _sSubindex;
            }
            set
            {
                // This is the text form of the destination subindex. It is paired with Index in
                // the same two places in getMacroCode.
                _sSubindex = value;
                OnPropertyChanged("SubIndex");
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Operation
        /// </summary>
        [Display(Name = "Operation", Order = 3, AutoGenerateField = true)]
        public ESetVariableOperationType Operation
        {
            get { return _operation; }
            set
            {
                _operation = value;
                // Visibility is recomputed only after the new value is stored, because
                // SetFieldsVisibilityByOperands reads the operand property that matches the new
                // operation. That recomputation also ends in the delegate when _bDelegateActive is
                // true.
                OnPropertyChanged("Operation");
                //Set Visibilty per operation type
                SetFieldsVisibilityByOperation(value);
                // Description includes the operation name, so it is refreshed after the metadata
                // rewrite.
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Add Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableAddOperands AddOperands
        {
            get { return _addOperands; }
            set
            {
                _addOperands = value;
                // The setter passes the current Operation, not Add. Changing AddOperands while
                // another operation is selected leaves the visible fields as that operation
                // dictates, but it still rewrites the metadata and calls the delegate when
                // enabled.
                OnPropertyChanged("AddOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Multiply Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableMultiplyOperands MultiplyOperands
        {
            get { return _multiplyOperands; }
            set
            {
                _multiplyOperands = value;
                // Same pattern as AddOperands. All ten operand properties share Order 4. After
                // SetFieldsVisibilityByOperation has run, at most one of them is visible, so only
                // one occupies that slot.
                OnPropertyChanged("MultiplyOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// And Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableAndOperands AndOperands
        {
            get { return _andOperands; }
            set
            {
                _andOperands = value;
                OnPropertyChanged("AndOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Or Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableOrOperands OrOperands
        {
            get { return _orOperands; }
            set
            {
                _orOperands = value;
                OnPropertyChanged("OrOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Xor Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableXorOperands XorOperands
        {
            get { return _xorOperands; }
            set
            {
                _xorOperands = value;
                OnPropertyChanged("XorOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Subtract Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableSubtractOperands SubtractOperands
        {
            get { return _subtractOperands; }
            set
            {
                _subtractOperands = value;
                OnPropertyChanged("SubtractOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Divide Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableDivideOperands DivideOperands
        {
            get { return _divideOperands; }
            set
            {
                _divideOperands = value;
                OnPropertyChanged("DivideOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Shift Left Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableShiftLeftOperands ShiftLeftOperands
        {
            get { return _sleftOperands; }
            set
            {
                _sleftOperands = value;
                // The shift operand properties follow the same pattern. Each change recomputes the
                // value fields for whatever Operation is current.
                OnPropertyChanged("ShiftLeftOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Shift Right Operands Operation
        /// </summary>
        [Display(Name = "Operands", Order = 4, AutoGenerateField = true)]
        public ESetVariableShiftRightOperands ShiftRightOperands
        {
            get { return _srightOperands; }
            set
            {
                _srightOperands = value;
                OnPropertyChanged("ShiftRightOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Complement Operands Operation
        /// </summary>
        [Display(Name = "Operand", Order = 4, AutoGenerateField = true)]
        public ESetVariableComplementOperands ComplementOperands
        {
            get { return _complementOperands; }
            set
            {
                _complementOperands = value;
                // ComplementOperands is labelled "Operand" in the singular. Each of its two
                // handled modes makes one input visible: the constant or Variable1.
                OnPropertyChanged("ComplementOperands");
                //Set variables visibility per operand type
                SetFieldsVisibilityByOperands(Operation);
            }
        }

        /// <summary>
        /// Constant Value
        /// </summary>
        [Display(Name = "Constant Value", Order = 5, AutoGenerateField = true)]
        public string ConstantValue
        {
            get
            {
                return _sConstantValue;
            }
            set
            {
                // Stored as text. getMacroCode converts it with getNumericValue64 and keeps only
                // the low 32 bits in each instruction that carries it. Its Order starts at 5 and
                // is moved to 7 by SetFieldOrder in VariableConstant modes.
                _sConstantValue = value;
                OnPropertyChanged("ConstantValue");
            }
        }


        /// <summary>
        /// Variable 1 Index
        /// </summary>
        [Display(Name = "Variable 1 Index", Order = 6, AutoGenerateField = true)]
        public string Variable1Index
        {
            get
            {
                return _sVariable1Index;
            }
            set
            {
                // The first source variable is used by every non-constant operation. Its Order (6)
                // and Name are rewritten by SetFieldsVisibilityByOperands depending on the operand
                // mode.
                _sVariable1Index = value;
                OnPropertyChanged("Variable1Index");
            }
        }

        /// <summary>
        /// Variable 1 Subindex
        /// </summary>
        [Display(Name = "Variable 1 SubIndex", Order = 7, AutoGenerateField = true)]
        public string Variable1SubIndex
        {
            get
            {
                return _sVariable1SubIndex;
            }
            set
            {
                // Shown and hidden together with Variable1Index. Together they must name an object
                // that getObjectByIndex finds, or getMacroCode throws for any non-constant
                // operation.
                _sVariable1SubIndex = value;
                OnPropertyChanged("Variable1SubIndex");
            }
        }

        /// <summary>
        /// Variable 2 Index
        /// </summary>
        [Display(Name = "Variable 2 Index", Order = 8, AutoGenerateField = true)]
        public string Variable2Index
        {
            get
            {
                return _sVariable2Index;
            }
            set
            {
                // The second source is used only where a mode needs two variables:
                // VariableVariable, and the non-constant Add branch. Its Order 8 and Name are
                // never rewritten.
                _sVariable2Index = value;
                OnPropertyChanged("Variable2Index");
            }
        }

        /// <summary>
        /// Variable 2 Subindex
        /// </summary>
        [Display(Name = "Variable 2 SubIndex", Order = 9, AutoGenerateField = true)]
        public string Variable2SubIndex
        {
            get
            {
                return _sVariable2SubIndex;
            }
            set
            {
                // Shown and hidden together with Variable2Index. It is looked up together with it
                // before any second-variable instruction is encoded.
                _sVariable2SubIndex = value;
                OnPropertyChanged("Variable2SubIndex");
            }
        }

        #region Methods

        /// <summary>
        /// Returns the function's assembler source code
        /// </summary>
        /// <returns></returns>
        public MCManager.Models.EmclMacro getMacroCode()
        {
            // Builds the macro in one pass. It adds a comment entry, then either one
            // constant-write instruction or a sequence: load into the accumulator, one or more
            // operation steps, and a final accumulator write to the destination. Each encoded
            // value is added as the decimal string of a UInt64, always with the text pair "0x2c05"
            // and "0x03" and a short description. Unknown source objects and unhandled operand
            // modes end the call with a message-less Exception.
            MCManager.Models.DataTransformer dtrans = new MCManager.Models.DataTransformer();
            // A new EmclMacro is created on every call, so each caller receives its own object.
            // Its first entry is the comment-only instruction holding Comment.
            MCManager.Models.EmclMacro macro = new MCManager.Models.EmclMacro();

            //add the comment
            macro.Instructions.Add(new MCManager.Models.MacroInstruction("", "", "", Comment));

            //destination Index and SubIndex
            uint DestVarIndex = dtrans.getNumericValueU32(Index);
            // Index and SubIndex are parsed here for the bit fields. The same text goes to
            // getObjectByIndex below, so both uses describe the same object only if the text is
            // consistent.
            uint DestVarSubIndex = dtrans.getNumericValueU32(SubIndex);

            //destination data type (length (in Bytes))
            MCManager.Models.MCObject ObjType = _myMC.getObjectByIndex(Index, SubIndex);
            // An unknown destination ends generation early without an exception. The macro holds
            // only the comment entry, and Size keeps its previous value because no branch below
            // runs.
            if (ObjType == null)
            {
                return macro;
            }

            // The destination width in bytes (1, 2, 4 or 8) comes from GetDataLength. Only the
            // Constant encoding below uses it.
            int DestDataLength = GetDataLength(ObjType.DataType);

            //for constant operation the code is quite simple...
            if (Operation == ESetVariableOperationType.Constant)
            {
                //get the constant value
                Int64 constant = dtrans.getNumericValue64(ConstantValue);

                //create the instruction
                UInt64 instruction_value =
                            ((UInt64)(DestVarSubIndex) << 56) |
                            ((UInt64)(DestVarIndex) << 40) |
                            ((UInt64)(DestDataLength) << 36);
                // Only the low 32 bits of the constant are kept, so -1 becomes 0xFFFFFFFF and bits
                // above 31 are dropped. Example: Index 0x6040, SubIndex 0x00, a 2-byte destination
                // and constant 5 give (0x6040 << 40) | (2 << 36) | 5 = 0x0060402000000005.
                // SubIndex lands from bit 56, Index from bit 40, and the length in the four bits
                // from 36.
                instruction_value |= ((UInt64)(constant & (Int64)0xFFFFFFFF));
                // The constant case is a single encoded instruction with no accumulator steps.
                // Size is set to 1 right after it and is not incremented later.
                macro.Instructions.Add(new MCManager.Models.MacroInstruction
                    ("0x2c05", "0x03", instruction_value.ToString(), "Set Constant Value"));

                //set the macro function size
                Size = 1;
            }
            else
            {
                //to avoid compiling warnings
                //  "UInt64 instrValue = 0;"
                //Im going to use throws 
                //to keep correct the instructions that are not generate by the switch cases
                UInt64 instrValue;

                //for Variable based operations...
                //Source Variable
                uint SrcVarIndex = dtrans.getNumericValueU32(Variable1Index);
                // Variable1 is parsed for every non-constant operation. This includes Complement
                // with a Constant operand, whose complement step still encodes Variable1's fields.
                uint SrcVarSubIndex = dtrans.getNumericValueU32(Variable1SubIndex);

                //source data type
                MCManager.Models.MCObject sourceObject = _myMC.getObjectByIndex(Variable1Index, Variable1SubIndex);
                // The source lookup happens before any branch. A missing Variable1 object
                // therefore aborts every non-constant operation, including Complement with a
                // Constant operand.
                if(sourceObject == null)
                {
                    throw new Exception();
                }


                // Variable copies Variable1 into the destination. This load plus the shared final
                // write gives Size 2. Example: Variable1 0x2c00, SubIndex 0x03 contributes (0x03
                // << 16) | 0x2C00 = 0x32C00, ORed into the fixed base value.
                if(Operation == ESetVariableOperationType.Variable)
                {
                    //variable to destination
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Reg to Acc"));

                    // Size is set to 1 here and incremented after the branch. Variable ends at 2,
                    // while every other non-constant operation sets 2 and ends at 3.
                    Size = 1;
                }
                else if (Operation == ESetVariableOperationType.Add)
                {
                    //load source into accumulator
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    // Add always loads Variable1 first. The second instruction then adds either
                    // the constant or Variable2 to the accumulator.
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Var1 to Acc"));

                    //add[variables] value
                    if (AddOperands == ESetVariableAddOperands.ConstantVariable)
                    {
                        // The constant is converted and masked to its low 32 bits, the same
                        // treatment every constant gets in this method.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        //add constant to accumulator
                        instrValue = (UInt64)(0x012C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Add Acc with Constant"));
                    }
                    else
                    {
                        // Any AddOperands value other than ConstantVariable takes this branch. So
                        // Add never throws for an unmatched operand mode, while the other
                        // operations do.
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        // Variable2 must also be known to the controller. Otherwise a plain
                        // Exception ends generation and the partly built macro is discarded.
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }

                        // Variable2 uses the same layout as Variable1: SubIndex shifted left by 16
                        // bits, Index in the low bits. Only the fixed base value differs from the
                        // load step.
                        instrValue = (UInt64)(0x0A2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));

                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Add Acc with Variable"));
                    }

                    //setting function size
                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.Subtract)
                {
                    //subtract[variables] value
                    if (SubtractOperands == ESetVariableSubtractOperands.ConstantVariable)
                    {
                        // In ConstantVariable mode the constant is loaded into the accumulator
                        // first, and Variable1 is then subtracted from it, as the instruction
                        // labels state.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);

                        // Loading a constant uses a different fixed base value than the steps that
                        // combine a constant with the accumulator. It carries no variable fields.
                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));

                        instrValue = (UInt64)(0x102C014000000000 |
                                            ((UInt64)(SrcVarSubIndex) << 16) |
                                            ((UInt64)SrcVarIndex));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Substract register from accumulator"));
                    }
                    else if (SubtractOperands == ESetVariableSubtractOperands.VariableConstant)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //remove from accumulator constant value
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // VariableConstant reverses the roles: Variable1 is loaded first, and then
                        // the constant is subtracted with its own base value.
                        instrValue = (UInt64)(0x072C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Substract Constant from Acc"));
                    }
                    else if (SubtractOperands == ESetVariableSubtractOperands.VariableVariable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //remove[variables] value
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        // VariableVariable loads Variable1 and then subtracts Variable2. It uses
                        // the same base value as the register step of the ConstantVariable mode.
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        instrValue = (UInt64)(0x102C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Substract register from accumulator"));
                    }
                    else
                    {
                        // Any other SubtractOperands value throws before Size is assigned, so Size
                        // keeps its earlier value.
                        throw new Exception();
                    }

                    // Two instructions were added in every handled mode. The final write below
                    // brings Size to 3.
                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.Divide)
                {
                    //divide[variables] value
                    if (DivideOperands == ESetVariableDivideOperands.ConstantVariable)
                    {
                        // Divide mirrors Subtract. In ConstantVariable mode it loads the constant
                        // first and then applies the register step with Variable1.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);

                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));

                        instrValue = (UInt64)(0x0B2C014000000000 |
                                            ((UInt64)(SrcVarSubIndex) << 16) |
                                            ((UInt64)SrcVarIndex));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Divide register from accumulator"));
                    }
                    else if (DivideOperands == ESetVariableDivideOperands.VariableConstant)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //divide accumulator by constant value
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // VariableConstant divides the loaded Variable1 by the masked constant
                        // using its own base value.
                        instrValue = (UInt64)(0x022C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Divide Constant from Acc"));
                    }
                    else if (DivideOperands == ESetVariableDivideOperands.VariableVariable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //second variable
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // The VariableVariable register step reuses the base value of the
                        // ConstantVariable register step, with Variable2's fields in place of
                        // Variable1's.
                        instrValue = (UInt64)(0x0B2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Divide register from accumulator"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.Multiply)
                {
                    //multiply[variables] value
                    if (MultiplyOperands == ESetVariableMultiplyOperands.ConstantVariable)
                    {
                        // This method handles only ConstantVariable and VariableVariable for
                        // Multiply, and any other value throws. The constant mode loads the
                        // constant first, then applies the multiply step with Variable1.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);

                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));

                        instrValue = (UInt64)(0x0D2C014000000000 |
                                            ((UInt64)(SrcVarSubIndex) << 16) |
                                            ((UInt64)SrcVarIndex));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Multiply register from accumulator"));
                    }
                    else if (MultiplyOperands == ESetVariableMultiplyOperands.VariableVariable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //second variable
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // The second variable goes through the same multiply base value as the
                        // constant mode's register step.
                        instrValue = (UInt64)(0x0D2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Multiply register from accumulator"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.Absolute)
                {
                    //load source into accumulator
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    // Absolute takes a single input. It loads Variable1 and then applies an
                    // absolute step whose value also carries Variable1's SubIndex and Index.
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                    instrValue =
                                ((UInt64)0x132C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Absolute accumulator"));
                    //Size
                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.Complement)
                {
                    //complement [value]
                    if (ComplementOperands == ESetVariableComplementOperands.Constant)
                    {
                        //load source into accumulator
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // With a Constant operand the accumulator is loaded from the masked
                        // constant. Variable1 has still been parsed and looked up above, so it
                        // must exist anyway.
                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));
                    }
                    else if (ComplementOperands == ESetVariableComplementOperands.Variable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        // With a Variable operand, Variable1 is loaded instead. Either way exactly
                        // one load precedes the complement step.
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));
                    }
                    else
                    {
                        // An unhandled ComplementOperands value throws before the complement step
                        // is added.
                        throw new Exception();
                    }

                    // The complement step is shared by both modes and always encodes Variable1's
                    // SubIndex and Index, even when the constant was the value loaded.
                    instrValue =
                                ((UInt64)0x142C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Complement accumulator"));

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.AND)
                {
                    //load source into accumulator
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    // AND, OR and XOR each load Variable1 first, then combine the accumulator with
                    // either the constant or Variable2, giving two instructions before the final
                    // write.
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable Content"));

                    if (AndOperands == ESetVariableAndOperands.ConstantVariable)
                    {
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // The constant operand of AND is masked to 32 bits and ORed into that
                        // operation's base value.
                        instrValue = (UInt64)(0x052C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "AND Constant from Acc"));
                    }
                    else if (AndOperands == ESetVariableAndOperands.VariableVariable)
                    {
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);
                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // Variable2 for AND is encoded with the shared SubIndex << 16 | Index
                        // layout under its own base value.
                        instrValue = (UInt64)(0x0E2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "OR register from accumulator"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.OR)
                {
                    //load source into accumulator
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable Content"));

                    if (OrOperands == ESetVariableOrOperands.ConstantVariable)
                    {
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // The OR constant step follows the same masked-constant pattern as AND
                        // with its own base value.
                        instrValue = (UInt64)(0x062C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "OR Constant from Acc"));
                    }
                    else if (OrOperands == ESetVariableOrOperands.VariableVariable)
                    {
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);
                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // The OR register step carries Variable2 in the shared layout.
                        instrValue = (UInt64)(0x0F2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "OR register from accumulator"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.XOR)
                {
                    //load source into accumulator
                    instrValue =
                                ((UInt64)0x162C014000000000) |
                                ((UInt64)SrcVarSubIndex << 16) |
                                ((UInt64)SrcVarIndex);
                    macro.Instructions.Add(new MCManager.Models.MacroInstruction
                        ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable Content"));

                    if (XorOperands == ESetVariableXorOperands.ConstantVariable)
                    {
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // XOR with a constant uses the masked-constant layout, like AND and OR.
                        instrValue = (UInt64)(0x032C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "XOR Constant from Acc"));
                    }
                    else if (XorOperands == ESetVariableXorOperands.VariableVariable)
                    {
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);
                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // XOR with a register carries Variable2, using its own base value.
                        instrValue = (UInt64)(0x0C2C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "XOR register from accumulator"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.ShiftLeft)
                {
                    //shiftLeft[variables] value
                    if (ShiftLeftOperands == ESetVariableShiftLeftOperands.ConstantVariable)
                    {
                        // ShiftLeft handles three modes. ConstantVariable loads the constant and
                        // shifts by Variable1; VariableConstant shifts Variable1 by the constant;
                        // VariableVariable shifts Variable1 by Variable2.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);

                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));

                        instrValue = (UInt64)(0x112C014000000000 |
                                            ((UInt64)(SrcVarSubIndex) << 16) |
                                            ((UInt64)SrcVarIndex));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by register"));
                    }
                    else if (ShiftLeftOperands == ESetVariableShiftLeftOperands.VariableConstant)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //shift accumulator by constant value
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // The shift-by-constant step carries the masked constant as the shift
                        // amount.
                        instrValue = (UInt64)(0x082C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by constant"));
                    }
                    else if (ShiftLeftOperands == ESetVariableShiftLeftOperands.VariableVariable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //second variable
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        // The register shift step is the same base value as in the
                        // ConstantVariable mode, here with Variable2.
                        instrValue = (UInt64)(0x112C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by register"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else if (Operation == ESetVariableOperationType.ShiftRight)
                {
                    //shiftRight[variables] value
                    if (ShiftRightOperands == ESetVariableShiftRightOperands.ConstantVariable)
                    {
                        // ShiftRight mirrors ShiftLeft mode by mode, with its own base values for
                        // the register and constant shift steps.
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);

                        instrValue = (UInt64)(0x012C004000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Constant"));

                        instrValue = (UInt64)(0x122C014000000000 |
                                            ((UInt64)(SrcVarSubIndex) << 16) |
                                            ((UInt64)SrcVarIndex));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by register"));
                    }
                    else if (ShiftRightOperands == ESetVariableShiftRightOperands.VariableConstant)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //shift accumulator by constant value
                        Int64 Csource = dtrans.getNumericValue64(ConstantValue);
                        // The right-shift-by-constant step uses the masked constant in its low 32
                        // bits.
                        instrValue = (UInt64)(0x092C014000000000 | ((UInt64)(Csource & (Int64)0xFFFFFFFF)));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by constant"));
                    }
                    else if (ShiftRightOperands == ESetVariableShiftRightOperands.VariableVariable)
                    {
                        //load source into accumulator
                        instrValue =
                                    ((UInt64)0x162C014000000000) |
                                    ((UInt64)SrcVarSubIndex << 16) |
                                    ((UInt64)SrcVarIndex);
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Write Acc with Variable"));

                        //second variable
                        uint SrcVar2Index = dtrans.getNumericValueU32(Variable2Index);
                        uint SrcVar2SubIndex = dtrans.getNumericValueU32(Variable2SubIndex);

                        //source data type
                        MCManager.Models.MCObject sourceObject2 = _myMC.getObjectByIndex(Variable2Index, Variable2SubIndex);
                        if (sourceObject2 == null)
                        {
                            throw new Exception();
                        }
                        instrValue = (UInt64)(0x122C014000000000 |
                                            ((UInt64)(SrcVar2SubIndex) << 16) |
                                            ((UInt64)SrcVar2Index));
                        macro.Instructions.Add(new MCManager.Models.MacroInstruction
                            ("0x2c05", "0x03", instrValue.ToString(), "Shift Acc by register"));
                    }
                    else
                    {
                        throw new Exception();
                    }

                    Size = 2;
                }
                else
                {
                    // An Operation value with no branch above throws. Constant never reaches here
                    // because it was handled before the else.
                    throw new Exception();
                }

                //copy accumulator to the function operation
                Size += 1;
                // Every non-constant path ends here. Size has just gone from 1 or 2 to 2 or 3, and
                // the accumulator is written to the destination encoded as DestVarSubIndex << 16 |
                // DestVarIndex. For the default 0x6040, SubIndex 0x00, that part is 0x6040.
                instrValue =
                            ((UInt64)0x152C014000000000) |
                            ((UInt64)DestVarSubIndex << 16) |
                            ((UInt64)DestVarIndex);
                macro.Instructions.Add(new MCManager.Models.MacroInstruction
                    ("0x2c05", "0x03", instrValue.ToString(), "Write Acc to Variable"));
            }


            //returns the macro
            return macro;
        }

        /// <summary>
        /// Assigning Operation to itself reruns its whole setter: PropertyChanged for Operation and
        /// Description, the full metadata rewrite, and the delegate when _bDelegateActive is true.
        /// It reapplies the rules for this object's current values without changing any of them.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            Operation = Operation;
        }

        /// <summary>
        /// Changes the label a generated form shows for a property by editing its DisplayAttribute
        /// in place, reached through TypeDescriptor for the type rather than the instance. The
        /// property must exist and carry a DisplayAttribute; otherwise descriptor or
        /// displayAttribute is null and the next access throws.
        /// </summary>
        private void SetFieldName(string sPropertyName, string sNameValue)
        {
            // Get the property descriptor at runtime
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];

            // Get the DisplayAttribute applied to the property
            DisplayAttribute displayAttribute = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];

            // Change Name property of DisplayAttribute
            if (displayAttribute.Name != sNameValue)
                displayAttribute.Name = sNameValue;
        }

        /// <summary>
        /// Same lookup as SetFieldName, but changes Order, which places a field relative to the
        /// others. It is used to move ConstantValue and the Variable1 pair between positions 5, 6
        /// and 7.
        /// </summary>
        private void SetFieldOrder(string sPropertyName, int i32OrderValue)
        {
            // Get the property descriptor at runtime
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];

            // Get the DisplayAttribute applied to the property
            DisplayAttribute displayAttribute = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];

            // Change Order property of DisplayAttribute
            if (displayAttribute.Order != i32OrderValue)
                displayAttribute.Order = i32OrderValue;
        }

        /// <summary>
        /// Same lookup again, toggling AutoGenerateField. This is the DataAnnotations switch for
        /// whether a field is generated automatically in UI, the same flag the fixed metadata
        /// properties of this class set to false.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // Get the property descriptor at runtime
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];

            // Get the DisplayAttribute applied to the property
            DisplayAttribute displayAttribute = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];

            // Change AutoGenerateField property of DisplayAttribute
            if (displayAttribute.AutoGenerateField != bVisible)
                displayAttribute.AutoGenerateField = bVisible;
        }

        /// <summary>
        /// Makes visible only the operand selector that belongs to operationType and hides the
        /// other nine. Variable, Absolute and Constant have no selector, so all ten are hidden for
        /// them. It then recomputes the value fields, and that step calls the delegate.
        /// </summary>
        private void SetFieldsVisibilityByOperation(ESetVariableOperationType operationType)
        {
            //reset all visibility and fields static config
            //visible variables to config by operation
            bool bAddVisible = false;
            bool bMultiplyVisible = false;
            bool bAndVisible = false;
            bool bOrVisible = false;
            bool bXorVisible = false;
            bool bSubtractVisible = false;
            bool bDivideVisible = false;
            bool bSShiftLeftVisible = false;
            bool bSShiftRightVisible = false;
            bool bComplementVisible = false;
            // Operations without a case here leave every flag false, which hides all operand
            // selectors.
            switch (operationType)
            {
                case ESetVariableOperationType.Complement:
                    bComplementVisible = true;
                    break;
                case ESetVariableOperationType.Add:
                    bAddVisible = true;
                    break;
                case ESetVariableOperationType.Multiply:
                    bMultiplyVisible = true;
                    break;
                case ESetVariableOperationType.AND:
                    bAndVisible = true;
                    break;
                case ESetVariableOperationType.OR:
                    bOrVisible = true;
                    break;
                case ESetVariableOperationType.XOR:
                    bXorVisible = true;
                    break;
                case ESetVariableOperationType.Subtract:
                    bSubtractVisible = true;
                    break;
                case ESetVariableOperationType.Divide:
                    bDivideVisible = true;
                    break;
                case ESetVariableOperationType.ShiftLeft:
                    bSShiftLeftVisible = true;
                    break;
                case ESetVariableOperationType.ShiftRight:
                    bSShiftRightVisible = true;
                    break;
            }
            //set operational variables visibility
            SetFieldVisible("AddOperands", bAddVisible);
            // All ten selectors are written on every call, so a selector shown for an earlier
            // operation is always hidden again.
            SetFieldVisible("MultiplyOperands", bMultiplyVisible);
            SetFieldVisible("AndOperands", bAndVisible);
            SetFieldVisible("OrOperands", bOrVisible);
            SetFieldVisible("XorOperands", bXorVisible);
            SetFieldVisible("SubtractOperands", bSubtractVisible);
            SetFieldVisible("DivideOperands", bDivideVisible);
            SetFieldVisible("ShiftLeftOperands", bSShiftLeftVisible);
            SetFieldVisible("ShiftRightOperands", bSShiftRightVisible);
            SetFieldVisible("ComplementOperands", bComplementVisible);

            //sets the visibility by operands
            SetFieldsVisibilityByOperands(operationType);
        }

        /// <summary>
        /// Decides which of ConstantValue, Variable1 and Variable2 are shown, in what order, and
        /// how the Variable1 pair is labelled. It uses the operation and its operand property,
        /// writes the result into the DisplayAttributes, and finally calls the delegate if
        /// _bDelegateActive. Every call starts from fixed defaults, so the outcome depends only on
        /// current values.
        /// </summary>
        private void SetFieldsVisibilityByOperands(ESetVariableOperationType operationType)
        {
            //first set the fields configuration!! all by "clean" parameters
            //initialize fields positions and constants
            int constValuePos = 5;
            // The default layout puts Constant Value at 5, ahead of Variable 1 Index at 6 and
            // SubIndex at 7. The Variable 2 fields keep their attribute orders 8 and 9.
            int var1IndePos = 6;
            int var1subIndePos = 7;
            //reset all visibility and fields static config
            //visible variables to config by operands
            bool bConstVisible = false;
            // All value fields start hidden, and each case turns on exactly the ones its mode
            // needs. An unmatched operand value shows none.
            bool bVariable1Visible = false;
            bool bVariable2Visible = false;
            //field n. 1 default name for complement, absolute, variable and shiftright operations
            string variable1index_name = "Variable 1 Index";
            // The numbered labels remain only when Variable2 is also shown. Single-variable cases
            // rename the pair to "Variable Index" and "Variable SubIndex".
            string variable1subindex_name = "Variable 1 SubIndex";

            switch (operationType)
            {
                case ESetVariableOperationType.Complement:
                    // If ComplementOperands matches neither case, no value field is shown for
                    // Complement.
                    switch (ComplementOperands)
                    {
                        case ESetVariableComplementOperands.Constant:
                            bConstVisible = true;
                            break;
                        case ESetVariableComplementOperands.Variable:
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                    }
                    break;
                case ESetVariableOperationType.Add:
                    switch (AddOperands)
                    {
                        // Constant-plus-variable modes show the constant and one variable under
                        // the unnumbered labels, in default order: constant first.
                        case ESetVariableAddOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        // Two-variable modes show both variable pairs with their numbered labels
                        // and hide the constant.
                        case ESetVariableAddOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.Multiply:
                    switch (MultiplyOperands)
                    {
                        case ESetVariableMultiplyOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableMultiplyOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.AND:
                    switch (AndOperands)
                    {
                        case ESetVariableAndOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableAndOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.OR:
                    switch (OrOperands)
                    {
                        case ESetVariableOrOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableOrOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.XOR:
                    switch (XorOperands)
                    {
                        case ESetVariableXorOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableXorOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.Subtract:
                    switch (SubtractOperands)
                    {
                        case ESetVariableSubtractOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        // VariableConstant swaps the order so the variable comes first. Example:
                        // Subtract with VariableConstant shows Variable Index at 5, Variable
                        // SubIndex at 6 and Constant Value at 7, with Variable2 hidden.
                        case ESetVariableSubtractOperands.VariableConstant:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            //customize fields position and constants
                            var1IndePos = 5;
                            var1subIndePos = 6;
                            constValuePos = 7;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableSubtractOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.Divide:
                    switch (DivideOperands)
                    {
                        case ESetVariableDivideOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableDivideOperands.VariableConstant:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            //customize fields position and constants
                            var1IndePos = 5;
                            var1subIndePos = 6;
                            constValuePos = 7;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableDivideOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.ShiftLeft:
                    switch (ShiftLeftOperands)
                    {
                        case ESetVariableShiftLeftOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableShiftLeftOperands.VariableConstant:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            //customize fields position and constants
                            var1IndePos = 5;
                            var1subIndePos = 6;
                            constValuePos = 7;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableShiftLeftOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                case ESetVariableOperationType.ShiftRight:
                    switch (ShiftRightOperands)
                    {
                        case ESetVariableShiftRightOperands.ConstantVariable:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableShiftRightOperands.VariableConstant:
                            bConstVisible = true;
                            bVariable1Visible = true;
                            //customize fields position and constants
                            var1IndePos = 5;
                            var1subIndePos = 6;
                            constValuePos = 7;
                            variable1index_name = "Variable Index";
                            variable1subindex_name = "Variable SubIndex";
                            break;
                        case ESetVariableShiftRightOperands.VariableVariable:
                            bVariable1Visible = true;
                            bVariable2Visible = true;
                            break;
                    }
                    break;
                // Variable and Absolute share one input, Variable1, under the unnumbered labels.
                case ESetVariableOperationType.Variable:
                case ESetVariableOperationType.Absolute:
                    bVariable1Visible = true;
                    variable1index_name = "Variable Index";
                    variable1subindex_name = "Variable SubIndex";
                    break;
                // Constant shows only Constant Value, at its default order 5.
                case ESetVariableOperationType.Constant:
                    //constant
                    bConstVisible = true;
                    break;
            }

            //set fields positions and constants
            SetFieldOrder("ConstantValue", constValuePos);
            // Orders are written on every call, so a VariableConstant layout is undone as soon as
            // another mode or operation is chosen.
            SetFieldOrder("Variable1Index", var1IndePos);
            SetFieldOrder("Variable1SubIndex", var1subIndePos);
            //set fields names
            SetFieldName("Variable1Index", variable1index_name);
            // Names are also rewritten every time. Switching from a single-variable mode to a
            // two-variable mode restores "Variable 1 Index" and "Variable 1 SubIndex".
            SetFieldName("Variable1SubIndex", variable1subindex_name);

            //set variables visibilty
            SetFieldVisible("ConstantValue", bConstVisible);
            // Each Variable pair shares one flag, so an index field is never shown without its
            // subindex.
            SetFieldVisible("Variable1Index", bVariable1Visible);
            SetFieldVisible("Variable1SubIndex", bVariable1Visible);
            SetFieldVisible("Variable2Index", bVariable2Visible);
            SetFieldVisible("Variable2SubIndex", bVariable2Visible);

            //To call changed size function
            if (_bDelegateActive)
            {
                // Runs after every operation or operand change while the flag is on, even when the
                // visible layout did not change. The delegate must be non-null whenever
                // _bDelegateActive is true, or this call throws.
                _changedValuesDelegate();
            }
        }

        //Data types auxiliar functions
        private int GetDataLength(MCManager.Models.DataTypeValue dtValue)
        {
            //Get source and destination variable sizes
            switch (dtValue)
            {
                // Maps each signed or unsigned integer type to its width in bytes: 8, 16, 32 and
                // 64 bits give 1, 2, 4 and 8. The widest value, 8, still fits the four-bit length
                // field of the constant encoding.
                case MCManager.Models.DataTypeValue.INTEGER8:
                    //1 Byte
                    return 1;
                case MCManager.Models.DataTypeValue.INTEGER16:
                    //2 Bytes
                    return 2;
                case MCManager.Models.DataTypeValue.INTEGER32:
                    //4 Byte
                    return 4;
                case MCManager.Models.DataTypeValue.INTEGER64:
                    //8 Byte
                    return 8;
                case MCManager.Models.DataTypeValue.UNSIGNED8:
                    //1 Bytes
                    return 1;
                case MCManager.Models.DataTypeValue.UNSIGNED16:
                    //2 Byte
                    return 2;
                case MCManager.Models.DataTypeValue.UNSIGNED32:
                    //4 Byte
                    return 4;
                case MCManager.Models.DataTypeValue.UNSIGNED64:
                    //8 Byte
                    return 8;
                // Any other DataTypeValue is treated as 4 bytes.
                default:
                    //4 Byte
                    return 4;
            }
        }
        #endregion 
    }
}

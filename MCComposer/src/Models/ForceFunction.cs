/*
 * Builds one force step of a composed motion program, whose instructions set the target torque,
 * and exposes its settings to a property grid. The constructors assign fields through the public
 * setters, so each change raises property notifications. Setting TargetForceMethod also switches
 * which input fields the grid generates and then calls the parent's refresh delegate. getMacroCode
 * turns the current settings into an EmclMacro: a comment line, one or two lines that load the
 * target value, and a fixed three-line call sequence, with Size recomputed along the way. In
 * Variable mode it also checks the chosen register against the controller given at construction.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Telerik.Windows.Controls;

using MCComposer.ViewModels;
using MCManager.Models;

namespace MCComposer.Models
{
    /// <summary>
    /// Properties marked AutoGenerateField = false stay out of the generated grid fields; only the
    /// target, register and wait-mode properties are meant for display, and SetFieldVisible
    /// switches three of them on or off at run time.
    /// </summary>
    public class ForceFunction : ViewModelBase, IComposerFunction
    {
        #region private members

        /// <summary>
        /// Called by SetFieldVisible to make the parent redraw the grid; it is invoked without a
        /// null check, so it must be set before any visibility change runs with _bDelegateActive
        /// true.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private UInt16 _u16Size = 0;
        private string _sComment = "";
        private UInt16 _u16Instruction = 0x2c03;

        private string _sLabel = "";
        /// <summary>
        /// Chooses which source getMacroCode encodes: the typed constant, or a controller register
        /// given by index and subindex.
        /// </summary>
        private EForceFunctionTargetForce _targetForceMethod = EForceFunctionTargetForce.Constant;
        /// <summary>
        /// Kept as text and converted by DataTransformer only inside getMacroCode, not when it is
        /// set.
        /// </summary>
        private string _sTargetForce = "";


        /// <summary>
        /// Register address as text such as "0x606C"; used for the controller lookup and, once
        /// converted, as the low bits of the load instruction.
        /// </summary>
        private string _registerForceIndex = "";
        private string _registerForceSubIndex = "";
        private EForceFunctionWaitMode _waitMode = EForceFunctionWaitMode.TargetReached;

        /// <summary>
        /// Gates the Delegate call in SetFieldVisible so that a batch of visibility changes
        /// triggers a single parent refresh; it starts false and
        /// SetFieldsVisibilityByTargetCondition sets it true at the end of each batch.
        /// </summary>
        private bool _bDelegateActive = false;
        /// <summary>
        /// Controller whose objects getMacroCode looks up in Variable mode; there is no setter, so
        /// it is fixed at construction.
        /// </summary>
        private MotionController _myMC;
        #endregion

        #region constructors

        /// <summary>
        /// valuesDelegate must not be null, because assigning TargetForceMethod below reruns the
        /// visibility logic, which ends by calling it; mc is only needed once getMacroCode runs in
        /// Variable mode.
        /// </summary>
        public ForceFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            DataTransformer dt = new DataTransformer();

            // Defaults: active, constant target "0", register 0x606C/0x00 already filled in for
            // Variable mode, and wait until the target is reached.
            Active = true;
            Label = "";
            TargetForceMethod = EForceFunctionTargetForce.Constant;
            TargetForceConstant = "0";
            RegisterForceIndex = "0x606C";
            RegisterForceSubIndex = "0x00";
            WaitMode = EForceFunctionWaitMode.TargetReached;

            // The returned macro is discarded; the call only sets Size, which ends at 4 for this
            // constant default (one load line plus three call lines).
            getMacroCode();
            _bDelegateActive = true;
        }
        /// <summary>
        /// Copies every setting from another ForceFunction through the setters. The cast throws for
        /// any other IComposerFunction, and a null source fails on first member access; both are
        /// rethrown wrapped in one exception, with the original as inner exception.
        /// </summary>
        public ForceFunction(IComposerFunction origin_func)
        {
            try
            {
                this._myMC = ((ForceFunction)origin_func).SelectedController;
                DataTransformer dt = new DataTransformer();

                this.Active = ((ForceFunction)origin_func).Active;
                // The delegate is copied before TargetForceMethod because that setter's visibility
                // update invokes it.
                this.Delegate = ((ForceFunction)origin_func).Delegate;
                // Size is taken over as stored, since getMacroCode is not called here.
                this.Size = ((ForceFunction)origin_func).Size;
                this.Comment = ((ForceFunction)origin_func).Comment;

                this.Label = ((ForceFunction)origin_func).Label;
                this.TargetForceMethod = ((ForceFunction)origin_func).TargetForceMethod;
                this.TargetForceConstant = ((ForceFunction)origin_func).TargetForceConstant;
                this.RegisterForceIndex = ((ForceFunction)origin_func).RegisterForceIndex;
                this.RegisterForceSubIndex = ((ForceFunction)origin_func).RegisterForceSubIndex;
                this.WaitMode = ((ForceFunction)origin_func).WaitMode;
            }
            catch (Exception ex) { throw new Exception("Unable to create function by copy", ex); }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Read-only, so the copy constructor can pass the same controller to the new instance.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get{ return _myMC; }
        }
        /// <summary>
        /// Determines if the current function is active and will be send to conpile or not
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get
            {
                return _bIsActive;
            }
            set
            {
                _bIsActive = value;
                OnPropertyChanged("Active");
            }
        }
        /// <summary>
        /// Stores the delegate that will call the parent's method to refresh fields display according current values
        /// </summary>
        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get
            {
                return _changedValuesDelegate;
            }
            set
            {
                _changedValuesDelegate = value;
                OnPropertyChanged("Delegate");
            }
        }
        /// <summary>
        /// Get the name of the function
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Name
        {
            get { return "Force Function"; }
        }
        /// <summary>
        /// Generate the description of function according the current values of it's parameters
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }
        /// <summary>
        /// Get the Function type (Force, Macro, Profiled or Wait
        /// </summary>
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Force; }
        }
        /// <summary>
        /// Get the type of function as a string
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            // Reads the DescriptionAttribute on the EFunctionType.Force enum member through
            // reflection and returns its text; without such an attribute it falls back to the
            // member name "Force".
            get
            {
                string str = Type.ToString();

                FieldInfo fi = Type.GetType().GetField(Type.ToString());

                DescriptionAttribute[] attributes =
                    (DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    str = attributes[0].Description;
                }

                return str;

            }
        }
        /// <summary>
        /// Instruction value calculated and to be compiled
        /// </summary>
        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get { return _u16Instruction; }
            set { _u16Instruction = value; OnPropertyChanged("Instruction"); }
        }
        /// <summary>
        /// Stores the label name for the function
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Label { get { return _sLabel; } set { _sLabel = value; OnPropertyChanged("Label"); } }
        /// <summary>
        /// Stores the number of bytes the function requires
        /// </summary>
        [Display(AutoGenerateField = false)]
        public UInt16 Size { get { return _u16Size; } set { _u16Size = value; OnPropertyChanged("Size"); } }
        /// <summary>
        /// Stores a comment order to identify the function after compiling
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Comment { get { return _sComment; } set { _sComment = value; OnPropertyChanged("Comment"); } }

        [Display(Name = "Target Force", Order = 1)]
        public EForceFunctionTargetForce TargetForceMethod
        {
            get { return _targetForceMethod; }
            // Visibility is updated before the notifications so the grid redraws with the right
            // fields; the macro and Size are not rebuilt here and stay as last computed until
            // getMacroCode runs again.
            set
            {
                _targetForceMethod = value;
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetForceMethod");
                OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Target Force Value (‰r)", Order = 2)]
        public string TargetForceConstant
        {
            get { return _sTargetForce; }
            set
            {
                _sTargetForce = value;
                OnPropertyChanged("TargetForceConstant");
                // Each editable setter also raises Description, so anything bound to the summary
                // text re-reads it.
                OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterForceIndex
        {
            get { return _registerForceIndex; }
            set
            {
                _registerForceIndex = value;
                OnPropertyChanged("RegisterForceIndex");
                OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable SubIndex", Order = 4)]
        public string RegisterForceSubIndex
        {
            get { return _registerForceSubIndex; }
            set
            {
                _registerForceSubIndex = value;
                OnPropertyChanged("RegisterForceSubIndex");
                OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Wait Mode", Order = 6)]
        public EForceFunctionWaitMode WaitMode
        {
            get { return _waitMode; }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
                OnPropertyChanged("Description");
            }
        }
        #endregion


        #region public methods

        /// <summary>
        /// Rebuilds the instruction list from the current fields on every call. Constant mode
        /// yields 5 entries and Size 4; Variable mode yields 6 entries and Size 5, because Size
        /// leaves out the leading comment line. Variable mode throws if the controller has no
        /// object at the given index and subindex.
        /// </summary>
        public EmclMacro getMacroCode()
        {


            int n32TargetForce;
            Int64 i64Code;
            MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
            MCManager.Models.EmclMacro macroCode = new MCManager.Models.EmclMacro();
            // Reset first so repeated calls do not keep adding to the previous count.
            Size = 0;
            // The first entry carries only the user comment and no code, which is why it is not
            // counted in Size.
            macroCode.Instructions.Add(new MCManager.Models.MacroInstruction("", "", "", _sComment));
            if (_targetForceMethod == EForceFunctionTargetForce.Constant)
            {
                n32TargetForce = dt.getNumericValue32(_sTargetForce);
                // The int & uint mask is computed as a 64-bit value, keeping only the low 32 bits
                // of the sign-extended target before it is merged with the fixed upper bits. For
                // 100 this gives 0x0060712000000064; for -1 it gives 0x00607120FFFFFFFF.
                i64Code = 0x0060712000000000 | (n32TargetForce & 0xFFFFFFFF);
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Code.ToString(), "Set Target Torque"));
                Size += 1;
            }
            else
            {
                UInt64 u64Code;
                UInt64 idx = dt.getNumericValueU32(_registerForceIndex);
                UInt64 subidx = dt.getNumericValueU32(_registerForceSubIndex);


                // The register must exist on the controller: a null result aborts with a bare
                // Exception before any code is built, and _myMC must be set for this branch.
                MCManager.Models.MCObject targetObject = _myMC.getObjectByIndex(_registerForceIndex, _registerForceSubIndex);
                if (targetObject == null) throw new Exception();

                // Packs the register address into the load instruction, with the subindex shifted
                // up by 16 bits and the index in the low 16 bits, both ORed into the fixed upper
                // bits. Index 0x606C and subindex 0x01 give 0x162C01400001606C.
                ulong u64Variable = dt.getNumericValueU64(_registerForceSubIndex);
                u64Variable = u64Variable << 16;
                idx = dt.getNumericValueU64(_registerForceIndex);
                u64Code = 0x162C014000000000 | u64Variable | idx;

                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64Code.ToString(), "Write register to Acc"));
                // Copies the value just loaded into the target-torque object, so this line must
                // stay after the load line.
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C014000006071", "Write Acc to Target Torque"));
                Size += 2;
            }
            // Tail shared by both modes: the call, its wait-mode parameter and the final call
            // line, counted as 3 in Size.
            macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000002", "Call to Torque Function"));
            // Only TargetReached selects the waiting parameter; any other WaitMode value emits the
            // no-wait variant.
            if (_waitMode == EForceFunctionWaitMode.TargetReached)
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Torque Parameter = Mode Wait Reached"));
            else
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Torque Parameter = Mode None Wait"));
            macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            Size += 3;
            return macroCode;
        }
        /// <summary>
        /// Forces all fields of displayname get called for refreshing their values
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            // Assigning the property to itself reruns its setter, which reapplies field
            // visibility, calls the parent delegate once and raises TargetForceMethod and
            // Description.
            TargetForceMethod = TargetForceMethod;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Summary of the current target, for example "Target Force: 0" for the defaults or "Target
        /// Force: 0x606C-0x00" in Variable mode; any other enum value gives an empty string.
        /// </summary>
        private string GetDescription()
        {
            string sDescription = "";

            if (TargetForceMethod == EForceFunctionTargetForce.Constant)
            {
                sDescription = "Target Force: " + TargetForceConstant.ToString();
            }
            else if (TargetForceMethod == EForceFunctionTargetForce.Variable)
            {
                sDescription = "Target Force: " + RegisterForceIndex + "-" + RegisterForceSubIndex;
            }

            return sDescription;
        }



        /// <summary>
        /// Shows or hides a grid field by editing the AutoGenerateField flag on the property's
        /// DisplayAttribute. The descriptor is looked up from the type and not from this instance,
        /// so the flag is not tied to one object. The name must be one of this class's properties
        /// that carry a DisplayAttribute, which holds for every caller.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {

            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];

            DisplayAttribute attrib = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            attrib.AutoGenerateField = bVisible;

            //Calls the method that refresh fields contained in Selected Node Properties Grid
            if (_bDelegateActive)
                Delegate();

        }
        /// <summary>
        /// Maps the target source to visibility: Constant shows only the constant, Variable shows
        /// only the two register fields, and any other value hides all three. The delegate is muted
        /// for the first two updates and re-enabled before the last one, so the parent refreshes
        /// once, after all three flags are set. Because the method always ends with the flag set,
        /// it enables the delegate during construction as well.
        /// </summary>
        private void SetFieldsVisibilityByTargetCondition(EForceFunctionTargetForce targetCondition)
        {

            bool bVisConstant = false;
            bool bVisVariable = false;

            switch (targetCondition)
            {
                case EForceFunctionTargetForce.Constant:
                    bVisConstant = true;
                    bVisVariable = false;
                    break;

                case EForceFunctionTargetForce.Variable:
                    bVisConstant = false;
                    bVisVariable = true;
                    break;
            }

            _bDelegateActive = false;
            SetFieldVisible("TargetForceConstant", bVisConstant);
            SetFieldVisible("RegisterForceIndex", bVisVariable);
            _bDelegateActive = true;
            SetFieldVisible("RegisterForceSubIndex", bVisVariable);

        }
        #endregion

    }
}

/*
 * Models one position-move step of a macro for the composer, whose editable properties feed both a
 * property grid and the instruction list built by getMacroCode. Every setter raises a change
 * notification, and setters whose value appears in the summary text also raise one for
 * Description. Choosing a constant or a variable target decides which input fields the grid shows,
 * by editing the properties' Display attributes through TypeDescriptor, and then calls the
 * changed-values delegate once. getMacroCode turns the current settings into a comment entry, one
 * or two target-writing words and five configuration words, and stores the word count in Size.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using MCManager.Models;
using System.ComponentModel;
using System.Resources;
using System.Reflection;

namespace MCComposer.Models
{
    /*  =======================
     *  Description: Class for control the IComposerFunction interface impelemted by PositionFunction
     *  with its own properties
     *  ==========================
     */
    public class PositionFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Callback run after field visibility changes; it must be set before TargetPositonMethod
        /// is first assigned, because that setter ends up calling it.
        /// </summary>
        private OnChangedValuesDelegate            _changedValuesDelegate;
        private bool                               _bIsActive;
        private UInt16                             _u16Size;
        private String                             _sComment;
        private UInt16                             _u16Instruction;
        private String                             _sLabel;

        private EPositionFunctionMethod            _mode;
        private EPositionFunctionTargetPositon     _targetPositionMethod;
        private String                             _targetPosition;
        private String                             _registerPositionIndex;
        private String                             _registerPositionSubIndex;
        private EPositionFunctionSetPointMode      _setpointMode;
        private EPositionFunctionWaitMode          _waitMode;

        /// <summary>
        /// Gates the callback inside SetFieldVisible so that a batch of visibility changes fires it
        /// only once; it stays true after the first batch.
        /// </summary>
        private Boolean _bDelegateActive = false;
        /// <summary>
        /// Controller that getMacroCode queries to check that a variable target register exists.
        /// </summary>
        private MotionController _myMC = null;
        /*  ========================
         *  Description: constructor method
         *  ========================
         */
        #region constructor
        public PositionFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // Assigned first because the TargetPositonMethod assignment below calls this delegate
            // through SetFieldsVisibilityByTargetCondition.
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            DataTransformer data_transf = new DataTransformer();
            //Init format properties
            Active = true;
            Label = "";

            //Init macro properties
            Mode = EPositionFunctionMethod.Absolute;
            // Besides storing the value, this setter shows the constant field and hides the two
            // register fields.
            TargetPositonMethod = EPositionFunctionTargetPositon.Constant;
            TargetPositionConstant = "0";
            RegisterPositionIndex = "0x6064";
            RegisterPositionSubIndex = "0x00";
            SetpointMode = EPositionFunctionSetPointMode.Immediate;
            WaitMode = EPositionFunctionWaitMode.TargetReached;

            // Called only for its side effect of setting Size, which becomes 6 with the constant
            // target chosen above; the returned macro is discarded.
            this.getMacroCode();
        }

        /// <summary>
        /// Copy constructor. origin_func must be a PositionFunction, otherwise the cast fails and
        /// the error is rethrown wrapped with the message below; Size is copied as it is, not
        /// recomputed.
        /// </summary>
        public PositionFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((PositionFunction)origin_func).SelectedController;
                Active = ((PositionFunction)origin_func).Active;
                // Delegate is copied before TargetPositonMethod because that setter invokes it.
                Delegate = ((PositionFunction)origin_func).Delegate;
                Size = ((PositionFunction)origin_func).Size;
                Comment = ((PositionFunction)origin_func).Comment;
                Label = ((PositionFunction)origin_func).Label;
                Mode = ((PositionFunction)origin_func).Mode;
                TargetPositonMethod = ((PositionFunction)origin_func).TargetPositonMethod;
                TargetPositionConstant = ((PositionFunction)origin_func).TargetPositionConstant;
                RegisterPositionIndex = ((PositionFunction)origin_func).RegisterPositionIndex;
                RegisterPositionSubIndex = ((PositionFunction)origin_func).RegisterPositionSubIndex;
                SetpointMode = ((PositionFunction)origin_func).SetpointMode;
                WaitMode = ((PositionFunction)origin_func).WaitMode;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create function by copy", e);
            }
        }
        #endregion constructor

        //**************************** PROPERTIES ***********************************
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
        }

        /// <summary>
        /// AutoGenerateField = false keeps a property out of the generated grid; properties given a
        /// Name and an Order are shown with that label in ascending Order.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public Boolean Active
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
        public String Name
        {
            get { return "Position Function"; }
        }
        [Display(AutoGenerateField = false)]
        public String Description
        {
            get { return GetDescription(); }
        }
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Position; }
        }
        [Display(AutoGenerateField = false)]
        public String TypeString
        {
            get
            {
                String value = Type.ToString();
                // Looks up the enum member by its name so that its DescriptionAttribute text can
                // be returned; when the member carries none, the plain enum name is returned.
                FieldInfo fi = Type.GetType().GetField(Type.ToString());
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    value = attributes[0].Description;
                }
                return value;
            }
        }
        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get { return _u16Instruction; }
            set
            {
                _u16Instruction = value; 
                OnPropertyChanged("Instruction");
            }
        }
        [Display(AutoGenerateField = false)]
        public String Label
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
            get { return _u16Size; }
            set
            {
                _u16Size = value;
                OnPropertyChanged("Size");
            }
        }
        [Display(AutoGenerateField = false)]
        public String Comment
        {
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }
        [Display(Name = "Mode", Order=1)]
        public EPositionFunctionMethod Mode
        {
            // The setter also raises Description because the summary text starts with the mode.
            get { return _mode; }
            set
            {
                _mode = value;
                this.OnPropertyChanged("Mode");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Target Position", Order = 2)]
        public EPositionFunctionTargetPositon TargetPositonMethod
        {
            get { return _targetPositionMethod; }
            set
            {
                _targetPositionMethod = value;
                // Visibility is updated before the notifications are raised, so listeners see the
                // new field layout.
                SetFieldsVisibilityByTargetCondition(value);
                this.OnPropertyChanged("TargetPositonMethod");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Target Position Value (c)", Order = 3)]
        public String TargetPositionConstant
        {
            get { return _targetPosition; }
            set
            {
                _targetPosition = value;
                this.OnPropertyChanged("TargetPositionConstant");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable Index", Order = 4)]
        public String RegisterPositionIndex
        {
            get { return _registerPositionIndex; }
            set
            {
                _registerPositionIndex = value;
                this.OnPropertyChanged("RegisterPositionIndex");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable SubIndex", Order = 5)]
        public String RegisterPositionSubIndex
        {
            get { return _registerPositionSubIndex; }
            set
            {
                _registerPositionSubIndex = value;
                this.OnPropertyChanged("RegisterPositionSubIndex");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Setpoint Mode", Order = 9)]
        public EPositionFunctionSetPointMode SetpointMode
        {
            // Neither SetpointMode nor WaitMode appears in the summary, so these setters raise no
            // Description notification.
            get { return _setpointMode; }
            set
            {
                _setpointMode = value;
                this.OnPropertyChanged("SetpointMode");
            }
        }
        [Display(Name = "Wait Mode", Order = 10)]
        public EPositionFunctionWaitMode WaitMode
        {
            get { return _waitMode; }
            set
            {
                _waitMode = value;
                this.OnPropertyChanged("WaitMode");
            }
        }
        //******************************** METHODS ******************************
        /*  =========================
         *  Description: PROGRAMMING METHODS OVERWRITTEN
         *  ==========================
         */
        #region Programming Methods
        //To get emcl ASM
        public EmclMacro getMacroCode()
        {
            int i32_data = 0;
            Int64 i64_instruction = 0;
            DataTransformer data_transf = new DataTransformer();
            // Size counts instruction words and leaves out the leading comment-only entry; it is
            // reset here because getMacroCode can run many times on one object.
            EmclMacro emcl_macro = new EmclMacro();

            //Size in dwords of Emcl Program
            this.Size = 0;

            //****************************** CODIFICATE CODE **********************************/
            emcl_macro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));
            // OPTIONS PARAMETERS 

            //TARGET POSITION
            if (this._targetPositionMethod == EPositionFunctionTargetPositon.Constant)
            {
                //CONSTANT TYPE
                //calcule value
                i32_data = data_transf.getNumericValue32(this._targetPosition);
                // Keeps the low 32 bits of the signed value under the fixed upper half. If the
                // text parses to 100, the word is 0x00607A4000000064; for -1 the mask, which
                // widens the operation to long, drops the sign extension, so the low half is
                // 0xFFFFFFFF.
                i64_instruction = 0x00607A4000000000 | (i32_data & 0xFFFFFFFF);
                // The word is passed as its decimal text, while the fixed words below are written
                // as hex literals.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64_instruction.ToString(), "Set Target Position"));
                this.Size += 1;
            }
            else
            {
                //VARIABLE TYPE
                ulong u64_data = data_transf.getNumericValueU32(this._registerPositionIndex);
                ulong subindex = data_transf.getNumericValueU32(this._registerPositionSubIndex);
                // A missing index/subindex pair on the selected controller aborts generation with
                // an exception that callers must handle.
                MCObject obj = this._myMC.getObjectByIndex(this._registerPositionIndex, this._registerPositionSubIndex);
                //if value not found in dictionary raise an exception
                if (obj == null)
                {
                    throw new Exception();
                }
                // The subindex goes to bit 16 and up, the index into the low 16 bits. Index 0x6064
                // with subindex 0x01 gives 0x162C014000016064.
                subindex = data_transf.getNumericValueU64(this._registerPositionSubIndex) << 16;
                u64_data = data_transf.getNumericValueU64(this._registerPositionIndex);
                ulong u64_aux = 0x162C014000000000UL | subindex | u64_data;
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64_aux.ToString(), "Write register to Acc"));
                // This second word copies the accumulator into the target; the pair is two words,
                // hence Size += 2.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C01400000607A", "Write Acc to Target Position"));
                this.Size += 2;
            }

            //CONFIG POSITION FUNCTION
            emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000004", "Call to Position Function"));
            //mode wait reached
            if (this._waitMode == EPositionFunctionWaitMode.TargetReached)
            {
                // Any wait mode other than TargetReached selects the no-wait word.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Position Parameter = Mode Wait Reached"));
            }
            else
            {
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Position Parameter = Mode None Wait"));
            }
            //post-active mode
            if (this._setpointMode == EPositionFunctionSetPointMode.Immediate)
            {
                // Any setpoint mode other than Immediate selects the queue word.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000001", "Position Parameter = Change inmmediately"));
            }
            else
            {
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000000", "Position Parameter = Queue"));
            }
            //Position mode
            if (this._mode == EPositionFunctionMethod.Absolute)
            {
                // Any mode other than Absolute selects the relative word.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000000", "Position Parameter = Mode Absolute"));
            }
            else
            {
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000001", "Position Parameter = Mode Relative"));
            }
            emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            //Position function + position + bios function
            this.Size += 5;
            // Size ends at 6 with a constant target and at 7 with a register target.
            return emcl_macro;
        }
        #endregion Programming Methods

        /*  =========================
        *  Description: Method to refresh fields visibility into the Grid informator of composer window
        *  ==========================
        */
        #region RefreshFields
        public void RefreshFieldsVisibility()
        {
            // The visibility lives on attributes looked up by type, not by instance, so
            // reassigning the property to itself re-runs the setter and reapplies this instance's
            // field layout.
            TargetPositonMethod = TargetPositonMethod;
        }
        #endregion refreshFields
  
        //UTILITY FUNCTIONS
        /*  =========================
        *  Description: Method to get description text of selected condition point
        *  ==========================
        */
        #region getDescription
        private String GetDescription()
        {
            // Returns an empty string for a target method other than Constant or Variable.
            // Absolute with "0" gives "Mode: Absolute; Target Position: 0"; a variable target with
            // the default register gives "Mode: Absolute; Target Position: 0x6064-0x00".
            String s_descript = "";
            if (this.TargetPositonMethod == EPositionFunctionTargetPositon.Constant)
            {
                s_descript = "Mode: " + this.Mode.ToString()
                         + "; Target Position: " + this.TargetPositionConstant;
            }
            else if(this.TargetPositonMethod == EPositionFunctionTargetPositon.Variable)
            {
                 s_descript = "Mode: " + this.Mode.ToString()
                         + "; Target Position: " + this.RegisterPositionIndex + "-" + this.RegisterPositionSubIndex;
            }
            return s_descript;
        }
        #endregion

        /*  =============================
        *  Description: Function for set read only an edit field for 
        *  the user data identified by propertyname
        *  @param sPropertyName :   Name of target property
        *  @param bReadOnly :       True to make read only, false to set readwrite
        *  ======================================
        */
        #region SetFieldReadOnly
        private void SetFieldReadOnly(string sPropertyName, Boolean bReadOnly)
        {
            // The name must match a property of this type. ReadOnlyAttribute has no setter, so its
            // private isReadOnly field is written through reflection.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            ReadOnlyAttribute attrib = (ReadOnlyAttribute)descriptor.Attributes[typeof(ReadOnlyAttribute)];
            FieldInfo isReadOnly = attrib.GetType().GetField("isReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            isReadOnly.SetValue(attrib, bReadOnly);
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
        #endregion SetFieldReadOnly

        /*  ===========================
         *  Description: Function for changing a display attribute of a property
         *  to visible/non-visible
         *  @param sPropertyName :   Name of target property
         *  @param bVisible :        True to make visible, false to set non-visible
         *  ============================
         */
        #region SetFieldVisibility
        private void SetFieldVisible(string sPropertyName, Boolean bVisible)
        {
            // The DisplayAttribute comes from the type's property descriptor, so the change is not
            // tied to this instance.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute attrib = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            //field visibility
            attrib.AutoGenerateField = bVisible;
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }
        #endregion

        /*  ==================================
         *  Description: Function to control the visibility of the edit boxes and labels
         *  depends on the targetCondition selected
         *  @param targetCondition :    Enum for Target condition
         *  ===================================
         */
        #region SetFieldsVisibilityByTargetCondition
        private void SetFieldsVisibilityByTargetCondition(EPositionFunctionTargetPositon targetCondition)
        {
            Boolean bConstant = false; Boolean bVariable = false;
            switch (targetCondition)
            {
                case EPositionFunctionTargetPositon.Constant:
                    bConstant = true;
                    bVariable = false;
                    break;
                case EPositionFunctionTargetPositon.Variable:
                    bConstant = false;
                    bVariable = true;
                    break;
            }
            // The callback is off for the first two updates and on for the last, so listeners
            // rebuild the grid once, with all three fields already set. A value matching neither
            // case leaves both flags false and hides all three fields.
            _bDelegateActive = false;
            SetFieldVisible("TargetPositionConstant", bConstant);
            SetFieldVisible("RegisterPositionIndex", bVariable);
            _bDelegateActive = true;
            SetFieldVisible("RegisterPositionSubIndex", bVariable);
        }
        #endregion
    }
}

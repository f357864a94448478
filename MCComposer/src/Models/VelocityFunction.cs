/*
 * Models one velocity step of a macro for the composer, whose properties are edited in a generated
 * property grid and compiled by getMacroCode. Setters notify listeners, and those that feed the
 * summary also notify for Description. Switching between a constant and a register target flips
 * which input fields the grid shows, by changing type-level Display attributes, and then runs the
 * changed-values delegate once. getMacroCode emits a comment entry, one or two words that set the
 * target velocity and three words that call the velocity function, and records the word count in
 * Size.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using MCManager.Models;

namespace MCComposer.Models
{
    /*  =======================
     *  Description: Class for control the IComposerFunction interface impelemted by VelocityFunction
     *  with its own properties
     *  ==========================
     */
    public class VelocityFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Grid-refresh callback; SetFieldsVisibilityByTargetCondition calls it, so it has to be
        /// set before TargetVelocityMethod is assigned.
        /// </summary>
        private OnChangedValuesDelegate            _changedValuesDelegate;
        private Boolean                            _bIsActive;
        private UInt16                             _u16Size;
        private String                             _sComment;
        private UInt16                             _u16Instruction;
        private String                             _sLabel;

        private EVelocityFunctionTargetVelocity    _targetVelocityMethod;
        private String                             _sTargetVelocity;
        private String                             _registerVelocityIndex;
        private String                             _registerVelocitySubIndex;
        private EVelocityFunctionWaitMode          _waitMode;
        /// <summary>
        /// Lets only the last of a batch of visibility changes fire the callback; it remains true
        /// after the first batch.
        /// </summary>
        private Boolean _bDelegateActive = false;
        /// <summary>
        /// Queried by getMacroCode to confirm that a register target exists on the selected
        /// controller.
        /// </summary>
        private MotionController _myMC = null;
        /*  ========================
         *  Description: constructor method
         *  ========================
         */
        #region constructor
        public VelocityFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            // Set before any property, since the TargetVelocityMethod assignment below invokes
            // this delegate.
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            DataTransformer data_transf = new DataTransformer();
            //Init format properties
            Active = true;
            Label = "";
            //Init macro properties
            TargetVelocityMethod = EVelocityFunctionTargetVelocity.Constant;
            TargetVelocityConstant = "0";
            RegisterVelocityIndex = "0x606C";
            RegisterVelocitySubIndex = "0x00";
            WaitMode = EVelocityFunctionWaitMode.TargetReached;

            // Fills Size, which is 4 for the constant target set above; the generated macro itself
            // is thrown away.
            this.getMacroCode();
        }
        /// <summary>
        /// Copy constructor. A source that is not a VelocityFunction makes the cast throw, and the
        /// error is rethrown wrapped with the message below; Size is taken from the source rather
        /// than recalculated.
        /// </summary>
        public VelocityFunction(IComposerFunction origin_func)
        {
            try
            {    
                _myMC = ((VelocityFunction)origin_func).SelectedController;
                DataTransformer data_transf = new DataTransformer();
                Active = ((VelocityFunction)origin_func).Active;
                // Copied ahead of TargetVelocityMethod because that setter calls the delegate.
                Delegate = ((VelocityFunction)origin_func).Delegate;
                Size = ((VelocityFunction)origin_func).Size;
                Comment = ((VelocityFunction)origin_func).Comment;
                Label = ((VelocityFunction)origin_func).Label;
                TargetVelocityMethod = ((VelocityFunction)origin_func).TargetVelocityMethod;
                TargetVelocityConstant = ((VelocityFunction)origin_func).TargetVelocityConstant;
                RegisterVelocityIndex = ((VelocityFunction)origin_func).RegisterVelocityIndex;
                RegisterVelocitySubIndex = ((VelocityFunction)origin_func).RegisterVelocitySubIndex;
                WaitMode = ((VelocityFunction)origin_func).WaitMode;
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
        /// Properties marked AutoGenerateField = false stay out of the generated grid; the others
        /// appear with their Name, ordered by Order.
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
            get { return "Velocity Function"; }
        }

        [Display(AutoGenerateField = false)]
        public String Description
        {
            get { return GetDescription(); }
        }
        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Velocity; }
        }
        [Display(AutoGenerateField = false)]
        public String TypeString
        {
            get
            {
                String value = Type.ToString();
                // Reflects on the enum member by name to return its DescriptionAttribute text,
                // falling back to the enum name if there is none.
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
        [Display(Name = "Target Velocity", Order = 1)]
        public EVelocityFunctionTargetVelocity TargetVelocityMethod
        {
            get { return _targetVelocityMethod; }
            set
            {
                _targetVelocityMethod = value;
                // Field visibility changes first, then notifications go out, so bound views meet
                // the updated layout.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetVelocityMethod");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Target Velocity Value (c/s)", Order = 2)]
        public String TargetVelocityConstant
        {
            get { return _sTargetVelocity; }
            set
            {
                _sTargetVelocity = value;
                OnPropertyChanged("TargetVelocityConstant");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable Index", Order = 3)]
        public String RegisterVelocityIndex
        {
            get { return _registerVelocityIndex; }
            set
            {
                _registerVelocityIndex = value;
                OnPropertyChanged("RegisterVelocityIndex");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Variable SubIndex", Order = 4)]
        public String RegisterVelocitySubIndex
        {
            get { return _registerVelocitySubIndex; }
            set
            {
                _registerVelocitySubIndex = value;
                OnPropertyChanged("RegisterVelocitySubIndex");
                this.OnPropertyChanged("Description");
            }
        }
        [Display(Name = "Wait Mode", Order = 7)]
        public EVelocityFunctionWaitMode WaitMode
        {
            // WaitMode is not part of the summary, so no Description notification is raised.
            get { return _waitMode; }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
            }
        }
       
        //******************************** METHODS ******************************

        #region Programming Methods
        //To get emcl ASM
        public EmclMacro getMacroCode()
        {
            int i32_data = 0;
            Int64 i64_instruction = 0;
            DataTransformer data_transf = new DataTransformer();
            // Size counts instruction words, not the comment entry added first, and is cleared
            // because this method may run repeatedly.
            EmclMacro emcl_macro = new EmclMacro();

            //Size in dwords of Emcl Program
            this.Size = 0;

            //****************************** CODIFICATE CODE **********************************/
            emcl_macro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));
            // OPTIONS PARAMETERS 

            //TARGET VELOCITY
            if (this._targetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                //CONSTANT TYPE
                i32_data = data_transf.getNumericValue32(this._sTargetVelocity);
                // The mask keeps the low 32 bits of the signed value under the fixed upper half.
                // If the text parses to 100, the word is 0x0060FF4000000064; for -1 the low half
                // becomes 0xFFFFFFFF, since the mask widens the operation to long.
                i64_instruction = 0x0060FF4000000000 | (i32_data & 0xFFFFFFFF);
                // This word is handed over as decimal text, unlike the fixed hex literals that
                // follow.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64_instruction.ToString(), "Set Target Velocity"));
                this.Size += 1;
            }
            else
            {
                //VARIABLE TYPE
                ulong u64_data = data_transf.getNumericValueU32(this._registerVelocityIndex);
                ulong subindex = data_transf.getNumericValueU32(this._registerVelocitySubIndex);

                // When the controller has no object at this index and subindex, generation stops
                // with an exception that the caller has to catch.
                MCObject obj = this._myMC.getObjectByIndex(this._registerVelocityIndex, this._registerVelocitySubIndex);

                //if value not found in dictionary raise an exception
                if (obj == null)
                {
                    throw new Exception();
                }

                // The subindex is shifted to bit 16, and the index fills the low 16 bits. With the
                // defaults 0x606C and 0x00 the word is 0x162C01400000606C.
                subindex = data_transf.getNumericValueU64(this._registerVelocitySubIndex) << 16;
                u64_data = data_transf.getNumericValueU64(this._registerVelocityIndex);
                ulong u64_aux = 0x162C014000000000UL | subindex | u64_data;
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64_aux.ToString(), "Write register to Acc"));
                // Moves the accumulator into the target velocity; this pair accounts for Size +=
                // 2.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140000060FF", "Write Acc to Target Velocity"));
                this.Size += 2;
            }
            //CONFIG VELOCITY MODE FUNCTION
            emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000003", "Call to Velocity Function"));
            //mode wait reached
            if (this._waitMode == EVelocityFunctionWaitMode.TargetReached)
            {
                // Any wait mode other than TargetReached selects the no-wait word.
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Velocity Parameter = Mode Wait Reached"));
            }
            else
            {
                emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Velocity Parameter = Mode None Wait"));
            }
            emcl_macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            //Velocity function + velocity + bios function
            this.Size += 3;
            // Size ends at 4 for a constant target and at 5 for a register target.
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
            // Because visibility sits on attributes shared by the type, assigning the property to
            // itself runs the setter again and restores this instance's field layout.
            TargetVelocityMethod = TargetVelocityMethod;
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
            // Any target method other than Constant or Variable yields an empty string. A constant
            // "0" gives "Target Velocity: 0", and the default register gives "Target
            // Velocity:0x606C-0x00".
            String s_descript = "";
            if (this.TargetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                s_descript = "Target Velocity: " + this.TargetVelocityConstant;
            }
            else if(this.TargetVelocityMethod == EVelocityFunctionTargetVelocity.Variable)
            {
                 s_descript = "Target Velocity:" + this.RegisterVelocityIndex + "-" + this.RegisterVelocitySubIndex;
            }
            return s_descript;
        }
        #endregion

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
            // The property name must exist on this type; the attribute comes from the type-level
            // descriptor, not from this instance.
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
        private void SetFieldsVisibilityByTargetCondition(EVelocityFunctionTargetVelocity targetCondition)
        {
            Boolean bConstant = false; Boolean bVariable = false;
            switch (targetCondition)
            {
                case EVelocityFunctionTargetVelocity.Constant:
                    bConstant = true;
                    bVariable = false;
                    break;
                case EVelocityFunctionTargetVelocity.Variable:
                    bConstant = false;
                    bVariable = true;
                    break;
            }
            // Only the third change fires the callback, so the grid is rebuilt once with all three
            // fields updated. An unmatched value leaves both flags false and hides every target
            // field.
            _bDelegateActive = false;
            SetFieldVisible("TargetVelocityConstant", bConstant);
            SetFieldVisible("RegisterVelocityIndex", bVariable);
            _bDelegateActive = true;
            SetFieldVisible("RegisterVelocitySubIndex", bVariable);
        }
        #endregion
    }
}

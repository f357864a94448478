using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class ProfileForceFuncion : ViewModelBase, IComposerFunction
    {

        OnChangedValuesDelegate _changedValuesDelegate;
        bool _bIsActive;
        UInt16 _u16Size;
        string _sComment;
        UInt16 _u16Instruction;
        String _sLabel;


        /// <summary>
        /// TargetForceMethod decides which of the next three fields getMacroCode reads: the
        /// constant text, or the index and subindex text of a controller object.
        /// </summary>
        private EForceFunctionTargetForce _targetForceMethod;
        private string _sTargetForce;
        private string _registerForceIndex;
        private string _registerForceSubIndex;
        private string _sProfileSlope;
        private EForceFunctionWaitMode _waitMode;

        /// <summary>
        /// Starts false by default; SetFieldsVisibilityByTargetCondition turns it on, so it is on
        /// after the first TargetForceMethod assignment.
        /// </summary>
        Boolean _bDelegateActive;

        MCManager.Models.MotionController _myMC;

        /// <summary>
        /// Assigning TargetForceMethod below already calls the delegate once, through the
        /// visibility switch, so valuesDelegate is stored first.
        /// </summary>
        public ProfileForceFuncion(OnChangedValuesDelegate valuesDelegate , MCManager.Models.MotionController mc )
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
            this.Active = true;
            this.Label = "";

            this.TargetForceMethod = EForceFunctionTargetForce.Constant;
            this.TargetForceConstant = "0";
            this.RegisterForceIndex = "0x606C";
            this.RegisterForceSubIndex = "0x00";
            // The default slope is read from the controller's object at that index and subindex
            // and converted to unsigned text, so mc must be non-null and hold that object.
            this.ProfileSlope = dt.getNumericValueU32(_myMC.getObjectByIndex("0x6087", "0x00").Value).ToString();
            this.WaitMode = EForceFunctionWaitMode.TargetReached;

            // The macro is discarded; the call sets Size to 5 for the constant method and also
            // checks that the default slope text can be parsed.
            getMacroCode();
            _bDelegateActive = true;
        }

        /// <summary>
        /// Delegate is copied before TargetForceMethod, because that setter's visibility switch
        /// invokes the delegate; a source that is not a ProfileForceFuncion ends in the wrapping
        /// exception.
        /// </summary>
        public ProfileForceFuncion(IComposerFunction origin_func)
        {
            try
            {
                
                ProfileForceFuncion func = (ProfileForceFuncion)origin_func;
                _myMC = func.SelectedController;
                MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
                this.Active = func.Active;
                this.Delegate = func.Delegate;
                this.Size = func.Size;
                this.Comment = func.Comment;
                this.Label = func.Label;
                this.TargetForceMethod = func.TargetForceMethod;
                this.TargetForceConstant = func.TargetForceConstant;
                this.RegisterForceIndex = func.RegisterForceIndex;
                this.RegisterForceSubIndex = func.RegisterForceSubIndex;
                this.ProfileSlope = func.ProfileSlope;
                this.WaitMode = func.WaitMode;
            }
            catch (Exception e)
            { throw new Exception("Unable to create function by copy", e); }
        }

        [Display(AutoGenerateField = false)]
        public MCManager.Models.MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
        }

        [Display(AutoGenerateField = false)]
        public Boolean Active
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


        [Display(AutoGenerateField = false)]
        public string Name
        {
            get
            {
                return "Force Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.ProfileForce;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string Type_str = Type.ToString();

                FieldInfo fi = Type.GetType().GetField(Type.ToString());

                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    Type_str = attributes[0].Description;
                }
                return Type_str;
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
        public String Label
        {
            get
            {
                return _sLabel;
            }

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
            get
            {
                return _sComment;
            }

            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }


        }


        /// <summary>
        /// Visibility is switched before the change is raised, so the delegate runs with the new
        /// attribute values already in place.
        /// </summary>
        [Display(Name = "Target Force", Order = 1)]
        public EForceFunctionTargetForce TargetForceMethod
        {
            get
            {
                return _targetForceMethod;
            }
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
            get
            {
                return _sTargetForce;
            }
            set
            {
                _sTargetForce = value;

                OnPropertyChanged("TargetForceConstant");
                OnPropertyChanged("Description");
            }

        }

        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterForceIndex
        {
            get
            {
                return _registerForceIndex;
            }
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
            get
            {
                return _registerForceSubIndex;
            }
            set
            {
                _registerForceSubIndex = value;
                OnPropertyChanged("RegisterForceSubIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Profile Slope (‰r/s)", Order = 5)]
        public string ProfileSlope
        {
            get
            {
                return _sProfileSlope;
            }
            set
            {
                _sProfileSlope = value;

                OnPropertyChanged("ProfileSlope");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Wait Mode", Order = 6)]
        public EForceFunctionWaitMode WaitMode
        {
            get
            {
                return _waitMode;
            }
            set
            {
                _waitMode = value;

                OnPropertyChanged("WaitMode");
                OnPropertyChanged("Description");
            }
        }


        /// <summary>
        /// Builds one comment-only entry, then one or two entries for the target force, then four
        /// fixed-form entries: slope, call, wait parameter and BIOS call. Size counts only the
        /// non-comment entries, which is 5 for Constant and 6 for Variable.
        /// </summary>
        public MCManager.Models.EmclMacro getMacroCode()
        {
            int iNData;
            long lDataCode;
            MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
            MCManager.Models.EmclMacro newMacro = new MCManager.Models.EmclMacro();

            Size = 0;
            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("", "", "", this._sComment));


            if (this._targetForceMethod == EForceFunctionTargetForce.Constant)
            {
                // The text is parsed as a signed 32-bit value. The mask keeps only its low 32 bits
                // after the promotion to long, so "-1" becomes 0xFFFFFFFF instead of setting every
                // high bit of the code.
                iNData = dt.getNumericValue32(this._sTargetForce);
                lDataCode = 27145980017115136L | (iNData & 0xFFFFFFFF);
                // This data is passed as decimal text, while the fixed entries below use hex
                // literals.
                newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", lDataCode.ToString(), "Set Target Torque"));
                Size += 1;

            }
            else
            {
                UInt64 u64_DataCode;
                UInt64 checkDT = dt.getNumericValueU32(_registerForceIndex);
                UInt64 u64_ForceSubindex = dt.getNumericValueU32(_registerForceSubIndex);
                
                // The register must exist on the selected controller; if it does not, the macro is
                // not built and an exception is thrown.
                MCManager.Models.MCObject mcObj = _myMC.getObjectByIndex(_registerForceIndex, _registerForceSubIndex);

                if (mcObj == null)
                {
                    throw new Exception();
                }

                // The subindex goes into bits 16 and up and the index into the low bits, so index
                // "0x606C" with subindex "0x01" adds 0x0001606C to the fixed code.
                u64_ForceSubindex = dt.getNumericValueU64(_registerForceSubIndex) << 16;
                checkDT = dt.getNumericValueU64(_registerForceIndex);

                u64_DataCode = 1597653342199218176UL | u64_ForceSubindex | checkDT;
                newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", u64_DataCode.ToString(), "Write register to Acc"));
                // The second entry is a fixed code, so the Variable method produces two target
                // entries where Constant produces one.
                newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", "0x152C014000006071", "Write Acc to Target Torque"));
                Size += 2;
            }
            

            // Sets profile slope
            iNData = dt.getNumericValue32(this._sProfileSlope);
            // The slope is masked the same way as the constant force, and this entry is added for
            // both methods.
            lDataCode = 27170306711879680L | (iNData & 0xFFFFFFFF);
            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", lDataCode.ToString(), "Set Torque Slope"));


            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", "0x602C004000000002", "Call to Torque Function"));

            // TargetReached selects the waiting variant; every other wait mode gets the
            // non-waiting one.
            if (this._waitMode == EForceFunctionWaitMode.TargetReached)
                newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Torque Parameter = Mode Wait Reached"));
            else
                newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Torque Parameter = Mode None Wait"));

            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            // Covers the slope, the call, the wait parameter and the BIOS call, which are added in
            // every case.
            Size += 4;

            return newMacro;


        }

        /// <summary>
        /// Reassigning the current value re-runs the setter, which reapplies field visibility,
        /// calls the delegate and raises the changes.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            this.TargetForceMethod = this.TargetForceMethod;
        }



        /// <summary>
        /// Gives "Target Force: 250" for a constant of 250, or "Target Force: 0x606C-0x00" for a
        /// register; any other method gives an empty string.
        /// </summary>
        private string GetDescription()
        {
            string description = "";
            if (TargetForceMethod == EForceFunctionTargetForce.Constant)
                description = "Target Force: " + this.TargetForceConstant.ToString();
            else
            {
                if (TargetForceMethod == EForceFunctionTargetForce.Variable)
                    description = "Target Force: " + this.RegisterForceIndex + "-" + this.RegisterForceSubIndex;
            }
            
                return description;
        }

        /// <summary>
        /// Changes AutoGenerateField on the DisplayAttribute taken from the type's descriptor for
        /// that property name, and calls the delegate only when the flag is on.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute attrib = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            attrib.AutoGenerateField = bVisible;
            if (_bDelegateActive)
            {
                Delegate();
            }
        }

        /// <summary>
        /// Constant shows only the constant field, and Variable shows only the index and subindex
        /// fields; any other value hides all three. ProfileSlope and WaitMode are not touched here.
        /// </summary>
        private void SetFieldsVisibilityByTargetCondition(EForceFunctionTargetForce targetCondition)
        {
            bool showConstantFields = false;
            bool showVariableSubIndexFields = false;

            switch (targetCondition)
            {
                case EForceFunctionTargetForce.Constant:
                    showConstantFields = true;
                    break;
                case EForceFunctionTargetForce.Variable:
                    showVariableSubIndexFields = true;
                    break;
            }
            // The first two changes run with the flag off, so the delegate fires once, on the
            // third change, after all three attributes are set; the flag stays on afterwards.
            this._bDelegateActive = false;
            SetFieldVisible("TargetForceConstant", showConstantFields);
            SetFieldVisible("RegisterForceIndex", showVariableSubIndexFields);
            this._bDelegateActive = true;
            SetFieldVisible("RegisterForceSubIndex", showVariableSubIndexFields);
        }





    }
}

/*
 * Models one profile-velocity step of a composed program. It holds the user's settings as bindable
 * properties and turns them into a list of EMCL macro instructions. The main constructor sets
 * defaults, reading the acceleration and deceleration defaults from the controller. It then runs
 * getMacroCode once so Size matches those defaults. Setting TargetVelocityMethod edits the display
 * attributes so only the fields for the chosen velocity source are shown, then calls the shared
 * delegate. A second constructor clones another instance's settings and keeps the same delegate
 * reference.
 */
using MCManager.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace MCComposer.Models
{
    /// <summary>
    /// Each property setter raises OnPropertyChanged under its own name so bound editors refresh.
    /// </summary>
    public class ProfileVelocityFunction: Telerik.Windows.Controls.ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Owner callback, invoked from SetFieldVisible after field visibility changes; the copy
        /// constructor shares it by reference.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        // Function variables
        private bool _bIsActive;
        private UInt16 _u16Size; // tamaño que ocupa en memoria
        private string _sComment;
        private UInt16 _u16Instruction; // Instruction index from EMCL.xml.
        private string _sLabel; // Label to represent the function (when necessary)       
        private EVelocityFunctionTargetVelocity _targetVelocityMethod;
        private string _sTargetVelocity;
        private string _registerVelocityIndex;
        private string _registerVelocitySubIndex;
        private string _sProfileAcceleration;
        private string _sProfileDeceleration;
        private EVelocityFunctionWaitMode _waitMode;
        
        /// <summary>
        /// While false, SetFieldVisible changes visibility silently. It starts false and stays true
        /// after the first SetFieldsVisibilityByTargetCondition run.
        /// </summary>
        private bool _bDelegateActive = false;

        /// <summary>
        /// Supplies the default acceleration and deceleration values and is queried in getMacroCode
        /// to check that a register variable exists.
        /// </summary>
        private MCManager.Models.MotionController _myMC;

        [Display(AutoGenerateField = false)]
        public MCManager.Models.MotionController SelectedController
        {
            get { return this._myMC; }
        }

        public ProfileVelocityFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            // Both are stored before any property is set, because the TargetVelocityMethod setter
            // ends by invoking the delegate and the defaults below read from the controller.
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            DataTransformer conversor = new DataTransformer();

            Active = true;
            Label = "";
            TargetVelocityMethod = EVelocityFunctionTargetVelocity.Constant;
            TargetVelocityConstant = "0";
            // The register fields are filled even though Constant mode hides them, so switching to
            // Variable shows an address that is already set.
            RegisterVelocityIndex = "0x606C";
            RegisterVelocitySubIndex = "0x00";
            
            // Both objects must exist on the controller. Their values are read as unsigned 32-bit
            // numbers and stored as text.
            ProfileAcceleration = conversor.getNumericValueU32(_myMC.getObjectByIndex("0x6083", "0x00").Value).ToString();
            ProfileDeceleration = conversor.getNumericValueU32(_myMC.getObjectByIndex("0x6084", "0x00").Value).ToString();
            WaitMode = EVelocityFunctionWaitMode.TargetReached;

            // The returned macro is discarded; the call is made only so Size is set, to 6 for
            // these Constant defaults.
            this.getMacroCode();
        }

        public ProfileVelocityFunction(IComposerFunction origin_func)
        {
            // Every read casts origin_func to this class, so a null or differently typed source
            // surfaces as the wrapping exception below, with the original as its inner exception.
            try
            {
                this._myMC = ((ProfileVelocityFunction)origin_func).SelectedController;
                DataTransformer conversor = new DataTransformer();

                Active = ((ProfileVelocityFunction)origin_func).Active;

                // Returns copy with the same reference to delegate
                this.Delegate = ((ProfileVelocityFunction)origin_func).Delegate;

                // Instruction is not copied and keeps its default of zero.
                Size = ((ProfileVelocityFunction)origin_func).Size;
                Comment = ((ProfileVelocityFunction)origin_func).Comment;
                Label = ((ProfileVelocityFunction)origin_func).Label;
                // Set after Delegate because this setter re-applies field visibility and calls the
                // delegate.
                TargetVelocityMethod = ((ProfileVelocityFunction)origin_func).TargetVelocityMethod;
                TargetVelocityConstant = ((ProfileVelocityFunction)origin_func).TargetVelocityConstant;
                RegisterVelocityIndex = ((ProfileVelocityFunction)origin_func).RegisterVelocityIndex;
                RegisterVelocitySubIndex = ((ProfileVelocityFunction)origin_func).RegisterVelocitySubIndex;
                ProfileAcceleration = ((ProfileVelocityFunction)origin_func).ProfileAcceleration;
                ProfileDeceleration = ((ProfileVelocityFunction)origin_func).ProfileDeceleration;
                WaitMode = ((ProfileVelocityFunction)origin_func).WaitMode;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create function by copy", e);
            }
        }


        #region CommonProperties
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
            get { return "Velocity Function"; }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.ProfileVelocity; }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get {
                // Reflects on the enum member named by Type and returns its DescriptionAttribute
                // text, or the member name ProfileVelocity if it has none.
                string stringValue = Type.ToString();
                Type type = Type.GetType();
                FieldInfo fi = type.GetField(Type.ToString());
                DescriptionAttribute[] attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (attrs.Length > 0)
                {
                    stringValue = attrs[0].Description;
                }
                return stringValue;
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
            get { return _u16Size; }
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

        #endregion

        #region SpecificProperties
        [Display(Name = "Target Velocity", Order = 1)]
        public EVelocityFunctionTargetVelocity TargetVelocityMethod
        {
            get { return _targetVelocityMethod; }
            set
            {
                _targetVelocityMethod = value;
                // Visibility is changed before the notifications, so listeners reacting to them
                // see the new field set.
                SetFieldsVisibilityByTargetCondition(value);
                OnPropertyChanged("TargetVelocityMethod");
                // Description depends on the method and the target fields, so those setters raise
                // it too; acceleration, deceleration and wait mode do not.
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Target Velocity Value (c/s)", Order = 2)]
        public string TargetVelocityConstant
        {
            get { return _sTargetVelocity; }
            set
            {
                _sTargetVelocity = value;
                OnPropertyChanged("TargetVelocityConstant");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable Index", Order = 3)]
        public string RegisterVelocityIndex
        {
            get { return _registerVelocityIndex; }
            set
            {
                _registerVelocityIndex = value;
                OnPropertyChanged("RegisterVelocityIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Variable SubIndex", Order = 4)]
        public string RegisterVelocitySubIndex
        {
            get { return _registerVelocitySubIndex; }
            set
            {
                _registerVelocitySubIndex = value;
                OnPropertyChanged("RegisterVelocitySubIndex");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Profile Acceleration (c/s2)", Order = 5)]
        public string ProfileAcceleration
        {
            get { return _sProfileAcceleration; }
            set
            {
                _sProfileAcceleration = value;
                OnPropertyChanged("ProfileAcceleration");
            }
        }

        [Display(Name = "Profile Deceleration (c/s2)", Order = 6)]
        public string ProfileDeceleration
        {
            get { return _sProfileDeceleration; }
            set
            {
                _sProfileDeceleration = value;
                OnPropertyChanged("ProfileDeceleration");
            }
        }

        [Display(Name = "Wait Mode", Order = 7)]
        public EVelocityFunctionWaitMode WaitMode
        {
            get { return _waitMode; }
            set
            {
                _waitMode = value;
                OnPropertyChanged("WaitMode");
            }
        }
        
        #endregion

        #region PublicMethods

        #region EMCL
        /// <summary>
        /// Builds a new macro on each call and recomputes Size as the number of emitted
        /// instructions, not counting the leading comment entry. That gives 6 for a constant target
        /// and 7 for a register target.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            Int32 param;
            long emclInst;

            DataTransformer conversor = new DataTransformer();
            EmclMacro profileVelocityMacro = new EmclMacro();
            
            // Reset so repeated calls do not accumulate.
            Size = 0;

            // Comment
            profileVelocityMacro.Instructions.Add(new MacroInstruction("", "", "", this._sComment));

            // Set target velocity
            if (_targetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                param = conversor.getNumericValue32(this._sTargetVelocity);
                // The Int32 is masked to its low 32 bits before the OR; without the mask a
                // negative value would sign-extend over the fixed upper bits. For param = -1 the
                // word is 0x0060FF40FFFFFFFF, and for 1000 it is 0x0060FF40000003E8.
                emclInst = 0x0060FF4000000000L | (param & 0xFFFFFFFFL);
                profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", emclInst.ToString(), "Set Target Velocity"));
                Size += 1;
            }
            else
            {
                // Velocity starts with the value specified by the user (Acc=UserRegister[Index, SubIndex])
                UInt64 R5;
                UInt64 par3 = conversor.getNumericValueU32(this._registerVelocityIndex);
                UInt64 par4 = conversor.getNumericValueU32(this._registerVelocitySubIndex);
                MCManager.Models.MCObject regVelocity5 = (MCManager.Models.MCObject)this._myMC.getObjectByIndex(this._registerVelocityIndex, this._registerVelocitySubIndex);
                // An index/subindex pair the controller does not know makes generation throw
                // instead of emitting instructions.
                if (regVelocity5 == null)
                {
                    throw new Exception();
                }
                par4 = conversor.getNumericValueU64(this._registerVelocitySubIndex);
                par4 = par4 << 16;
                par3 = conversor.getNumericValueU64(this._registerVelocityIndex);
                // The subindex is shifted to bit 16 and up, and the index occupies the low bits.
                // If the converter yields 0x606C and 0, R5 is 0x162C01400000606C.
                R5 = 0x162C014000000000UL | par4 | par3;
                profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", R5.ToString(), "Write register to Acc"));
                // The register is first loaded into Acc, then a fixed word copies Acc to the
                // target, which is why this branch adds 2 to Size.
                profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C0140000060FF", "Write Acc to Target Velocity"));
                Size += 2;
            }

            // Acceleration
            param = conversor.getNumericValue32(this._sProfileAcceleration);
            // Same masking as the constant target velocity; a negative string still leaves the
            // upper bits intact.
            emclInst = 0x0060834000000000L | (param & 0xFFFFFFFFL);
            profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", emclInst.ToString(), "Set Profile Acceleration"));

            // Deceleration
            param = conversor.getNumericValue32(this._sProfileDeceleration);
            // Built exactly like the acceleration word above, with its own fixed upper bits.
            emclInst = 0x0060844000000000L | (param & 0xFFFFFFFFL);
            profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", emclInst.ToString(), "Set Profile Deceleration"));


            // Call to velocity function
            profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000003", "Call to Velocity Function"));
            // The wait-mode parameter follows the call instruction. Any mode other than
            // TargetReached emits the no-wait value.
            if (_waitMode == EVelocityFunctionWaitMode.TargetReached)
            {
                profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Velocity Parameter = Mode Wait Reached"));
            }
            else
            {
                profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Velocity Parameter = Mode None Wait"));
            }
            
            // Call to BIOS
            profileVelocityMacro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // Counts acceleration, deceleration, the call, the wait parameter and the BIOS call,
            // which both branches emit.
            Size += 5;

            return profileVelocityMacro;
        }
        #endregion

        public void RefreshFieldsVisibility()
        {
            // The self-assignment re-runs the setter, re-applying field visibility and raising the
            // notifications and delegate without changing any data.
            this.TargetVelocityMethod = this.TargetVelocityMethod;
        }

        #endregion


        #region PrivateMethods

        private string GetDescription()
        {
            // Stays empty for methods other than Constant and Variable. Constant with "0" gives
            // "Target Velocity: 0"; Variable with 0x606C and 0x00 gives "Target
            // Velocity:0x606C-0x00".
            string desc = "";

            // Draw velocity controlword
            if (_targetVelocityMethod == EVelocityFunctionTargetVelocity.Constant)
            {
                desc = "Target Velocity: " + this.TargetVelocityConstant;
            }
            else if (_targetVelocityMethod == EVelocityFunctionTargetVelocity.Variable)
            {
                desc = "Target Velocity:" + this.RegisterVelocityIndex + "-" + this.RegisterVelocitySubIndex;
            }
            
            return desc;
        }

        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(GetType())[sPropertyName];
            DisplayAttribute attribute = (DisplayAttribute)propertyDescriptor.Attributes[typeof(DisplayAttribute)];

            attribute.AutoGenerateField = bVisible;
            // This check lets callers batch several changes and notify the owner once.
            if(_bDelegateActive)
                Delegate();
        }

        private void SetFieldsVisibilityByTargetCondition(EVelocityFunctionTargetVelocity targetCondition)
        {
            // Both flags start false, so an unrecognised method hides all three fields.
            bool vf1 = false;
            bool vf2 = false;

            
            switch (targetCondition)
            {
                case EVelocityFunctionTargetVelocity.Constant:
                    vf1 = true;
                    vf2 = false;
                    break;
                case EVelocityFunctionTargetVelocity.Variable:
                    vf1 = false;
                    vf2 = true;
                    break;
            }

            // The delegate is muted for the first two changes and enabled before the last, so the
            // owner is notified once, after all three flags are set.
            _bDelegateActive = false;
            SetFieldVisible("TargetVelocityConstant", vf1);
            SetFieldVisible("RegisterVelocityIndex", vf2);
            _bDelegateActive = true;
            SetFieldVisible("RegisterVelocitySubIndex", vf2);
        }

        #endregion
    }
}

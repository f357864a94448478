/*
 * Models one jump step of a composed macro as a bindable view model, so an editor can show it and
 * track its changes. It builds its macro entries from a jump position and keeps per-property
 * visibility settings in step with the chosen jump type. The JumpType setter calls
 * SetFieldsVisibilityByJumpType, and that method calls SetFieldVisible for each of the two target
 * fields. Those calls use the _bDelegateActive flag so that the owner's delegate runs once per
 * visibility switch, after both changes are made.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class JumpFunction : ViewModelBase, IComposerFunction
    {

        /// <summary>
        /// Called by SetFieldVisible whenever _bDelegateActive is true, so the owner can react
        /// after a field's visibility changes; it must be non-null by then, or the call throws a
        /// NullReferenceException.
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;
        bool _bIsActive;
        UInt16 _u16Size;
        string _sComment;
        UInt16 _u16Instruction;
        String _sLabel;


        private EJumpFunctionType _jumpType;
        private string _sLabelName;
        private uint _u32InstructionNumber;
        

        /// <summary>
        /// When false, SetFieldVisible changes the attribute without calling the delegate; callers
        /// turn it off around one change so that a batch of changes triggers a single notification.
        /// </summary>
        Boolean _bDelegateActive;

        MCManager.Models.MotionController _myMC;
        MCManager.Models.DataTransformer _dt;

        /// <summary>
        /// The flag stays off while the defaults are set and is turned on only at the end, so
        /// nothing built here notifies the owner.
        /// </summary>
        public JumpFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            this._changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            _dt = new MCManager.Models.DataTransformer();

            this._bDelegateActive = false;

            this.Active = true;
            this.Label = "";

            // Sets the backing field rather than JumpType, so no visibility change or delegate
            // call happens during construction.
            this._jumpType = EJumpFunctionType.Instruction;
            this._sLabelName = "";
            this._u32InstructionNumber = 0;

            _bDelegateActive = true;

            // The returned macro is discarded; the call only leaves Size at 1.
            getMacroCode(0);


        }

        /// <summary>
        /// Throws an exception wrapping the InvalidCastException if origin_func is not a
        /// JumpFunction; the delegate is copied before any other member.
        /// </summary>
        public JumpFunction(IComposerFunction origin_func)
        {
            try
            {

                JumpFunction func = (JumpFunction)origin_func;
                _myMC = func.SelectedController;
                this.Active = func.Active;
                this.Delegate = func.Delegate;
                this.Comment = func.Comment;
                this.Label = func.Label;
                this.Size = func.Size;
                this._bDelegateActive = false;
                // Copied into the field with the flag off, so visibility is not recomputed here;
                // call RefreshFieldsVisibility afterwards to match the fields to the jump type.
                this._jumpType = func.JumpType;
                this.LabelName = func.LabelName;
                this.InstructionNumber = func.InstructionNumber;
                this._bDelegateActive = true;
                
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
                return "Jump Function";
            }
        }

        /// <summary>
        /// Shows only the target that matches the jump type, e.g. "Type: Instruction; Number: 12"
        /// or "Type: Label; Name: start"; any other type value gives just "Type: ".
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                string description = "Type: ";

                if(this._jumpType == EJumpFunctionType.Instruction)
                    description += "Instruction; Number: " + this._u32InstructionNumber.ToString();

                if (this._jumpType == EJumpFunctionType.Label)
                    description += "Label; Name: " + this._sLabelName;

                return description;
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.Jump;
            }
        }

        /// <summary>
        /// Looks up the enum member's DescriptionAttribute by reflection and returns its text, or
        /// falls back to the member name when none is declared.
        /// </summary>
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


        [Display(Name = "Jump type", Order = 1, AutoGenerateField=true)]
        public EJumpFunctionType JumpType
        {
            get
            {
                return _jumpType;
            }
            set
            {
                _jumpType = value;

                OnPropertyChanged("JumpType");
                OnPropertyChanged("Description");
                SetFieldsVisibilityByJumpType(value);
            }
        }




        [Display(Name = "Instruction #", Order = 2, AutoGenerateField = true)]
        public uint InstructionNumber
        {
            get
            {
                return _u32InstructionNumber;
                
            }
            set
            {
                _u32InstructionNumber = value;
                OnPropertyChanged("InstructionNumber");
                OnPropertyChanged("Description");
            }

        }

        [Display(Name = "Label Name", Order = 3, AutoGenerateField = true)]
        public string LabelName
            {
            get
            {
                return _sLabelName;
            }
            set
            {
                _sLabelName = value;
                OnPropertyChanged("LabelName");
                OnPropertyChanged("Description");
            }
            }




        /// <summary>
        /// Always builds the jump with position 0.
        /// </summary>
        public MCManager.Models.EmclMacro getMacroCode()
        {
            return getMacroCode(0);
        }


        /// <summary>
        /// The result depends only on u32JumpPosition; JumpType, InstructionNumber and LabelName
        /// are not read here.
        /// </summary>
        public MCManager.Models.EmclMacro getMacroCode(uint u32JumpPosition)
        {
            MCManager.Models.EmclMacro newMacro = new MCManager.Models.EmclMacro();

            // The first entry has empty fields and only carries the user's comment.
            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("", "", "", this._sComment));
 
            UInt64 u64_DataCode = 372677542089326592UL;
            // The position is added arithmetically to the fixed 64-bit code, so position 5
            // produces the base value plus 5.
            u64_DataCode += u32JumpPosition;



            // Formatted as uppercase hex with a "0x" prefix and no leading zero padding.
            string data = "0x" + u64_DataCode.ToString("X");
            newMacro.Instructions.Add(new MCManager.Models.MacroInstruction("0x2c05", "0x03", data ,"Absolute Jump to " + u32JumpPosition.ToString()));
            
            // Counts only the jump entry, not the comment-only entry, so Size is 1 while the macro
            // holds two entries.
            Size = 1;
            
            return newMacro;


        }

        /// <summary>
        /// Reassigning the same value re-runs the setter, which reapplies visibility and raises its
        /// change notifications.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            this.JumpType = this.JumpType;
        }



        /// <summary>
        /// Changes AutoGenerateField on the DisplayAttribute taken from the type's property
        /// descriptor, not from this instance; the property name must exist and carry a
        /// DisplayAttribute, or the cast or lookup fails.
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
        /// The flag is off for the first change and on for the second, so the delegate runs exactly
        /// once, after both fields have been switched. It is left on afterwards, and both
        /// properties are raised so bound views refresh.
        /// </summary>
        private void SetFieldsVisibilityByJumpType(EJumpFunctionType value)
        {


            if (value == EJumpFunctionType.Instruction)
            {
                _bDelegateActive = false;
                SetFieldVisible("InstructionNumber", true);
                _bDelegateActive = true;
                SetFieldVisible("LabelName", false);
            }
            else
            {
                _bDelegateActive = false;
                SetFieldVisible("InstructionNumber", false);
                _bDelegateActive = true;
                SetFieldVisible("LabelName", true);
            }
            OnPropertyChanged("InstructionNumber");
            OnPropertyChanged("LabelName");
        }





    }
}

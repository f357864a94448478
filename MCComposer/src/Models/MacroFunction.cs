/*
 * Builds one flow-control step of a composed program: call or jump to a numbered macro, repeat,
 * return, or end the program. Setting Action drives everything else. It shows the MacroNumber or
 * NumRepetitions field in the property grid as needed, calls the parent's refresh delegate once,
 * raises Description and reruns getMacroCode. getMacroCode emits a comment line and at most one
 * coded instruction chosen by Action, adding the macro number or repeat count into the low byte,
 * and it always sets Size to 1.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Telerik.Windows.Controls;

using MCManager.Models;
using MCComposer.ViewModels;

namespace MCComposer.Models
{
    /// <summary>
    /// Only Action, MacroNumber and NumRepetitions are meant for the grid; the last two start
    /// hidden through their DisplayAttribute and are revealed by SetFieldVisible.
    /// </summary>
    public class MacroFunction : ViewModelBase, IComposerFunction
    {
        #region private members

        private OnChangedValuesDelegate _changedValuesDelegate;
        private bool _bIsActive;
        private UInt16 _u16Size = 0;
        private string _sComment = "";
        private UInt16 _u16Instruction = 0x2c03;

        private string _sLabel = "";
        /// <summary>
        /// Chooses the single instruction getMacroCode emits and which extra field the grid shows.
        /// </summary>
        private EMacroFunctionAction _macroAction = EMacroFunctionAction.Call;
        /// <summary>
        /// Target macro for Call and Jump; as a byte (0 to 255) it fits the zero low byte of those
        /// codes.
        /// </summary>
        private Byte _u8MacroNumber = 0;


        /// <summary>
        /// Count used only by Repeat, encoded into the low byte the same way, 0 to 255.
        /// </summary>
        private Byte _u8NumRepetitions = 0;

        /// <summary>
        /// Muted during the first SetFieldVisible call in the Action setter so the parent refresh
        /// runs once; the setter leaves it true.
        /// </summary>
        private bool _bDelegateActive = false;

        #endregion

        #region constructors

        /// <summary>
        /// The delegate is stored first because assigning Action invokes it, and a null delegate
        /// would make that call throw. Action's setter already runs getMacroCode; the explicit call
        /// below repeats it once the number fields hold their defaults, and Size ends at 1 either
        /// way.
        /// </summary>
        public MacroFunction(OnChangedValuesDelegate valuesDelegate)
        {
            _changedValuesDelegate = valuesDelegate;
            Active = true;
            Label = "";
            Action = EMacroFunctionAction.Call;
            MacroNumber = 0;
            NumRepetitions = 0;

            getMacroCode();
        }
        /// <summary>
        /// Copies all settings from another MacroFunction; a source of another type, or null, fails
        /// inside the try and is rethrown wrapped, with the original as inner exception.
        /// </summary>
        public MacroFunction(IComposerFunction origin_func)
        {
            try
            {
                this.Active = ((MacroFunction)origin_func).Active;
                // Copied before Action, because Action's setter calls the delegate.
                this.Delegate = ((MacroFunction)origin_func).Delegate;
                // This copied Size is overwritten with 1 when assigning Action below runs
                // getMacroCode.
                this.Size = ((MacroFunction)origin_func).Size;
                this.Comment = ((MacroFunction)origin_func).Comment;
                
                this.Label = ((MacroFunction)origin_func).Label;
                this.Action = ((MacroFunction)origin_func).Action;
                this.MacroNumber = ((MacroFunction)origin_func).MacroNumber;
                this.NumRepetitions = ((MacroFunction)origin_func).NumRepetitions;
            }
            catch (Exception ex) { throw new Exception("Unable to create function by copy", ex); }
        }
        #endregion

        #region public properties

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
            get { return "Macro Function"; }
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
           get{ return EFunctionType.Macro; }
        }
        /// <summary>
        /// Get the type of function as a string
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string TypeString
        {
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
        public UInt16 Instruction { get { return _u16Instruction;}
                                    set { _u16Instruction = value; OnPropertyChanged("Instruction"); } }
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
        /// <summary>
        /// Stores the macro action
        /// Call, End Program, Jump, Repeat or Return
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Display(Name = "Action", Order = 1)]
        public EMacroFunctionAction Action
        {
            get { return _macroAction; }
            // The field is set first so SetFieldVisible and getMacroCode see the new action.
            // MacroNumber is shown for Call and Jump, and NumRepetitions only for Repeat. The
            // delegate is muted for the first change and enabled for the second, so the parent
            // refreshes once, with both flags applied.
            set
            {
                _macroAction = value;
                OnPropertyChanged("Action");
                _bDelegateActive = false;

                SetFieldVisible("MacroNumber", (_macroAction == EMacroFunctionAction.Call) || (value == EMacroFunctionAction.Jump));
                _bDelegateActive = true;
                
                SetFieldVisible("NumRepetitions", value == EMacroFunctionAction.Repeat);
                OnPropertyChanged("Description");
                // Rebuilt only to keep Size current; the returned macro is discarded.
                getMacroCode();
            }
        }
        /// <summary>
        /// Stores the Macro ID to be considered as a Call or as a Jump
        /// </summary>
        [Display(Name = "Macro Number", Order = 2, AutoGenerateField = false, AutoGenerateFilter = false)]
        public Byte MacroNumber
        {
            get { return _u8MacroNumber; }
            // These setters do not run getMacroCode, which leaves Size correct because Size never
            // depends on the number fields.
            set { _u8MacroNumber = value; OnPropertyChanged("MacroNumber"); OnPropertyChanged("Description");  }
        }
        /// <summary>
        /// In case the macro action is "repeat", stores the number of repetitions
        /// </summary>
        [Display(Name = "Num Repetitions", Order = 3,AutoGenerateField = false ,AutoGenerateFilter = false)]
        public Byte NumRepetitions
        {
            get { return _u8NumRepetitions; }
            set { _u8NumRepetitions = value; OnPropertyChanged("NumRepetitions"); OnPropertyChanged("Description"); }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Calculates the macro value that's going to be compiled
        /// </summary>
        /// <returns>The EMCL macro code</returns>
        public EmclMacro getMacroCode()
        {
            EmclMacro macroObj = new EmclMacro();
            macroObj.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            // Call adds MacroNumber to its fixed code: macro 5 gives 0x012C044000000005, and its
            // decimal text is what the instruction stores.
            if (Action == EMacroFunctionAction.Call)
            {
                //Call
                UInt64 u64Instruction = 0x012C044000000000UL + _u8MacroNumber;

                string sInst = u64Instruction.ToString();
                macroObj.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sInst, "Macro Call to " + _u8MacroNumber.ToString()));
            }
            // Jump differs from Call only in the top byte: macro 5 gives 0x032C044000000005.
            if(Action == EMacroFunctionAction.Jump)
            {
                //Jump
                UInt64 u64Instruction = 0x032C044000000000UL + _u8MacroNumber;
                string sInst = u64Instruction.ToString();
                macroObj.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sInst, "Macro Jump to " + _u8MacroNumber.ToString()));
            }
            if (Action == EMacroFunctionAction.Repeat)
            {
                // Repeat adds the count to its own code: 3 repetitions give 0x0C2C01E000000003.
                UInt64 u64Instruction = 0x0C2C01E000000000UL + _u8NumRepetitions;
                string sInst = u64Instruction.ToString();
                macroObj.Instructions.Add(new MacroInstruction("0x2c05", "0x03", sInst, "Repeat " +_u8NumRepetitions.ToString()+"times" ));
            }
            // Return and EndProgram use fixed codes with no parameter.
            if (Action == EMacroFunctionAction.Return)
            {
                macroObj.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x22C044000000000", "Return" ));
            }
            if (Action == EMacroFunctionAction.EndProgram)
            {
                macroObj.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x32C024000000000", "End Program"));
            }

            // Set to 1 in every case, even when no coded line was added; the comment line is not
            // counted.
            Size = 1;
            return macroObj;
        }
        /// <summary>
        /// Forces all fields of displayname get called for refreshing their values
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            // Self-assignment reruns the Action setter: visibility, one delegate call,
            // notifications and a fresh getMacroCode.
            Action = Action;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Call with macro 5 gives "Action: Call; Macro Number: 5" and Repeat with 3 gives "Action:
        /// Repeat; Repetitions: 3"; the other actions show only the enum member name.
        /// </summary>
        private string GetDescription()
        {
            string sDescription = "";

            switch (Action)
            {
                case EMacroFunctionAction.Call:
                    sDescription = "Action: " + Action.ToString() + "; Macro Number: " + MacroNumber.ToString();
                    break;
                case EMacroFunctionAction.EndProgram:
                    sDescription = "Action: " + Action.ToString();
                    break;
                case EMacroFunctionAction.Jump:
                    sDescription = "Action: " + Action.ToString() + "; Macro Number: " + MacroNumber.ToString();
                    break;
                case EMacroFunctionAction.Repeat:
                    sDescription = "Action: " + Action.ToString() + "; Repetitions: " + NumRepetitions.ToString();
                    break;
                case EMacroFunctionAction.Return:
                    sDescription = "Action: " + Action.ToString();
                    break;
                default:
                    sDescription = "Action: " + Action.ToString();
                    break;

            }

            return sDescription;
            }

        /// <summary>
        /// Edits the AutoGenerateField flag of the property's DisplayAttribute, taken from the
        /// type-level descriptor, then calls Delegate unless it is muted. The name must be a
        /// property of this class that carries a DisplayAttribute, as both callers pass.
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

        #endregion

    }
}

/*
 * Models the Stop step of a macro as an editable view model. The first constructor picks Quickstop
 * and calls getMacroCode once so that Size is filled in. After that, changing Mode raises change
 * notices for both Mode and the derived Description. getMacroCode rebuilds the macro lines from
 * the current Mode on every call, and each property setter notifies bindings through the base view
 * model's OnPropertyChanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MCManager.Models;
using MCComposer.ViewModels;
using Telerik.Windows.Controls;
using System.ComponentModel;

namespace MCComposer.Models
{
    #region stop_function_id_and_parameters
    #region id

    public class StopFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// The creator hands in this change callback, and Delegate exposes it; a copy made with the
        /// second constructor shares the same callback object.
        /// </summary>
        private OnChangedValuesDelegate _changedValuesDelegate;
        #region private_vars
        private bool _bIsActive;
        private ushort _u16Size;
        private string _sComment;
        private ushort _u16Instruction;
        private string _sLabel;
        #region parameters
        EStopFunctionMode _mode;

        #endregion
        #endregion
        /// <summary>
        /// Sets the defaults, then calls getMacroCode only for its side effect of setting Size and
        /// discards the result.
        /// </summary>
        public StopFunction(OnChangedValuesDelegate valuesDelegate)
        {
            _changedValuesDelegate = valuesDelegate;

            Active = true;
            Label = "";
            Mode = EStopFunctionMode.Quickstop;
            getMacroCode();
        }

        /// <summary>
        /// Copies a StopFunction's settings. A null or non-StopFunction argument makes the cast
        /// fail, and the failure surfaces as an Exception with the original as its inner exception.
        /// Instruction is not copied and keeps its default of 0.
        /// </summary>
        public StopFunction(IComposerFunction origin_func)
        {
            try
            {
                Active = ((StopFunction)origin_func).Active;
                Delegate = ((StopFunction)origin_func).Delegate;
                Size = ((StopFunction)origin_func).Size;
                Comment = ((StopFunction)origin_func).Comment;
                Label = ((StopFunction)origin_func).Label;
                Mode = ((StopFunction)origin_func).Mode;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create function by copy", ex);
            }

        
        }
        #endregion
        #region public_def_properties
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
        public String Name
        {
            get { return "Stop Function"; }
        }
        [Display(AutoGenerateField = false)]
        public String Description
        {
            get
            {
                return GetDescription();
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.Stop; }
        }
        [Display(AutoGenerateField = false)]
        public String TypeString
        {
            // Reads the Description attribute of the EFunctionType value; Stop has none, so this
            // yields "Stop", whereas ProfilePosition would yield "Profile Position".
            get
            {
                String typeString = Type.ToString();

                System.Reflection.FieldInfo field = Type.GetType().GetField(Type.ToString());

                System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    typeString = attributes[0].Description;
                }

                return typeString;
            }
        }
        [Display(AutoGenerateField = false)]
        public ushort Instruction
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
        /// <summary>
        /// getMacroCode sets this, rather than the callers of the default constructor.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public ushort Size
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
        public String Comment
        {
            get { return _sComment; }
            set
            {
                _sComment = value;
                OnPropertyChanged("Comment");
            }
        }
        [Display(Name = "Mode", Order = 1)]
        public EStopFunctionMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
                // Description is built from Mode, so bindings that show it must refresh as well.
                OnPropertyChanged("Description");

            }
        }
        /// <summary>
        /// Builds the macro listing: a line holding only Comment, a fixed call line, one parameter
        /// line for the current Mode, then a fixed closing call. For example, Halt gives the
        /// comment, the call, the Halt parameter and the closing call. Each mode is tested in a
        /// separate if, so a Mode value outside the three named ones adds no parameter line.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            EmclMacro macroCode = new EmclMacro();
            macroCode.Instructions.Add(new MacroInstruction("", "", "", Comment));
            macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000006", "Call to Stop Function"));
            if (Mode == EStopFunctionMode.Quickstop)
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Stop Parameter = Mode Quick Stop"));
            if (Mode == EStopFunctionMode.Halt)
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Stop Parameter = Mode Halt"));
            if (Mode == EStopFunctionMode.Slowstop)
                macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000002", "Stop Parameter = Mode Slow Stop"));
            macroCode.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
            // Size is set to 3 whatever the Mode is.
            Size = 3;
            return macroCode;
        }

        #endregion
        /// <summary>
        /// The body is empty: the only editable field is Mode, which stays visible.
        /// </summary>
        public void RefreshFieldsVisibility()
        {

        }

        #region private_methods
        /// <summary>
        /// Uses the enum name rather than its Description, so Slowstop reads "Mode: Slowstop", not
        /// "Slow Stop".
        /// </summary>
        private string GetDescription()
        {
            string description = "";
            description = "Mode: " + Mode.ToString();

            return description;
        }

        #endregion
    }
    #endregion
}

/*
 * Models the macro step that sets a digital or an analog output: its properties feed a generated
 * property editor, and getMacroCode turns them into object writes. Setting Output raises
 * notifications for Output and Description, then shows only the fields that apply to that output
 * type by changing each field's DisplayAttribute.AutoGenerateField, and finally calls the change
 * delegate once so the caller can react. getMacroCode also sets Size to the number of instructions
 * it emits after the comment line. ComposerMacroMemento uses the copy constructor to snapshot a
 * function.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Telerik.Windows.Controls;
using MCManager.Models;
using System.Windows;
using System.Windows.Controls;
using MCComposer.Views;

namespace MCComposer.Models
{
    public class SetOutputFunction : ViewModelBase, IComposerFunction
    {
        private OnChangedValuesDelegate _changedValuesDelegate;

        private bool _bIsActive;

        private UInt16 _u16Size;
        private string _sComment;
        private UInt16 _u16Instruction;
        private string _sLabel;

        private ESetOutputType _output;
        private ESetOutputDigitalOutput _digitalOutput;
        private ESetOutputDigitalValue _digitalValue;
        private ESetOutputAnalogOutput _analogOutput;
        private string _analogValue;

        /// <summary>
        /// False while SetFieldsVisibilityByOutput changes the first three fields, so the delegate
        /// runs once per visibility update, on the last field; after the first update it stays
        /// true.
        /// </summary>
        private bool _bDelegateActive;

        public SetOutputFunction(OnChangedValuesDelegate valuesDelegate)
        {
            // Must come first: setting Output below ends by invoking this delegate, so a null
            // valuesDelegate throws there.
            _changedValuesDelegate = valuesDelegate;
            Active = true;
            Label = "";
            Output = ESetOutputType.DigitalOutput;
            // Set through the fields, after Output, so they raise no notifications. getMacroCode
            // then runs only to set Size (2 for the digital default), and the macro it returns is
            // dropped.
            _digitalValue = ESetOutputDigitalValue.On;
            _digitalOutput = ESetOutputDigitalOutput.GPO1;
            _analogValue = "0";
            _analogOutput = ESetOutputAnalogOutput.A11Bits;
            this.getMacroCode();
        }

        public SetOutputFunction(IComposerFunction origin_func)
        {
            try
            {
                // Each value is read from origin_func cast to SetOutputFunction; another class
                // throws InvalidCastException, which is rethrown wrapped. Delegate is copied
                // before Output because the Output setter invokes it.
                this.Active = ((SetOutputFunction)origin_func).Active;
                this.Delegate = ((SetOutputFunction)origin_func).Delegate;
                this.Size = ((SetOutputFunction)origin_func).Size;
                this.Comment = ((SetOutputFunction)origin_func).Comment;
                this.Label = ((SetOutputFunction)origin_func).Label;
                this.Output = ((SetOutputFunction)origin_func).Output;
                this.DigitalOutput = ((SetOutputFunction)origin_func).DigitalOutput;
                this.DigitalValue = ((SetOutputFunction)origin_func).DigitalValue;
                this.AnalogOutput = ((SetOutputFunction)origin_func).AnalogOutput;
                this.AnalogValue = ((SetOutputFunction)origin_func).AnalogValue;
            }
            catch (System.Exception e)
            {
                throw (new System.Exception("Unable to create function by copy", e));
            }
        }

        #region IComposerFunction Properties
        /// <summary>
        /// AutoGenerateField = false keeps these interface properties out of the generated fields;
        /// Order on the specific properties sets the order in which those fields appear.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool Active
        {
            get { return _bIsActive; }
            set { _bIsActive = value; OnPropertyChanged("Active"); }
        }

        [Display(AutoGenerateField = false)]
        public OnChangedValuesDelegate Delegate
        {
            get { return _changedValuesDelegate; }
            set { _changedValuesDelegate = value; OnPropertyChanged("Delegate"); }
        }

        [Display(AutoGenerateField = false)]
        public string Name
        {
            get { return "Set Output Function"; }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get { return GetDescription(); }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get { return EFunctionType.SetOutput; }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                string description = Type.ToString();
                // Type.GetType() is the EFunctionType enum type, and GetField with the member's
                // name finds that enum member. Its DescriptionAttribute text is returned when
                // present; otherwise the member name is.
                FieldInfo fi = Type.GetType().GetField(Type.ToString());
                DescriptionAttribute[] attributes =
                    (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    description = attributes[0].Description;
                }
                return description;
            }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Instruction
        {
            get { return _u16Instruction; }
            set { _u16Instruction = value; OnPropertyChanged("Instruction"); }
        }

        [Display(AutoGenerateField = false)]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; OnPropertyChanged("Label"); }
        }

        [Display(AutoGenerateField = false)]
        public UInt16 Size
        {
            get { return _u16Size; }
            set { _u16Size = value; OnPropertyChanged("Size"); }
        }

        [Display(AutoGenerateField = false)]
        public string Comment
        {
            get { return _sComment; }
            set { _sComment = value; OnPropertyChanged("Comment"); }
        }
        #endregion

        #region Specific Properties
        [Display(Name = "Output", Order = 1)]
        public ESetOutputType Output
        {
            get { return _output; }
            set
            {
                _output = value;
                OnPropertyChanged("Output");
                // Description depends on the output type, so it is announced here too, before the
                // visibility update runs.
                OnPropertyChanged("Description");
                SetFieldsVisibilityByOutput(value);
            }
        }

        [Display(Name = "Digital Output", Order = 2)]
        public ESetOutputDigitalOutput DigitalOutput
        {
            get { return _digitalOutput; }
            set { _digitalOutput = value; OnPropertyChanged("DigitalOutput"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Digital Value", Order = 3)]
        public ESetOutputDigitalValue DigitalValue
        {
            get { return _digitalValue; }
            set { _digitalValue = value; OnPropertyChanged("DigitalValue"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Analog Output", Order = 4)]
        public ESetOutputAnalogOutput AnalogOutput
        {
            get { return _analogOutput; }
            set { _analogOutput = value; OnPropertyChanged("AnalogOutput"); OnPropertyChanged("Description"); }
        }

        [Display(Name = "Analog Value", Order = 5)]
        public string AnalogValue
        {
            get { return _analogValue; }
            set { _analogValue = value; OnPropertyChanged("AnalogValue"); OnPropertyChanged("Description"); }
        }
        #endregion

        #region IComposerFunction Methods
        public EmclMacro getMacroCode()
        {
            DataTransformer transformer = new DataTransformer();

            EmclMacro mMacroSetOutput = new EmclMacro();

            // Reset first so repeated calls do not add up. Size ends at 1 for analog and 2 for
            // digital, not counting the comment line.
            this.Size = 0;

            // The first instruction carries only the function's Comment, with an empty index,
            // subindex and value.
            mMacroSetOutput.Instructions.Add(new MacroInstruction("", "", "", Comment));

            if (this._output == ESetOutputType.AnalogOutput)
            {
                // DataTransformer converts the analog value text, which is then ORed with a
                // constant that depends on the bit width; both widths write to index 0x2c05,
                // subindex 0x03.
                ulong u64VAnalog = transformer.getNumericValueU64(this._analogValue);
                if (this._analogOutput == ESetOutputAnalogOutput.A11Bits)
                {
                    u64VAnalog = 83884215984193536 | u64VAnalog;
                    mMacroSetOutput.Instructions.Add(
                        new MacroInstruction("0x2c05", "0x03", u64VAnalog.ToString(),
                            "Set Analog 11 bits Output"));
                }
                if (this._analogOutput == ESetOutputAnalogOutput.A16Bits)
                {
                    u64VAnalog = 155941810022121472 | u64VAnalog;
                    mMacroSetOutput.Instructions.Add(
                        new MacroInstruction("0x2c05", "0x03", u64VAnalog.ToString(),
                            "Set Analog 16 bits Output"));
                }
                this.Size = (UInt16)(this.Size + 1);
            }
            else if (this._output == ESetOutputType.DigitalOutput)
            {
                // The output's number is shifted left by 16. Because 0xffffffff is a uint, &
                // widens the int to long and keeps only its low 32 bits, so the value ORed into
                // the constant is never negative.
                int i32VDigital = (Convert.ToInt32(this._digitalOutput) << 16);
                long i64VDigital = 171416336671440896 | (i32VDigital & 0xffffffff);
                mMacroSetOutput.Instructions.Add(
                    new MacroInstruction("0x2c05", "0x03", i64VDigital.ToString(),
                        "Set Digital Mask"));

                // Because + binds tighter than <<, the digital value's number is shifted left by
                // 16 + the output's number − 1. The result is then widened and masked as above.
                i32VDigital = (Convert.ToInt32(this._digitalValue) << 16 + Convert.ToInt32(this._digitalOutput) - 1);
                i64VDigital = 99358742633512960 | (i32VDigital & 0xffffffff);
                mMacroSetOutput.Instructions.Add(
                    new MacroInstruction("0x2c05", "0x03", i64VDigital.ToString(),
                        "Set Digital Output"));
                this.Size = (UInt16)(this.Size + 2);
            }

            return mMacroSetOutput;
        }

        #endregion //IComposerFunction Methods

        #region Private Methods
        public void RefreshFieldsVisibility()
        {
            // Reassigning the same value reruns the setter: the notifications, the visibility
            // update and one delegate call.
            Output = Output;
        }
        private string GetDescription()
        {
            string sDescription = "";
            // Any output type other than these two gives an empty description.
            switch (_output)
            {
                case ESetOutputType.DigitalOutput:
                    sDescription = "Output: " + _digitalOutput.ToString() + "; Value: " + _digitalValue.ToString();
                    break;
                case ESetOutputType.AnalogOutput:
                    sDescription = "Output: " + _analogOutput.ToString() + "; Value: " + _analogValue.ToString();
                    break;
            }
            return sDescription;
        }

        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            // The descriptor is looked up by this class's type, not by this instance, and the
            // DisplayAttribute found there is changed in place.
            PropertyDescriptor PropDesc = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute attribute = (DisplayAttribute)PropDesc.Attributes[typeof(DisplayAttribute)];
            attribute.AutoGenerateField = bVisible;
            if (_bDelegateActive)
            {
                this.Delegate();
            }
        }

        private void SetFieldsVisibilityByOutput(ESetOutputType outputType)
        {
            bool bVisibleOutput = false;
            bool bVisibleValue = false;
            bool bVisibleAnalog = false;
            bool bVisibleAValue = false;

            // Any output type other than these two leaves all four flags false, which hides every
            // specific field.
            switch (outputType)
            {
                case ESetOutputType.DigitalOutput:
                    bVisibleOutput = true;
                    bVisibleValue = true;
                    bVisibleAnalog = false;
                    bVisibleAValue = false;
                    break;
                case ESetOutputType.AnalogOutput:
                    bVisibleOutput = false;
                    bVisibleValue = false;
                    bVisibleAnalog = true;
                    bVisibleAValue = true;
                    break;
            }
            _bDelegateActive = false;
            SetFieldVisible("DigitalOutput", bVisibleOutput);
            SetFieldVisible("DigitalValue", bVisibleValue);
            SetFieldVisible("AnalogOutput", bVisibleAnalog);
            _bDelegateActive = true;
            SetFieldVisible("AnalogValue", bVisibleAValue);
        }

        #endregion //Private Methods
    }
}

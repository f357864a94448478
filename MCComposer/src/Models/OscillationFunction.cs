/*
 * Models one oscillation step of a macro: an oscillation type plus amplitude and frequency kept as
 * text and edited in a property grid through Display attributes. getMacroCode turns those values
 * into numbers, emits a comment line and three controller instructions, and sets Size to 3.
 * ComposerMacro uses that Size for memory and jump calculations. The main constructor reads
 * default amplitude and frequency from the selected controller and runs getMacroCode once, so Size
 * is already set when the function is added. The copy constructor copies the fields of another
 * OscillationFunction. Changing the type, amplitude or frequency also raises Description so
 * summaries refresh.
 */
using MCManager.Models;
using System;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace MCComposer.Models
{
    public class OscillationFunction : ViewModelBase, IComposerFunction
    {
        #region Attributes

        /// <summary>
        /// Callback that SetFieldVisible invokes. ComposerMacro sets it to null when the function
        /// is deleted.
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;

        bool _bIsActive;
        UInt16 _u16Size;
        string _sComment;

        UInt16 _u16Instruction;
        string _sLabel;

        EOscillationType _oscillationType;
        string _sAmplitude;
        string _sFrequency;

        /// <summary>
        /// False during the main constructor and true afterwards; it decides whether
        /// SetFieldVisible calls the callback. The copy constructor never sets it, so in a copy it
        /// stays false.
        /// </summary>
        bool _bDelegateActive;

        /// <summary>
        /// The controller that supplies the default values; copies take it from SelectedController.
        /// </summary>
        MotionController _myMC;

        #endregion

        #region Constructors

        public OscillationFunction(OnChangedValuesDelegate valuesDelegate, MCManager.Models.MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;

            //Constant values
            DataTransformer d = new DataTransformer();

            Active = true;
            Label = "";
            OscillationType = EOscillationType.Sinusoidal;
            // The controller object values are read as unsigned 16-bit and 8-bit numbers and
            // stored as decimal text, the same form the user types into the grid.
            AmplitudeConstant = d.getNumericValueU16(_myMC.getObjectByIndex("0x2436", "0x02").Value).ToString();
            FrequencyConstant = d.getNumericValueU8(_myMC.getObjectByIndex("0x2436", "0x03").Value).ToString();

            //Create macro code with current values
            getMacroCode();
            // Enabled last, so the callback is not called while the object is being built.
            _bDelegateActive = true;
        }

        /// <summary>
        /// origin_func must be an OscillationFunction, and any other object fails the cast and is
        /// rethrown wrapped. Size is copied, not recomputed. Instruction is not copied and stays 0
        /// until UpdateMemoryUsage numbers the copy.
        /// </summary>
        public OscillationFunction(IComposerFunction origin_func)
        {
            try
            {
                //Constant values
                _myMC = ((OscillationFunction)origin_func).SelectedController;
                DataTransformer d = new DataTransformer();

                //Copy Values
                this.Active = ((OscillationFunction)origin_func).Active;
                // The copy shares the original's callback instance.
                this.Delegate = ((OscillationFunction)origin_func).Delegate;
                this.Size = ((OscillationFunction)origin_func).Size;
                this.Comment = ((OscillationFunction)origin_func).Comment;
                this.Label = ((OscillationFunction)origin_func).Label;

                this.OscillationType = ((OscillationFunction)origin_func).OscillationType;
                this.AmplitudeConstant = ((OscillationFunction)origin_func).AmplitudeConstant;
                this.FrequencyConstant = ((OscillationFunction)origin_func).FrequencyConstant; 
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create function by copy", e);
            }

        }
        #endregion

        #region Properties
        /// <summary>
        /// AutoGenerateField = false keeps bookkeeping properties out of the property grid; only
        /// the three oscillation settings carry a display name and order.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get { return _myMC; }
        }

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
                return "Oscillation Function";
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
                return EFunctionType.Oscillation;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Returns the DescriptionAttribute text of the enum member when it has one,
                // otherwise the member name.
                string enumValueName = Type.ToString();
                FieldInfo field = Type.GetType().GetField(Type.ToString());

                DescriptionAttribute[] attributeArray = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributeArray.Length > 0)
                {
                    enumValueName = attributeArray[0].Description;
                }
                return enumValueName;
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
        public string Label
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

        [Display(Name = "Type", Order = 1)]
        public EOscillationType OscillationType
        {
            get
            {
                return _oscillationType;
            }
            set
            {
                _oscillationType = value;
                OnPropertyChanged("OscillationType");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Amplitude (c)", Order = 2)]
        public string AmplitudeConstant
        {
            get
            {
                return _sAmplitude;
            }
            set
            {
                _sAmplitude = value;
                OnPropertyChanged("AmplitudeConstant");
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Frequency (Hz)", Order = 3)]
        public string FrequencyConstant
        {
            get
            {
                return _sFrequency;
            }
            set
            {
                _sFrequency = value;
                OnPropertyChanged("FrequencyConstant");
                OnPropertyChanged("Description");
            }

        }

        #endregion

        /// <summary>
        /// Size is reset and then counted once per controller instruction, ending at 3. The comment
        /// line is not counted. Callers that need Size must run this method after any value change.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            DataTransformer d = new DataTransformer();
            EmclMacro m = new EmclMacro();

            //Create Macro Code
            //---------------------------------------------------------

            //Function size in instructions
            Size = 0;

            //Comment
            m.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            //Set mode of operation to Cyclic Synchronous (0x60601000)
            m.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x60601000000008", "Set mode of operation to cyclic sync"));
            Size += 1;

            //Set amplitude
            UInt16 displ = (UInt16)d.getNumericValue16(_sAmplitude);
            // The amplitude, parsed from text, is ORed into the low-order bits of the fixed 64-bit
            // constant. The mask keeps all 16 bits, and the result is sent as the decimal string
            // of the combined number.
            Int64 macroInstruction = ((Int64)154307729584816128L) | (displ & 0xFFFFFFFF);

            m.Instructions.Add(new MacroInstruction("0x2c05", "0x03", macroInstruction.ToString(), "Set Amplitude"));
            Size += 1;

            //Set frequency
            Byte frequency = (Byte)d.getNumericValue8(_sFrequency);
            // Same combination for the frequency, reduced to a single byte before the OR.
            macroInstruction = ((Int64)226365323622744064L) | (frequency & 0xFFFFFFFF);

            m.Instructions.Add(new MacroInstruction("0x2c05", "0x03", macroInstruction.ToString(), "Set Frequency"));
            Size += 1;


            //---------------------------------------------------------

            return m;
        }

        /// <summary>
        /// Assigning the property to itself changes nothing but raises OscillationType and
        /// Description again, so bound views redraw.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            OscillationType = OscillationType;
        }

        #region Private Methods
        /// <summary>
        /// Example: Sinusoidal, "500" and "10" give "Type: Sinusoidal; Amplitude: 500; Frequency:
        /// 10".
        /// </summary>
        private string GetDescription()
        {
            string sDescription = "Type: " + OscillationType.ToString() + 
                "; Amplitude: " + AmplitudeConstant.ToString() +
                "; Frequency: " + FrequencyConstant.ToString();

            return sDescription;
        }

        /// <summary>
        /// Changes AutoGenerateField on the DisplayAttribute that TypeDescriptor returns for this
        /// class's property, not on a per-instance copy. After that it invokes the callback, but
        /// only once construction has finished.
        /// </summary>
        void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            //Sets or unsets a property visible in the property grid
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];

            DisplayAttribute displayAttribute = (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)];
            displayAttribute.AutoGenerateField = bVisible;

            if (_bDelegateActive)
            {
                Delegate();
            }
        }
        #endregion

    }
}

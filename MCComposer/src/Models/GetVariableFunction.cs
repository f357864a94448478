using System;
using MCManager.Models;
using MCManager;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.ComponentModel;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class GetVariableFunction : ViewModelBase, IComposerFunction
    {
        /// <summary>
        /// Callback held for the composer; this class only stores and copies it and never invokes
        /// it.
        /// </summary>
        OnChangedValuesDelegate _changedValuesDelegate;
        bool _bIsActive;
        UInt16 _u16Size;
        string _sComment;
        UInt16 _u16Instruction;
        string _sLabel;
        string _sIndex;
        string _sSubindex;

        /// <summary>
        /// Controller whose object dictionary getMacroCode queries; only the constructors set it,
        /// and SelectedController exposes it read-only.
        /// </summary>
        MotionController _myMC;


        /// <summary>
        /// Defaults to entry 0x6040, subindex 0x00, and mc must be non-null because getMacroCode
        /// dereferences it. The final getMacroCode call checks that default against the controller
        /// and sets Size to 2; the macro it returns is discarded.
        /// </summary>
        public GetVariableFunction(OnChangedValuesDelegate valuesDelegate,  MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            Active = true;
            Label = "";
            Index = "0x6040";
            SubIndex = "0x00";

            getMacroCode();
        }

        /// <summary>
        /// Copy constructor: origin_func must be a GetVariableFunction, or the cast fails. The copy
        /// shares the same controller and delegate references, and since getMacroCode is not
        /// called, Size is copied rather than recomputed.
        /// </summary>
        public GetVariableFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((GetVariableFunction)origin_func).SelectedController;
                
                Active = ((GetVariableFunction)origin_func).Active;
                Delegate = ((GetVariableFunction)origin_func).Delegate;
                Size = ((GetVariableFunction)origin_func).Size;
                Comment = ((GetVariableFunction)origin_func).Comment;
                Label = ((GetVariableFunction)origin_func).Label;
                Index = ((GetVariableFunction)origin_func).Index;
                SubIndex = ((GetVariableFunction)origin_func).SubIndex;

            }
            catch (Exception e)
            {
                // Any failure, including a bad cast, is rethrown with the original exception kept
                // as the inner one.
                throw new Exception("Unable to create function by copy", e);
            }

        }



        //IMPLEMENTED INTERFACE PROPERTIES
        #region Interface Properties

        [Display(AutoGenerateField = false)]
        public MotionController SelectedController
        {
            get
            {
                return _myMC;
            }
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
                return "Get Variable Function";
            }
        }

        [Display(AutoGenerateField = false)]
        public string Description
        {
            get
            {
                // Built from the current Index and SubIndex, e.g. "Get; Index: 0x6040; SubIndex:
                // 0x00".
                return "Get" + "; Index: " + Index + "; SubIndex: " + SubIndex; 
            }
        }

        [Display(AutoGenerateField = false)]
        public EFunctionType Type
        {
            get
            {
                return EFunctionType.GetVariable;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                 // Uses the DescriptionAttribute of the matching EFunctionType member when one
                 // exists, otherwise the member name.
                 string retval = Type.ToString();
                FieldInfo fi = Type.GetType().GetField(Type.ToString());
                DescriptionAttribute[] attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute),
                false);
                if (attributes.Length > 0)
                {
                    retval = attributes[0].Description;
                }
                return retval;

            }
        }
        #endregion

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


        [Display(Name = "Index", Order = 1)]
        public string Index
        {
            get
            {
                return this._sIndex;
            }
            set
            {
                this._sIndex = value;
                OnPropertyChanged("Index");
                // Description is computed from Index, so bound views need this second notice to
                // refresh it.
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "SubIndex", Order = 2)]
        public string SubIndex
        {
            get
            {
                return this._sSubindex;
            }
            set
            {
                this._sSubindex = value;
                OnPropertyChanged("SubIndex");
                // Same reason as in Index: Description also contains SubIndex.
                OnPropertyChanged("Description");
            }
        }


        #region Interface Functions
        /// <summary>
        /// The controller lookup runs before any address is encoded, so an unknown entry throws
        /// with Size left at 0 and no macro returned.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            DataTransformer transformer = new DataTransformer();

            Size = 0;

            EmclMacro instructions = new EmclMacro();
            // The first entry carries only the user comment, with empty address fields, and is not
            // counted in Size.
            instructions.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            ulong iIndex = transformer.getNumericValueU32(_sIndex);
            ulong iSubIndex = transformer.getNumericValueU32(_sSubindex);


            // Throws a message-less Exception when the controller has no object for this index and
            // subindex pair. Callers of the first constructor see this exception as well.
            MCObject variable = _myMC.getObjectByIndex(_sIndex, _sSubindex);
            if (variable == null)
            {
                throw new Exception();
            }


            // SubIndex is placed from bit 56 and Index from bit 40. With Index 0x6040 and SubIndex
            // 0x00, the OR below gives 0x0060404100000000.
            iSubIndex = (transformer.getNumericValueU64(_sSubindex) << 56);
            iIndex = (transformer.getNumericValueU64(_sIndex) << 40);

            ulong value = 0x0000004100000000 | iSubIndex | iIndex;
            // value.ToString() produces a decimal string, unlike the hex literal used in the wait
            // instruction.
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Get Value"));
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0xD2C02400000000A", "Wait 10 ms"));

            // Counts the get and wait instructions, not the comment line.
            Size += 2;

            return instructions;
        }

        /// <summary>
        /// Nothing to do here: this class never changes field visibility.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
        }
        #endregion

    }


}

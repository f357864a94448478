/*
 * Models the homing step of a motion macro. The user picks a method, direction, switch and edge
 * plus speeds, force, timeout and offset, and getMacroCode turns these into a fixed list of
 * parameter writes followed by the homing call. The Method and Switch setters control which fields
 * are shown: they rewrite DisplayAttribute flags through SetFieldVisible and then invoke Delegate
 * so the host can rebuild its form. _bDelegateActive gates those callbacks, so both constructors
 * fill the fields first and enable it only at the end. Numeric fields stay strings until
 * DataTransformer parses them while the macro is built.
 */
using System;
using System.Linq;
using MCManager.Models;
using MCManager;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
    public class HomingFunction : ViewModelBase, IComposerFunction
    {
        OnChangedValuesDelegate _changedValuesDelegate;
        bool _bIsActive;
        UInt16 _u16Size;
        string _sComment;
        UInt16 _u16Instruction;
        string _sLabel;
        EHomingFunctionMethod _method;
        EHomingFunctionDirection _direction;
        EHomingFunctionSwitch _switch;
        EHomingFunctionEdge _homeEdge;
        string _sAcceleration;
        string _sVelocityStopSearch;
        string _sForceEndstopDetection;
        string _sVelocityIndexSearch;
        string _sTimeout;
        string _sHomeOffset;
        MotionController _myMC;
        /// <summary>
        /// Whether the Switch field is shown. SetFieldsVisibilityByMethod sets it and
        /// SetFieldsVisibilityBySwitch reads it, so the method layout must be applied before
        /// switch-dependent fields can appear.
        /// </summary>
        bool _bSwitchVisible;
        /// <summary>
        /// While false, the visibility updates triggered by setters skip Delegate; both
        /// constructors keep it false until their fields are filled.
        /// </summary>
        bool _bDelegateActive;

        /// <summary>
        /// Reads the initial acceleration, speeds, force, timeout and offset from the controller's
        /// current object values. The controller must return an object for all six index pairs,
        /// because .Value is read without a check. Method is set last, after _bDelegateActive
        /// becomes true, so its setter applies the UseCurrentPosition layout and invokes Delegate
        /// once; valuesDelegate must therefore be non-null.
        /// </summary>
        public HomingFunction(OnChangedValuesDelegate valuesDelegate,  MotionController mc)
        {
            _changedValuesDelegate = valuesDelegate;
            _myMC = mc;
            DataTransformer transformer = new DataTransformer();
            _bSwitchVisible = false;
            Active = true;
            Label = "";
            _bDelegateActive = false;

            Direction = EHomingFunctionDirection.Positive;
            // _bSwitchVisible is still false here, so this setter hides all six switch-dependent
            // fields, and because delegates are off it triggers no callback.
            Switch = EHomingFunctionSwitch.Home;
            HomeEdge = EHomingFunctionEdge.Rising;

            Acceleration = transformer.getNumericValueU32(_myMC.getObjectByIndex("0x609A", "0x00").Value).ToString();
            VelocityStopSearch = transformer.getNumericValueU32(_myMC.getObjectByIndex("0x6099", "0x01").Value).ToString();
            VelocityIndexSearch = transformer.getNumericValueU32(_myMC.getObjectByIndex("0x6099", "0x02").Value).ToString();
            ForceEndstopDetection = transformer.getNumericValueU16(_myMC.getObjectByIndex("0x2102", "0x02").Value).ToString();
            Timeout = transformer.getNumericValueU16(_myMC.getObjectByIndex("0x2102", "0x01").Value).ToString();
            HomeOffset = transformer.getNumericValue32(_myMC.getObjectByIndex("0x607C", "0x00").Value).ToString();

            _bDelegateActive = true;
            Method = EHomingFunctionMethod.UseCurrentPosition;
            
            
            // The result is discarded; the call only sets Size to 10.
            getMacroCode();
        }

        /// <summary>
        /// Copy constructor: origin_func must be a HomingFunction, or the cast fails. Delegates
        /// stay off during copying, so the Switch and Method setters only reapply visibility.
        /// Method is copied last so that the final layout follows the copied method. The controller
        /// and delegate are shared references, not copies.
        /// </summary>
        public HomingFunction(IComposerFunction origin_func)
        {
            try
            {
                _myMC = ((HomingFunction)origin_func).SelectedController;
                _bSwitchVisible = false;
                _bDelegateActive = false;

                Active = ((HomingFunction)origin_func).Active;
                Delegate = ((HomingFunction)origin_func).Delegate;
                Size = ((HomingFunction)origin_func).Size;
                Comment = ((HomingFunction)origin_func).Comment;
                Label = ((HomingFunction)origin_func).Label;
                Direction = ((HomingFunction)origin_func).Direction;
                Switch = ((HomingFunction)origin_func).Switch;
                HomeEdge = ((HomingFunction)origin_func).HomeEdge;
                Acceleration = ((HomingFunction)origin_func).Acceleration;
                VelocityStopSearch = ((HomingFunction)origin_func).VelocityStopSearch;
                ForceEndstopDetection = ((HomingFunction)origin_func).ForceEndstopDetection;
                VelocityIndexSearch = ((HomingFunction)origin_func).VelocityIndexSearch;
                Timeout = ((HomingFunction)origin_func).Timeout;
                HomeOffset = ((HomingFunction)origin_func).HomeOffset;
                Method = ((HomingFunction)origin_func).Method;

                _bDelegateActive = true;
            }
            catch (Exception e)
            {
                // The original failure is kept as the inner exception.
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
                return "Homing Function";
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
                return EFunctionType.Homing;
            }
        }

        [Display(AutoGenerateField = false)]
        public string TypeString
        {
            get
            {
                // Same attribute lookup as GetDescription, applied to the function type; the
                // member name is the fallback.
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

        /// <summary>
        /// RefreshProperties.All tells a property grid to requery every property after a change.
        /// That is how the grid picks up the visibility flags rewritten by
        /// SetFieldsVisibilityByMethod.
        /// </summary>
        [Display(Name = "Method", Order = 1, AutoGenerateField = true)]
        [RefreshProperties(RefreshProperties.All)]
        public EHomingFunctionMethod Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
                OnPropertyChanged("Method");
                // Visibility is reapplied, and Delegate possibly invoked, before the Description
                // notice is raised.
                SetFieldsVisibilityByMethod(value);
                OnPropertyChanged("Description");
            }
        }

        [Display(Name = "Direction", Order = 3, AutoGenerateField = true)]
        public EHomingFunctionDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
                OnPropertyChanged("Direction");
            }
        }

        [Display(Name = "Switch", Order = 4, AutoGenerateField = true)]
        [RefreshProperties(RefreshProperties.All)]
        public EHomingFunctionSwitch Switch
        {
            get
            {
                return _switch;
            }
            set
            {
                _switch = value;
                OnPropertyChanged("Switch");
                // Reapplies the switch-dependent fields; they stay hidden unless the current
                // method has made Switch visible.
                SetFieldsVisibilityBySwitch(value);
            }
        }

        [Display(Name = "Home Edge", Order = 5, AutoGenerateField = true)]
        public EHomingFunctionEdge HomeEdge
        {
            get
            {
                return _homeEdge;
            }
            set
            {
                _homeEdge = value;
                OnPropertyChanged("HomeEdge");
            }
        }

        [Display(Name = "Acceleration (c/s2)", Order = 6, AutoGenerateField = true)]
        public string Acceleration
        {
            get
            {
                return _sAcceleration;
            }
            set
            {
                _sAcceleration = value;
                OnPropertyChanged("Acceleration");
            }
        }

        [Display(Name = "Velocity for End Stop (c/s)", Order = 7, AutoGenerateField = true)]
        public string VelocityStopSearch
        {
            get
            {
                return _sVelocityStopSearch;
            }
            set
            {
                _sVelocityStopSearch = value;
                OnPropertyChanged("VelocityStopSearch");
            }
        }

        [Display(Name = "Velocity for Index Search (c/s)", Order = 8, AutoGenerateField = true)]
        public string VelocityIndexSearch
        {
            get
            {
                return _sVelocityIndexSearch;
            }
            set
            {
                _sVelocityIndexSearch = value;
                OnPropertyChanged("VelocityIndexSearch");
            }
        }

        [Display(Name = "Force for End Stop (‰r)", Order = 9, AutoGenerateField = true)]
        public string ForceEndstopDetection
        {
            get
            {
                return _sForceEndstopDetection;
            }
            set
            {
                _sForceEndstopDetection = value;
                OnPropertyChanged("ForceEndstopDetection");
            }
        }

        [Display(Name = "Timeout (ms)", Order = 10, AutoGenerateField = true)]
        public string Timeout
        {
            get
            {
                return _sTimeout;
            }
            set
            {
                _sTimeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        [Display(Name = "Home Offset (c)", Order = 11, AutoGenerateField = true)]
        public string HomeOffset
        {
            get
            {
                return _sHomeOffset;
            }
            set
            {
                _sHomeOffset = value;
                OnPropertyChanged("HomeOffset");
            }
        }


        #region Interface Functions
        /// <summary>
        /// After the comment line, emits seven parameter writes, the homing call, a wait and a BIOS
        /// call. Each write places a 32-bit value in the low half of a 64-bit word whose high half
        /// is a fixed prefix for the target parameter. All seven writes are emitted regardless of
        /// which fields are hidden, so hidden fields still contribute their last values.
        /// </summary>
        public EmclMacro getMacroCode()
        {
            ulong value;
            int iNumber;
            int iMethodNumber = 0;
            DataTransformer transformer = new DataTransformer();

            EmclMacro instructions = new EmclMacro();
            instructions.Instructions.Add(new MacroInstruction("", "", "", _sComment));

            // Maps method, direction, switch and edge to a homing method number. For example,
            // Switch, Positive, Home and Falling gives 19, and the same with Negative gives 21.
            // Any combination no branch matches leaves the number at 0.
            if (_method == EHomingFunctionMethod.Endstop)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    iMethodNumber = -4;
                }
                else
                {
                    iMethodNumber = -3;
                }
            }
            else if (_method == EHomingFunctionMethod.EndstopAndIndexpulse)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    iMethodNumber = -2;
                }
                else
                {
                    iMethodNumber = -1;
                }
            }
            else if (_method == EHomingFunctionMethod.Indexpulse)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    iMethodNumber = 34;
                }
                else
                {
                    iMethodNumber = 33;
                }
            }
            else if (_method == EHomingFunctionMethod.UseCurrentPosition)
            {
                // The only method whose number does not depend on Direction.
                iMethodNumber = 35;
            }
            else if (_method == EHomingFunctionMethod.Switch)
            {
                if (_direction == EHomingFunctionDirection.Positive)
                {
                    if (_switch == EHomingFunctionSwitch.Home)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Falling)
                        {
                            iMethodNumber = 19;
                        }
                        else
                        {
                            iMethodNumber = 20;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.HomeAndIndex)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Falling)
                        {
                            iMethodNumber = 3;
                        }
                        else
                        {
                            iMethodNumber = 4;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimit)
                    {
                        iMethodNumber = 18;
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimitAndIndex)
                    {
                        iMethodNumber = 2;
                    }

                }
                else if (_direction == EHomingFunctionDirection.Negative)
                {

                    if (_switch == EHomingFunctionSwitch.Home)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Falling)
                        {
                            iMethodNumber = 21;
                        }
                        else
                        {
                            iMethodNumber = 22;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.HomeAndIndex)
                    {
                        if (_homeEdge == EHomingFunctionEdge.Falling)
                        {
                            iMethodNumber = 5;
                        }
                        else
                        {
                            iMethodNumber = 6;
                        }
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimit)
                    {
                        iMethodNumber = 17;
                    }
                    else if (_switch == EHomingFunctionSwitch.MechanicalLimitAndIndex)
                    {
                        iMethodNumber = 1;
                    }
                }
            }

            //Homing Method 0x6098
            iNumber = System.Convert.ToInt32(iMethodNumber);
            // The mask keeps only the low 32 bits of the two's-complement value, so negative
            // numbers do not spill into the prefix. For example, -4 gives 0x00609810FFFFFFFC,
            // whereas the unmasked cast would give 0xFFFFFFFFFFFFFFFC.
            value = (ulong)0x0060981000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Homming Method"));
            
            //Acceleration 0x609A
            iNumber = transformer.getNumericValue32(_sAcceleration);
            value = (ulong)0x00609A4000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03",value.ToString(), "Write Homming Acceleration"));

            //Velocity (Switch search) 0x6099.1
            iNumber = transformer.getNumericValue32(_sVelocityStopSearch);
            value = (ulong)0x0160994000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Velocity for End Stop"));

            //Velocity (Index search) 0x6099.2
            iNumber = transformer.getNumericValue32(_sVelocityIndexSearch);
            value = (ulong)0x0260994000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Velocity for Index Search"));

            //If End Stop Force 0x2102.2
            iNumber = transformer.getNumericValue32(_sForceEndstopDetection);
            // Force is written through the same 32-bit path as the other values, although the
            // constructor reads it with the 16-bit reader.
            value = (ulong)0x0221022000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Force for End Stop"));

            //Timeout 0x2102.1
            iNumber = transformer.getNumericValue32(_sTimeout);
            value = (ulong)0x0121022000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Homing TimeOut"));

            //Homing Offset 0x607C
            iNumber = transformer.getNumericValue32(_sHomeOffset);
            value = (ulong)0x00607C4000000000 | ((ulong)iNumber & 0xFFFFFFFF);
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", value.ToString(), "Write Homing Offset"));


            //Call Homing 
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000005", "Call to Homing Function"));
            
            //Wait for event
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Homing Parameter = Mode Wait Reached"));

            //Call to BIOS
            instructions.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

            // Counts ten instructions: the seven writes plus the homing call, the wait and the
            // BIOS call; the comment line is excluded.
            Size = 10;
            return instructions;
        }

        /// <summary>
        /// Running the Method setter again reapplies this instance's layout to the DisplayAttribute
        /// flags. When delegates are active, it also invokes Delegate.
        /// </summary>
        public void RefreshFieldsVisibility()
        {
            //this function forces the homing fields to refresh their visibility
            Method = Method;
        }

        #endregion


        #region Auxiliar Functions
        /// <summary>
        /// Describes only the method: its DescriptionAttribute text when present, otherwise the
        /// enum name, prefixed with "Method: ".
        /// </summary>
        private string GetDescription()
        {
            string retval = Method.ToString();
            FieldInfo fi = Method.GetType().GetField(Method.ToString());
            DescriptionAttribute[] attributes =
            (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute),
            false);
            if (attributes.Length > 0)
            {
                retval = attributes[0].Description;
            }

            string sDescription = "";

            //Method
            sDescription = "Method: " + retval;

            return sDescription;
        }


        /// <summary>
        /// The DisplayAttribute is read from the type's property descriptors, not from this
        /// instance, so the flag it flips is not tied to one object; RefreshFieldsVisibility
        /// reapplies a given object's layout. Every property name passed to this method carries a
        /// DisplayAttribute, which the cast relies on.
        /// </summary>
        private void SetFieldVisible(string sPropertyName, bool bVisible)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
            DisplayAttribute attr = (DisplayAttribute)property.Attributes[typeof(DisplayAttribute)];
            if (attr.AutoGenerateField != bVisible)
            {
                attr.AutoGenerateField = bVisible;
            }
        }

        /// <summary>
        /// Decides which fields the chosen method needs. Direction, Switch and
        /// ForceEndstopDetection are applied on every call. For the Switch method, the remaining
        /// fields are handed to SetFieldsVisibilityBySwitch; otherwise the six are applied directly
        /// and Delegate is invoked if enabled.
        /// </summary>
        private void SetFieldsVisibilityByMethod(EHomingFunctionMethod homingMethod)
        {

            //Fields to be displayed
            bool bDirection = false;
            bool bHomeEdge = false;
            bool bAcceleration = false;
            bool bVelocityStopSearch = false;
            bool bVelocityIndexSearch = false;
            bool bForceEndstopDetection = false;
            bool bTimeout = false;
            bool bHomeOffset = false;

            switch (homingMethod)
            {
                case EHomingFunctionMethod.UseCurrentPosition: 
                    bDirection = false;
                    // _bSwitchVisible is a field rather than a local because
                    // SetFieldsVisibilityBySwitch reads it later.
                    _bSwitchVisible = false;
                    bHomeEdge = false;
                    bAcceleration = false;
                    bVelocityStopSearch = false;
                    bVelocityIndexSearch = false;
                    bForceEndstopDetection = false;
                    bTimeout = false;
                    bHomeOffset = true;
                    break;

                // The HomeEdge and speed flags set in this case are never applied: the branch
                // below returns early and lets the Switch setter choose them.
                case EHomingFunctionMethod.Switch: 
                    bDirection = true;
                    _bSwitchVisible = true;
                    bHomeEdge = true;
                    bAcceleration = false;
                    bVelocityStopSearch = false;
                    bVelocityIndexSearch = false;
                    bForceEndstopDetection = false;
                    bTimeout = false;
                    bHomeOffset = false;
                    break;

                case EHomingFunctionMethod.Indexpulse: 
                    bDirection = true;
                    _bSwitchVisible = false;
                    bHomeEdge = false;
                    bAcceleration = true;
                    bVelocityStopSearch = false;
                    bVelocityIndexSearch = true;
                    bForceEndstopDetection = false;
                    bTimeout = true;
                    bHomeOffset = true;
                    break;

                case EHomingFunctionMethod.EndstopAndIndexpulse: 
                    bDirection = true;
                    _bSwitchVisible = false;
                    bHomeEdge = false;
                    bAcceleration = true;
                    bVelocityStopSearch = true;
                    bVelocityIndexSearch = true;
                    bForceEndstopDetection = true;
                    bTimeout = true;
                    bHomeOffset = true;
                    break;

                case EHomingFunctionMethod.Endstop: 
                    bDirection = true;
                    _bSwitchVisible = false;
                    bHomeEdge = false;
                    bAcceleration = true;
                    bVelocityStopSearch = true;
                    bVelocityIndexSearch = false;
                    bForceEndstopDetection = true;
                    bTimeout = true;
                    bHomeOffset = true;
                    break;
            }

            SetFieldVisible("Direction", bDirection);
            SetFieldVisible("Switch", _bSwitchVisible);
            SetFieldVisible("ForceEndstopDetection", bForceEndstopDetection);

            // Reassigning Switch reruns SetFieldsVisibilityBySwitch with _bSwitchVisible now true,
            // which shows the switch fields and invokes Delegate. This path returns before the
            // Delegate call below so the callback does not run twice.
            if (_bSwitchVisible)
            {
                Switch = _switch;
                return;
            }
            else
            {
                SetFieldVisible("HomeEdge", bHomeEdge);
                SetFieldVisible("Acceleration", bAcceleration);
                SetFieldVisible("VelocityStopSearch", bVelocityStopSearch);
                SetFieldVisible("VelocityIndexSearch", bVelocityIndexSearch);
                SetFieldVisible("Timeout", bTimeout);
                SetFieldVisible("HomeOffset", bHomeOffset);
            }

            if (_bDelegateActive)
            {
                Delegate();
            }
        }

        /// <summary>
        /// Shows fields for the selected switch type only when _bSwitchVisible is true; otherwise
        /// all six are hidden. It is called from the Switch setter, including when
        /// SetFieldsVisibilityByMethod reassigns Switch.
        /// </summary>
        private void SetFieldsVisibilityBySwitch(EHomingFunctionSwitch switchValue)
        {

            bool bHomeEdge = false;
            bool bAcceleration = false;
            bool bVelocityStopSearch = false;
            bool bVelocityIndexSearch = false;
            bool bTimeout = false;
            bool bHomeOffset = false;

            if (_bSwitchVisible)
            {
                switch (switchValue)
                {
                    case EHomingFunctionSwitch.Home:
                        bHomeEdge = true;
                        bAcceleration = true;
                        bVelocityStopSearch = true;
                        bVelocityIndexSearch = false;
                        bTimeout = true;
                        bHomeOffset = true;
                        break;

                    // Only the index variants show the index-search speed, and only the Home
                    // variants show HomeEdge.
                    case EHomingFunctionSwitch.HomeAndIndex:
                        bHomeEdge = true;
                        bAcceleration = true;
                        bVelocityStopSearch = true;
                        bVelocityIndexSearch = true;
                        bTimeout = true;
                        bHomeOffset = true;
                        break;

                    case EHomingFunctionSwitch.MechanicalLimit:
                        bHomeEdge = false;
                        bAcceleration = true;
                        bVelocityStopSearch = true;
                        bVelocityIndexSearch = false;
                        bTimeout = true;
                        bHomeOffset = true;
                        break;

                    case EHomingFunctionSwitch.MechanicalLimitAndIndex:
                        bHomeEdge = false;
                        bAcceleration = true;
                        bVelocityStopSearch = true;
                        bVelocityIndexSearch = true;
                        bTimeout = true;
                        bHomeOffset = true;
                        break;
                }

            }

            SetFieldVisible("HomeEdge", bHomeEdge);
            SetFieldVisible("Acceleration", bAcceleration);
            SetFieldVisible("VelocityStopSearch", bVelocityStopSearch);
            SetFieldVisible("VelocityIndexSearch", bVelocityIndexSearch);
            SetFieldVisible("Timeout", bTimeout);
            SetFieldVisible("HomeOffset", bHomeOffset);

            if (_bDelegateActive)
            {
                // Delegate is invoked directly, so it must be non-null whenever _bDelegateActive
                // is true.
                Delegate();
            }

        }

        #endregion
    }
}

/*
 * Models a profile-position move for the composer. It holds an absolute or relative mode, a target
 * given either as a constant or as a controller register (index/subindex), profile velocity,
 * acceleration and deceleration, and setpoint and wait modes, and getMacroCode turns these into an
 * EMCL macro whose instruction count it stores in Size. The main constructor seeds defaults,
 * reading the profile values from the supplied MotionController, and then builds the macro once.
 * The copy constructor clones another instance and shares its controller. Choosing the target
 * method switches which input fields the editor generates by editing the type's DisplayAttribute
 * metadata, then invokes the owner's Delegate.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;

using MCManager.Models;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace MCComposer.Models
{
  public class ProfilePositionFunction : ViewModelBase, IComposerFunction
  {
    private OnChangedValuesDelegate _changedValuesDelegate;
    private bool	_bIsActive;
    private UInt16	_u16Size;
    private string	_sComment;
    private UInt16	_u16Instruction;
    private string	_sLabel;

    /// <summary>
    /// Editable settings. The target, the register index/subindex and the profile values are kept
    /// as strings and only turned into numbers when getMacroCode runs.
    /// </summary>
    private EPositionFunctionMethod   _mode;
    private EPositionFunctionTargetPositon _targetPositionMethod;
    private string _targetPosition;
    private string _registerPositionIndex;
    private string _registerPositionSubIndex;
    private string _profileVelocity;
    private string _profileAcceleration;
    private string _profileDeceleration;
    private EPositionFunctionSetPointMode _setpointMode;
    private EPositionFunctionWaitMode _waitMode;

    /// <summary>
    /// While false, SetFieldVisible and SetFieldReadOnly change metadata without invoking Delegate;
    /// SetFieldsVisibilityByTargetCondition uses this to fire the callback once per batch.
    /// </summary>
    private bool _bDelegateActive;
    /// <summary>
    /// Supplies the default profile values and is checked for the variable target register; a copy
    /// shares the same reference.
    /// </summary>
    private MotionController _myMC;

    /// <summary>
    /// Defaults go through the properties, so each one raises notifications, and setting
    /// TargetPositonMethod already applies field visibility and invokes Delegate. getMacroCode is
    /// then called once so that Size holds the instruction count.
    /// </summary>
    public ProfilePositionFunction(OnChangedValuesDelegate valuesDelegate, MotionController mc)
    {
      _changedValuesDelegate = valuesDelegate;
      _myMC = mc;

      MCManager.Models.DataTransformer dataTransformer = new MCManager.Models.DataTransformer();

      // Reset all attributes
      this.Active = true;
      this.Label = "";
      this.Mode = EPositionFunctionMethod.Absolute;
      this.TargetPositonMethod = EPositionFunctionTargetPositon.Constant;
      this.TargetPositionConstant = "0";
      this.RegisterPositionIndex = "0x6064";
      this.RegisterPositionSubIndex = "0x00";
      // Profile defaults are the controller's current object values, converted to unsigned 32-bit
      // numbers and stored back as decimal strings, so mc must find these three objects.
      this.ProfileVelocity = dataTransformer.getNumericValueU32(_myMC.getObjectByIndex("0x6081", "0x00").Value).ToString();
      this.ProfileAcceleration = dataTransformer.getNumericValueU32(_myMC.getObjectByIndex("0x6083", "0x00").Value).ToString();
      this.ProfileDeceleration = dataTransformer.getNumericValueU32(_myMC.getObjectByIndex("0x6084", "0x00").Value).ToString();
      this.SetpointMode = EPositionFunctionSetPointMode.Immediate;
      this.WaitMode = EPositionFunctionWaitMode.TargetReached;

      //Refresh EMCL
      this.getMacroCode();
    }

    /// <summary>
    /// The controller is copied first from SelectedController. Delegate is copied before
    /// TargetPositonMethod, so the visibility update that setter triggers invokes the copied
    /// callback. A source of another type fails the cast, and the error is rethrown wrapped.
    /// </summary>
    public ProfilePositionFunction(IComposerFunction origin_func)
    {
      try
      {
        _myMC = ((ProfilePositionFunction)origin_func).SelectedController;

        this.Active = ((ProfilePositionFunction)origin_func).Active;
        this.Delegate = ((ProfilePositionFunction)origin_func).Delegate;
        this.Size = ((ProfilePositionFunction)origin_func).Size;
        this.Comment = ((ProfilePositionFunction)origin_func).Comment;
        this.Label = ((ProfilePositionFunction)origin_func).Label;

        this.Mode = ((ProfilePositionFunction)origin_func).Mode;
        this.TargetPositonMethod = ((ProfilePositionFunction)origin_func).TargetPositonMethod;
        this.TargetPositionConstant = ((ProfilePositionFunction)origin_func).TargetPositionConstant;
        this.RegisterPositionIndex = ((ProfilePositionFunction)origin_func).RegisterPositionIndex;
        this.RegisterPositionSubIndex = ((ProfilePositionFunction)origin_func).RegisterPositionSubIndex;
        this.ProfileVelocity = ((ProfilePositionFunction)origin_func).ProfileVelocity;
        this.ProfileAcceleration = ((ProfilePositionFunction)origin_func).ProfileAcceleration;
        this.ProfileDeceleration = ((ProfilePositionFunction)origin_func).ProfileDeceleration;
        this.SetpointMode = ((ProfilePositionFunction)origin_func).SetpointMode;
        this.WaitMode = ((ProfilePositionFunction)origin_func).WaitMode;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to create function by copy", ex);
      }
    }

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
      get { return _bIsActive; }
      set
      {
        _bIsActive = value;
        this.OnPropertyChanged("Active");
      }
    }
    [Display(AutoGenerateField = false)]
    public OnChangedValuesDelegate Delegate
    {
      get { return _changedValuesDelegate; }
      set
      {
        _changedValuesDelegate = value;
        this.OnPropertyChanged("Delegate");
      }
    }
    [Display(AutoGenerateField = false)]
    public string Name
    {
      get { return "Position Function"; }
    }
    [Display(AutoGenerateField = false)]
    public string Description
    {
      get { return GetDescription(); }
    }
    [Display(AutoGenerateField = false)]
    public EFunctionType Type
    {
      get { return EFunctionType.ProfilePosition; }
    }
    [Display(AutoGenerateField = false)]
    public string TypeString
    {
      get 
      {
        string str = this.Type.ToString();
        // Same lookup as in MotorFunction: the DescriptionAttribute text of the enum member,
        // otherwise its name.
        FieldInfo fi = this.Type.GetType().GetField(this.Type.ToString());
        System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
        if (attributes.Length > 0)
        {
          str = attributes[0].Description;
        }
        return str; 
      }
    }
    [Display(AutoGenerateField = false)]
    public UInt16 Instruction
    {
      get { return _u16Instruction; }
      set
      {
        _u16Instruction = value;
        this.OnPropertyChanged("Instruction");
      }
    }
    [Display(AutoGenerateField = false)]
    public string Label
    {
      get { return _sLabel; }
      set
      {
        _sLabel = value;
        this.OnPropertyChanged("Label");
      }
    }
    [Display(AutoGenerateField = false)]
    public UInt16 Size
    {
      get { return _u16Size; }
      set
      {
        _u16Size = value;
        this.OnPropertyChanged("Size");
      }
    }
    [Display(AutoGenerateField = false)]
    public string Comment
    {
      get { return _sComment; }
      set
      {
        _sComment = value;
        this.OnPropertyChanged("Comment");
      }
    }

    [Display(Name = "Mode", Order = 1)]
    public EPositionFunctionMethod Mode
    {
      get { return _mode; }
      set
      {
        _mode = value;
        this.OnPropertyChanged("Mode");
        this.OnPropertyChanged("Description");
      }
    }
    /// <summary>
    /// Besides notifying, this setter shows either the constant field or the index/subindex pair in
    /// the editor, which is why RefreshFieldsVisibility reassigns it.
    /// </summary>
    [Display(Name = "Target Position", Order = 2)]
    public EPositionFunctionTargetPositon TargetPositonMethod
    {
      get { return _targetPositionMethod; }
      set
      {
        _targetPositionMethod = value;
        SetFieldsVisibilityByTargetCondition(value);
        this.OnPropertyChanged("TargetPositonMethod");
        this.OnPropertyChanged("Description");
      }
    }
    /// <summary>
    /// Converted to a 32-bit int in getMacroCode and used only when TargetPositonMethod is
    /// Constant.
    /// </summary>
    [Display(Name = "Target Position Value (c)", Order = 3)]
    public string TargetPositionConstant
    {
      get { return _targetPosition; }
      set
      {
        _targetPosition = value;
        this.OnPropertyChanged("TargetPositionConstant");
        this.OnPropertyChanged("Description");
      }
    }
    /// <summary>
    /// With RegisterPositionSubIndex, names the controller object whose value is copied to the
    /// target when TargetPositonMethod is Variable. getMacroCode throws if the controller has no
    /// such object.
    /// </summary>
    [Display(Name = "Variable Index", Order = 4)]
    public string RegisterPositionIndex
    {
      get { return _registerPositionIndex; }
      set
      {
        _registerPositionIndex = value;
        this.OnPropertyChanged("RegisterPositionIndex");
        this.OnPropertyChanged("Description");
      }
    }
    [Display(Name = "Variable SubIndex", Order = 5)]
    public string RegisterPositionSubIndex
    {
      get { return _registerPositionSubIndex; }
      set
      {
        _registerPositionSubIndex = value;
        this.OnPropertyChanged("RegisterPositionSubIndex");
        this.OnPropertyChanged("Description");
      }
    }
    /// <summary>
    /// Converted to a 32-bit int and packed into an instruction word in getMacroCode; acceleration
    /// and deceleration below take the same path.
    /// </summary>
    [Display(Name = "Profile Velocity (c/s)", Order = 6)]
    public string ProfileVelocity
    {
      get { return _profileVelocity; }
      set
      {
        _profileVelocity = value;
        this.OnPropertyChanged("ProfileVelocity");
        this.OnPropertyChanged("Description");
      }
    }
    [Display(Name = "Profile Acceleration (c/s2)", Order = 7)]
    public string ProfileAcceleration
    {
      get { return _profileAcceleration; }
      set
      {
        _profileAcceleration = value;
        this.OnPropertyChanged("ProfileAcceleration");
      }
    }
    [Display(Name = "Profile Deceleration (c/s2)", Order = 8)]
    public string ProfileDeceleration
    {
      get { return _profileDeceleration; }
      set
      {
        _profileDeceleration = value;
        this.OnPropertyChanged("ProfileDeceleration");
      }
    }
    [Display(Name = "Setpoint Mode", Order = 9)]
    public EPositionFunctionSetPointMode SetpointMode
    {
      get { return _setpointMode; }
      set
      {
        _setpointMode = value;
        this.OnPropertyChanged("SetpointMode");
      }
    }
    [Display(Name = "Wait Mode", Order = 10)]
    public EPositionFunctionWaitMode WaitMode
    {
      get { return _waitMode; }
      set
      {
        _waitMode = value;
        this.OnPropertyChanged("WaitMode");
      }
    }

    /// <summary>
    /// Builds a fresh macro from the current state. Size is reset first and raised for each
    /// instruction added, leaving out the leading comment entry, so it ends at 9 for a constant
    /// target and 10 for a variable one.
    /// </summary>
    public EmclMacro getMacroCode()
    {
      int		i32Value;
      Int64	i64Value;

      MCManager.Models.DataTransformer dataTransformer = new MCManager.Models.DataTransformer();
      MCManager.Models.EmclMacro macro = new MCManager.Models.EmclMacro();
      this.Size = 0;
      
      macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));

      // Position: set target position
      if (_targetPositionMethod == EPositionFunctionTargetPositon.Constant)
      {
        i32Value = dataTransformer.getNumericValue32(_targetPosition);
        // Packs the value into the low 32 bits of a fixed instruction word, and the mask stops a
        // negative value's sign extension from reaching the upper half. For example, 100 gives
        // 0x00607A4000000064 and -1 gives 0x00607A40FFFFFFFF.
        i64Value = 0x00607A4000000000;
        i64Value |= ((Int64)i32Value & 0xFFFFFFFF);
        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Value.ToString(), "Set Target Position"));
        this.Size +=1;
      }
      else
      {
        UInt64 u64IndexRegister;
        UInt64 u64IndexRegister2;
        u64IndexRegister = dataTransformer.getNumericValueU32(_registerPositionIndex);
        u64IndexRegister2 = dataTransformer.getNumericValueU32(_registerPositionSubIndex);

        // Verify that target position address exists
        MCObject moTargetObject = _myMC.getObjectByIndex(_registerPositionIndex, _registerPositionSubIndex);
        // A missing register aborts the build with an exception. At that point Size has already
        // been reset to 0 and only the comment entry has been added.
        if (moTargetObject == null)
        {
          throw new Exception();
        }
        // Load the register given by Index-SubIndex into Acc
        u64IndexRegister2 = dataTransformer.getNumericValueU64(_registerPositionSubIndex) << 16;
        u64IndexRegister = dataTransformer.getNumericValueU64(_registerPositionIndex);
        UInt64 u64Register = 0x162C014000000000 | u64IndexRegister2 | u64IndexRegister;
        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", u64Register.ToString(), "Write register to Acc"));

        // Write Acc to target position
        macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x152C01400000607A", "Write Acc to Target Position"));
        this.Size += 2;
      }
      // - Profile Velocity
      i32Value = dataTransformer.getNumericValue32(_profileVelocity);
      i64Value = 0x0060814000000000;
      i64Value |= ((Int64)i32Value & 0xFFFFFFFF);
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Value.ToString(), "Set Profile Velocity"));

      // Profile acceleration
      i32Value = dataTransformer.getNumericValue32(_profileAcceleration);
      i64Value = 0x0060834000000000;
      i64Value |= ((Int64)i32Value & 0xFFFFFFFF);
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Value.ToString(), "Set Profile Acceleration"));
      // Profile deceleration
      i32Value = dataTransformer.getNumericValue32(_profileDeceleration);
      i64Value = 0x0060844000000000;
      i64Value |= ((Int64)i32Value & 0xFFFFFFFF);
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", i64Value.ToString(), "Set Profile Deceleration"));
      // Counts the three profile instructions.
      this.Size +=3;

      // Call Position function
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000004", "Call to Position Function"));

      // Set attributes in position function
      // --Wait mode
      if (_waitMode == EPositionFunctionWaitMode.TargetReached)
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Position Parameter = Mode Wait Reached"));
      }
      else
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Position Parameter = Mode None Wait"));
      }
      // --Setpoint Mode
      if (_setpointMode == EPositionFunctionSetPointMode.Immediate)
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000001", "Position Parameter = Change inmmediately"));
      }
      else
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x632C004000000000", "Position Parameter = Queue"));
      }
      // --Mode
      if (_mode == EPositionFunctionMethod.Absolute)
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000000", "Position Parameter = Mode Absolute"));
      }
      else
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x642C004000000001", "Position Parameter = Mode Relative"));
      }

      // Call to BIOS
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));
      
      // Counts the call, the three parameter words and the BIOS call.
      this.Size +=5;



      return macro;
    }

    public void RefreshFieldsVisibility()
    {
      // Self-assignment reruns the setter, reapplying field visibility for the current method and
      // raising its notifications.
      this.TargetPositonMethod = this.TargetPositonMethod;
    }

    #region Private methods
    /// <summary>
    /// Returns an empty string for a method that is neither Constant nor Variable. For example,
    /// Absolute with constant 500 gives "Mode: Absolute; Target Position: 500".
    /// </summary>
    private string GetDescription()
    {
      string sDescription = "";

      if (this.TargetPositonMethod == EPositionFunctionTargetPositon.Constant)
      {
        sDescription = "Mode: " + this.Mode.ToString() + "; Target Position: " + this.TargetPositionConstant;
      }
      else if (this.TargetPositonMethod == EPositionFunctionTargetPositon.Variable)
      {
        sDescription = "Mode: " + this.Mode.ToString() + "; Target Position: " + this.RegisterPositionIndex + "-" + this.RegisterPositionSubIndex;
      }
      return sDescription;
    }

    /// <summary>
    /// ReadOnlyAttribute has no setter, so its non-public isReadOnly field is written through
    /// reflection. The attribute comes from the type's property metadata, not from this instance.
    /// </summary>
    private void SetFieldReadOnly(string sPropertyName, bool bReadOnly)
    {
      System.ComponentModel.PropertyDescriptor descriptor = System.ComponentModel.TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
      System.ComponentModel.ReadOnlyAttribute attribute = (System.ComponentModel.ReadOnlyAttribute)descriptor.Attributes[typeof(System.ComponentModel.ReadOnlyAttribute)];
      FieldInfo fieldToChange = attribute.GetType().GetField("isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
      fieldToChange.SetValue(attribute, bReadOnly);
      if (_bDelegateActive) this.Delegate();
    }
    /// <summary>
    /// Sets AutoGenerateField on the DisplayAttribute found in the type's property metadata, which
    /// decides whether the editor generates the field. Delegate runs only while _bDelegateActive is
    /// set.
    /// </summary>
    private void SetFieldVisible(string sPropertyName, bool bVisible)
    {
      System.ComponentModel.PropertyDescriptor descriptor = System.ComponentModel.TypeDescriptor.GetProperties(this.GetType())[sPropertyName];
      System.ComponentModel.DataAnnotations.DisplayAttribute attribute = (System.ComponentModel.DataAnnotations.DisplayAttribute)descriptor.Attributes[typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)];
      attribute.AutoGenerateField = bVisible;
      if (_bDelegateActive) this.Delegate();
    }
    /// <summary>
    /// Constant shows TargetPositionConstant, Variable shows the index/subindex pair, and any other
    /// value hides all three.
    /// </summary>
    private void SetFieldsVisibilityByTargetCondition(EPositionFunctionTargetPositon targetCondition)
    {
      bool bConstant = false;
      bool bVariable = false;

      switch (targetCondition)
      {
        case EPositionFunctionTargetPositon.Constant:
          bConstant = true;
          bVariable = false;
          break;
        case EPositionFunctionTargetPositon.Variable:
          bConstant = false;
          bVariable = true;
          break;
        default:
          break;
      }
      // The callback is held back for the first two changes and re-enabled before the last, so
      // Delegate runs once after all three fields are set; the flag is left true.
      _bDelegateActive = false;
      SetFieldVisible("TargetPositionConstant", bConstant);
      SetFieldVisible("RegisterPositionIndex", bVariable);
      _bDelegateActive = true;
      SetFieldVisible("RegisterPositionSubIndex", bVariable);
    }
    #endregion
  }
}

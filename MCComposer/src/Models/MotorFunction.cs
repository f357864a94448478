/*
 * Models a motor on/off step for the composer. Position is the only field left for the editor to
 * generate, and getMacroCode turns it into an EMCL macro: a comment entry followed by three
 * instructions, with that count stored in Size. The main constructor sets defaults and then builds
 * the macro once so that Size is filled. The copy constructor copies fields from another
 * MotorFunction without rebuilding. Each setter raises a change notification through
 * ViewModelBase.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;
using System.Reflection;
using MCManager.Models;

namespace MCComposer.Models
{
  public class MotorFunction : ViewModelBase, IComposerFunction
  {
    /// <summary>
    /// Callback supplied by the owner; this class only stores it and exposes it through Delegate.
    /// </summary>
    private OnChangedValuesDelegate _changedValuesDelegate;
    private bool							_bIsActive;
    private UInt16							_u16Size;
    private string							_sComment;
    private UInt16							_u16Instruction;
    private string							_sLabel;

    private EMotorPosition				_position;

    public MotorFunction(OnChangedValuesDelegate valuesDelegate)
    {
      _changedValuesDelegate = valuesDelegate;

      // Reset all attributes
      this.Active = true;
      this.Label = "";
      this.Position = EMotorPosition.On;

      //Refresh EMCL
      this.getMacroCode();
    }

    /// <summary>
    /// Copies Active, Delegate, Comment, Label, Size and Position from the source, and Size is
    /// taken as is rather than recomputed. A source that is not a MotorFunction makes the cast
    /// fail, and that error is rethrown wrapped as "Unable to create function by copy".
    /// </summary>
    public MotorFunction(IComposerFunction origin_func)
    {
      try
      {
        // Set all attributes by copy
        this.Active = ((MotorFunction)origin_func).Active;
        this.Delegate = ((MotorFunction)origin_func).Delegate;
        this.Comment = ((MotorFunction)origin_func).Comment;
        this.Label = ((MotorFunction)origin_func).Label;
        this.Size = ((MotorFunction)origin_func).Size;

        this.Position = ((MotorFunction)origin_func).Position;
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to create function by copy", ex);
      }
    }

    /// <summary>
    /// AutoGenerateField = false keeps this property out of the fields the editor generates
    /// automatically.
    /// </summary>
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
      get { return "Motor Function"; }
    }
    [Display(AutoGenerateField = false)]
    public string Description
    {
      get { return "Motor: " + this.Position.ToString(); }
    }
    [Display(AutoGenerateField = false)]
    public EFunctionType Type
    {
      get { return EFunctionType.Motor; }
    }
    [Display(AutoGenerateField = false)]
    public string TypeString
    {
      get
      {
        string str = this.Type.ToString();
        // Looks up the enum member named by the value and uses its DescriptionAttribute text when
        // it has one, falling back to the member name.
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


    /// <summary>
    /// Also notifies Description, which embeds the position name, e.g. "Motor: On".
    /// </summary>
    [Display(Name = "Motor", Order = 1)]
    public EMotorPosition Position
    {
      get { return _position; }
      set
      {
        _position = value;
        this.OnPropertyChanged("Position");
        this.OnPropertyChanged("Description");
      }
    }

    /// <summary>
    /// Builds a fresh macro from the current state on each call. It holds a comment-only entry
    /// carrying Comment, the axis call, one parameter word chosen by Position, and the BIOS call.
    /// Any value other than On emits the OFF word.
    /// </summary>
    public MCManager.Models.EmclMacro getMacroCode()
    {
      MCManager.Models.EmclMacro macro = new MCManager.Models.EmclMacro();
      macro.Instructions.Add(new MacroInstruction("", "", "", _sComment));
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x602C004000000001", "Call to Axis Function"));
      if (_position == EMotorPosition.On)
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000001", "Axis Parameter: ON"));
      }
      else
      {
          macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x622C004000000000", "Axis Parameter: OFF"));
      }
      macro.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "0x12C04400000003D", "Call to BIOS"));

      // Counts the three real instructions, leaving out the leading comment entry.
      this.Size = 3;

      return macro;
    }

    public void RefreshFieldsVisibility()
    {
    }
  }
}

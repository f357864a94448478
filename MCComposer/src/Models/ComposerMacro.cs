/*
 * Holds one macro as an ordered, observable list of composer functions and turns it into
 * controller macro code. The edit methods change the list and then push an undo memento to the
 * caretaker, and UnDo and ReDo read mementos back into Functions. UpdateMemoryUsage recomputes
 * used and free space from the sizes of the active functions and numbers those functions.
 * addFunction checks space against the usage from the last UpdateMemoryUsage call, so that call
 * has to follow every change. getMacroCode walks the functions in order, turns jump targets into
 * offsets by summing the sizes of active functions, and collects the instructions of the active
 * functions after a macro header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Windows.Threading;
using MCManager.Models;

namespace MCComposer.Models
{
    public class ComposerMacro : ViewModelBase
    {
        #region Attributes

        UInt16 _u16Number;

        string _sDescription;

        /// <summary>
        /// Reused across recalculations, because InitMemoryUsage only allocates it when it is null,
        /// so any view bound to Memory keeps the same instance.
        /// </summary>
        MemoryInfo _memoryInfo;

        ObservableCollection<IComposerFunction> _functions;

        /// <summary>
        /// Undo/redo history: addFunction pushes a memento, and so do the delete methods when the
        /// list is not empty.
        /// </summary>
        ComposerMacroCaretaker _caretaker;

        #endregion

        #region Constructors

        /// <summary>
        /// A new macro starts with an empty function list, an empty history and 0 used / 128 free
        /// memory.
        /// </summary>
        public ComposerMacro(UInt16 u16Number, string sDescription)
        {
            Number = u16Number;
            Description = sDescription;

            //Init Lists
            _functions = new ObservableCollection<IComposerFunction>();

            //Init Caretaker
            _caretaker = new ComposerMacroCaretaker();

            //Init Memory usage
            InitMemoryUsage();
        }

        #endregion

        #region Properties

        public UInt16 Number
        {
            get
            {
                return _u16Number;
            }
            // The number can only be changed from inside the class, so it stays fixed after
            // construction.
            private set
            {
                _u16Number = value;
                OnPropertyChanged("Number");
            }
        }

        public string Description
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
                OnPropertyChanged("Description");
            }
        }

        public MemoryInfo Memory
        {
            get
            {
                return _memoryInfo;
            }
            set
            {
                _memoryInfo = value;
                OnPropertyChanged("Memory");
            }
        }

        public ObservableCollection<IComposerFunction> Functions
        {
            get
            {
                return _functions;
            }
            // UnDo and ReDo replace the whole collection, so the notification tells bound views to
            // rebind to the new instance.
            set
            {
                _functions = value;
                OnPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// The caretaker is read on every get, and nothing here raises a change notification when
        /// the history grows or shrinks.
        /// </summary>
        public int UndoSize
        {
            get
            {
                return _caretaker.UndoSize;
            }
        }

        public int RedoSize
        {
            get
            {
                return _caretaker.RedoSize;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Wraps the current function list in a memento and stores it. It is called after an edit,
        /// so each stored state is a state after that edit.
        /// </summary>
        internal void CreateUnDo()
        {
            _caretaker.AddUndoMemento(new ComposerMacroMemento(_functions));
        }

        /// <summary>
        /// Takes the caretaker's redo memento and assigns its function list to Functions. No undo
        /// memento is pushed and memory usage is not recomputed, so callers need UpdateMemoryUsage
        /// afterwards.
        /// </summary>
        public void ReDo()
        {
            Functions = new ComposerMacroMemento(_caretaker.GetRedoMemento().Functions).Functions;
        }

        /// <summary>
        /// Same as ReDo but with the undo memento. Numbers and sizes shown for the restored list
        /// are stale until UpdateMemoryUsage runs.
        /// </summary>
        public void UnDo()
        {
            Functions = new ComposerMacroMemento(_caretaker.GetUndoMemento().Functions).Functions;
        }

        /// <summary>
        /// Puts newFunction right after currentFunction. It appends when currentFunction is null,
        /// when the list is empty, or when currentFunction is not in the list, because the items
        /// are compared by reference. It throws when the function would not fit.
        /// </summary>
        internal void addFunction(IComposerFunction newFunction, IComposerFunction currentFunction)
        {
            //Add instruction to collection
            if (_functions == null)
            {
                _functions = new ObservableCollection<IComposerFunction>();
            }

            //Verify memory size
            if (_memoryInfo.UsedMemory + newFunction.Size <= 128)
            {
                if (currentFunction == null)
                {
                    _functions.Add(newFunction);
                }
                else if (_functions.Count == 0)
                {
                    _functions.Add(newFunction);
                }
                else
                {
                    bool bFound = false;
                    int iIndex = 0;

                    // iIndex follows the position of temp. The break right after Insert ends the
                    // enumeration, because going on over a changed ObservableCollection would
                    // throw.
                    foreach (var temp in _functions)
                    {
                        if (temp == currentFunction)
                        {
                            _functions.Insert(iIndex + 1, newFunction);
                            bFound = true;
                            break;
                        }

                        iIndex++;
                    }

                    if (bFound == false)
                    {
                        _functions.Add(newFunction);
                    }
                }

                CreateUnDo();
            }
            else
            {
                throw new Exception("Not enought macro space");
            }
        }

        /// <summary>
        /// Picks the copy constructor that matches Type. Each copy constructor casts its argument
        /// to its own class, as OscillationFunction does, so the type tag and the real class must
        /// agree. A type not listed here throws.
        /// </summary>
        internal IComposerFunction createDuplicateFunction(IComposerFunction origin_func)
        {
            switch (origin_func.Type)
            {
                case EFunctionType.Oscillation:
                    return new OscillationFunction(origin_func);
                case EFunctionType.Force:
                    return new ForceFunction(origin_func);
                case EFunctionType.GetVariable:
                    return new GetVariableFunction(origin_func);
                case EFunctionType.Homing:
                    return new HomingFunction(origin_func);
                case EFunctionType.If:
                    return new IfFunction(origin_func);
                case EFunctionType.Macro:
                    return new MacroFunction(origin_func);
                case EFunctionType.Motor:
                    return new MotorFunction(origin_func);
                case EFunctionType.Position:
                    return new PositionFunction(origin_func);
                case EFunctionType.SetOutput:
                    return new SetOutputFunction(origin_func);
                case EFunctionType.SetVariable:
                    return new SetVariableFunction(origin_func);
                case EFunctionType.Velocity:
                    return new VelocityFunction(origin_func);
                case EFunctionType.Wait:
                    return new WaitFunction(origin_func);
                case EFunctionType.Stop:
                    return new StopFunction(origin_func);
                case EFunctionType.Jump:
                    return new JumpFunction(origin_func);
                case EFunctionType.ProfilePosition:
                    return new ProfilePositionFunction(origin_func);
                case EFunctionType.ProfileVelocity:
                    return new ProfileVelocityFunction(origin_func);
                case EFunctionType.ProfileForce:
                    return new ProfileForceFuncion(origin_func);
                default:
                    throw new Exception("Undefined function type");
            }
        }

        /// <summary>
        /// Each entry is cast to IComposerFunction, so an entry of another type throws. A match is
        /// found by reference, its Delegate is cleared and it is removed. Entries not found in
        /// Functions are skipped. The whole batch produces one undo memento.
        /// </summary>
        internal void DeleteFunctions(ObservableCollection<object> deleteFunctions)
        {
            if (_functions != null && _functions.Count > 0)
            {
                for (int i = 0; i < deleteFunctions.Count; i++)
                {
                    IComposerFunction iFunc = (IComposerFunction)deleteFunctions.ElementAt(i);
                    for (int j = 0; j < _functions.Count; j++)
                    {
                        if (iFunc == _functions.ElementAt(j))
                        {
                            iFunc.Delegate = null;
                            _functions.Remove(iFunc);
                            i--;
                            break;
                        }
                    }

                }
                CreateUnDo();
            }
        }

        /// <summary>
        /// Clears the callback of every function and then empties the list. An empty list leaves
        /// everything as it is and records no memento.
        /// </summary>
        internal void deleteAllFunctions()
        {
            if (_functions != null && _functions.Count > 0)
            {
                foreach (var function in _functions)
                {
                    function.Delegate = null;
                }
                _functions.Clear();
                CreateUnDo();
            }
        }

        /// <summary>
        /// Output starts with a header instruction that carries the macro number in hex, for
        /// example Number 10 gives "0xA". sMacro and sFunction are declared outside the try so the
        /// catch can name the failing macro and the last function reached. Every failure inside,
        /// including the bare target checks, comes out as that single exception.
        /// </summary>
        internal EmclMacro getMacroCode()
        {
            string sMacro = Number.ToString();
            // This value is reported as the function name if a failure happens before the first
            // function is reached.
            string sFunction = "0";

            try
            {
                EmclMacro m = new EmclMacro();

                //Retrieve macro instructions
                m.Instructions.Add(new MacroInstruction("0x2c05", "0x01", "0x" + Number.ToString("X")));

                //Retrieve Functions Instructions
                Byte x = 0;
                // Inactive functions emit no code and do not count towards jump offsets, but they
                // still update sFunction.
                foreach (var f in Functions)
                {
                    //Store function name from now
                    sFunction = f.Name;

                    //Execute function only if it is active
                    if (f.Active)
                    {
                        EmclMacro mFunction = null;

                        //if it is a jump function, calculate jump offset
                        if (f.Type == EFunctionType.Jump)
                        {
                            EJumpFunctionType eJumpType = ((JumpFunction)f).JumpType;

                            switch (eJumpType)
                            {
                                case EJumpFunctionType.Instruction:
                                    {
                                        //Check if exists such target instruction
                                        UInt32 iTargetInstruction = ((JumpFunction)f).InstructionNumber;

                                        //Check size
                                        if (Functions.Count < iTargetInstruction)
                                        {
                                            throw new Exception();
                                        }
                                        // Example: active A (size 3), active B (size 2), inactive
                                        // C, active D (size 4). Target 2 is D, because C is
                                        // skipped, so the jump size is 3 + 2 = 5.
                                        UInt32 iJumpSize = GetJumpSizeToInstruction(iTargetInstruction);
                                        mFunction = ((JumpFunction)f).getMacroCode(iJumpSize);
                                    }
                                    break;
                                case EJumpFunctionType.Label:
                                    {
                                        //Search for label position
                                        string TargetLabel = ((JumpFunction)f).LabelName;
                                        // The first function carrying the label wins. Its offset
                                        // counts only the active functions before it.
                                        UInt32 iJumpSize = GetJumpSizeToLabel(TargetLabel);

                                        mFunction = ((JumpFunction)f).getMacroCode(iJumpSize);

                                    }
                                    break;
                                default:
                                    throw new Exception();
                            }
                        }
                        else if (f.Type == EFunctionType.If)
                        {
                            //Variables to calculate jumps
                            UInt32 iThenJumpSize = 0;
                            // A branch whose action is not Jump keeps an offset of 0.
                            UInt32 iElseJumpSize = 0;

                            //Calculate Then Jump size
                            if (((IfFunction)f).ActionThen == EIfFunctionAction.Jump)
                            {
                                EIFFunctionJumpType eJumpType = ((IfFunction)f).ThenJumpType;

                                switch (eJumpType)
                                {
                                    case EIFFunctionJumpType.Instruction:
                                        {
                                            //Check if exists such target instruction
                                            UInt32 iTargetInstruction = ((IfFunction)f).ThenInstructionNumber;

                                            //Check size
                                            if (Functions.Count < iTargetInstruction)
                                            {
                                                throw new Exception();
                                            }

                                            iThenJumpSize = GetJumpSizeToInstruction(iTargetInstruction);
                                        }
                                        break;
                                    case EIFFunctionJumpType.Label:
                                        {
                                            //Search for label position
                                            string TargetLabel = ((IfFunction)f).ThenLabelName;

                                            iThenJumpSize = GetJumpSizeToLabel(TargetLabel);
                                        }
                                        break;
                                    default:
                                        throw new Exception();
                                }
                            }

                            //Calculate Else Jump size
                            if (((IfFunction)f).ActionElse == EIfFunctionAction.Jump)
                            {
                                EIFFunctionJumpType eJumpType = ((IfFunction)f).ElseJumpType;

                                switch (eJumpType)
                                {
                                    case EIFFunctionJumpType.Instruction:
                                        {
                                            //Check if exists such target instruction
                                            UInt32 iTargetInstruction = ((IfFunction)f).ElseInstructionNumber;

                                            //Check size
                                            if (Functions.Count < iTargetInstruction)
                                            {
                                                throw new Exception();
                                            }

                                            iElseJumpSize = GetJumpSizeToInstruction(iTargetInstruction);
                                        }
                                        break;
                                    case EIFFunctionJumpType.Label:
                                        {
                                            //Search for label position
                                            string TargetLabel = ((IfFunction)f).ElseLabelName;

                                            iElseJumpSize = GetJumpSizeToLabel(TargetLabel);
                                        }
                                        break;
                                    default:
                                        throw new Exception();
                                }
                            }

                            mFunction = ((IfFunction)f).getMacroCode(iThenJumpSize, iElseJumpSize);
                        }
                        else
                        {
                            //Retrieve instructions
                            mFunction = f.getMacroCode();
                        }

                        // A null result adds nothing to the macro.
                        if (mFunction != null)
                        {
                            foreach (var mInstruction in mFunction.Instructions)
                            {

                                //Create index
                                if (mInstruction.Index != "")
                                {
                                    // x runs across the whole macro starting at 0, so three
                                    // indexed instructions get index instructions 0, 1 and 2.
                                    // Instructions with an empty Index are added without one.
                                    m.Instructions.Add(new MacroInstruction("0x2c05", "0x02", x.ToString()));
                                    x++;
                                }

                                //Add function
                                m.Instructions.Add(mInstruction);
                            }
                        }
                    }
                }
                return m;

            }
            catch (Exception)
            {
                throw new Exception("Error generating Macro code. Macro: " + sMacro + ". Function: " + sFunction);
            }
        }

        /// <summary>
        /// Example: active sizes 3 and 5 with an inactive function between them give Used 8, Free
        /// 120 and Instruction numbers 0 and 1, and the inactive one gets 0. Each Size is the value
        /// last set by that function's own getMacroCode. The Functions notification refreshes views
        /// that show these numbers.
        /// </summary>
        internal void UpdateMemoryUsage()
        {
            //Reset values
            InitMemoryUsage();

            if (_functions != null)
            {
                UInt16 i = 0;
                foreach (var function in _functions)
                {
                    if (function.Active)
                    {
                        _memoryInfo.UsedMemory += function.Size;
                        _memoryInfo.FreeMemory -= function.Size;
                        function.Instruction = i;
                        i++;
                    }
                    else
                    {
                        function.Instruction = 0;
                    }

                }
                OnPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// Empties the caretaker history, so UndoSize and RedoSize show the change the next time
        /// they are read.
        /// </summary>
        public void ClearMemento()
        {
            _caretaker.ClearMemory();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Size of the active functions before the one with the given instruction number (active
        /// functions are numbered from 0); throws when no active function carries that number.
        /// </summary>
        private UInt32 GetJumpSizeToInstruction(UInt32 iTargetInstruction)
        {
            UInt32 iJumpSize = 0;
            UInt32 iInstruction = 0;
            foreach (var target in Functions)
            {
                if (!target.Active)
                {
                    continue;
                }
                if (iInstruction == iTargetInstruction)
                {
                    return iJumpSize;
                }
                iJumpSize += target.Size;
                iInstruction++;
            }
            throw new Exception();
        }

        /// <summary>
        /// Size of the active functions before the first one carrying the given label (the
        /// labelled function itself may be disabled); throws when no function carries it.
        /// </summary>
        private UInt32 GetJumpSizeToLabel(string sTargetLabel)
        {
            UInt32 iJumpSize = 0;
            foreach (var target in Functions)
            {
                //Check label
                if (target.Label == sTargetLabel)
                {
                    return iJumpSize;
                }

                if (!target.Active)
                {
                    continue;
                }

                //Calculate steps
                iJumpSize += target.Size;
            }
            throw new Exception();
        }

        /// <summary>
        /// Called by the constructor and at the start of every UpdateMemoryUsage, so usage is
        /// always rebuilt from zero and never added on top of the old totals.
        /// </summary>
        private void InitMemoryUsage()
        {
            if (_memoryInfo == null)
            {
                _memoryInfo = new MemoryInfo();
            }

            _memoryInfo.UsedMemory = 0;
            //Memory has 128 bytes
            _memoryInfo.FreeMemory = 128;
        }
        #endregion


    }
}

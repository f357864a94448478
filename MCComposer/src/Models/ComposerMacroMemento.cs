/*
 * Snapshots a macro's function list for the undo/redo history. For each input function, the
 * constructor picks the class matching its Type and builds a new function through that class's
 * copy constructor, so later edits to the live functions leave the snapshot unchanged.
 * ComposerMacroCaretaker keeps these snapshots and also builds one from an empty list as the
 * macro's initial state. Functions returns the copies in input order.
 */
using MCComposer.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls;
using System.Resources;
using Telerik.Windows.Controls.Docking;
using MCManager.Models;
using System.Windows.Threading;
using System.Windows.Interop;
using Telerik.Windows.Controls.Data.PropertyGrid;
using MCManager;
using MCComposer.Views;

namespace MCComposer.Models
{
    public class ComposerMacroMemento
    {
        /// <summary>
        /// Holds only copies; none of the input's function objects is stored here.
        /// </summary>
        private ObservableCollection<IComposerFunction> _mementoFunctions;

        public ComposerMacroMemento(ObservableCollection<IComposerFunction> inputFunctions)
        {
            _mementoFunctions = new ObservableCollection<IComposerFunction>();
            
            IComposerFunction saveFunction;
            // A null input throws here when foreach asks it for an enumerator; an empty input
            // yields an empty snapshot.
            foreach (IComposerFunction function in inputFunctions)
            {
                saveFunction = null;
                // Save every property in the function in a new function
                switch (function.Type)
                {
                    case EFunctionType.Oscillation:
                        saveFunction = new OscillationFunction(function);
                        break;
                    case EFunctionType.Force:
                        saveFunction = new ForceFunction(function);
                        break;
                    case EFunctionType.GetVariable:
                        saveFunction = new GetVariableFunction(function);
                        break;
                    case EFunctionType.Homing:
                        saveFunction = new HomingFunction(function);
                        break;
                    case EFunctionType.If:
                        saveFunction = new IfFunction(function);
                        break;
                    case EFunctionType.Macro:
                        saveFunction = new MacroFunction(function);
                        break;
                    case EFunctionType.Motor:
                        saveFunction = new MotorFunction(function);
                        break;
                    case EFunctionType.Position:
                        saveFunction = new PositionFunction(function);
                        break;
                    case EFunctionType.SetOutput:
                        saveFunction = new SetOutputFunction(function);
                        break;
                    case EFunctionType.SetVariable:
                        saveFunction = new SetVariableFunction(function);
                        break;
                    case EFunctionType.Stop:
                        saveFunction = new StopFunction(function);
                        break;
                    case EFunctionType.Velocity:
                        saveFunction = new VelocityFunction(function);
                        break;
                    case EFunctionType.Wait:
                        saveFunction = new WaitFunction(function);
                        break;
                    case EFunctionType.ProfilePosition:
                        saveFunction = new ProfilePositionFunction(function);
                        break;
                    case EFunctionType.ProfileVelocity:
                        saveFunction = new ProfileVelocityFunction(function);
                        break;
                    case EFunctionType.ProfileForce:
                        saveFunction = new ProfileForceFuncion(function);
                        break;
                    case EFunctionType.Jump:
                        saveFunction = new JumpFunction(function);
                        break;
                }
                // Add new function to the memento list
                if (saveFunction != null)
                {
                    // A Type with no case leaves saveFunction null, so that function is left out
                    // of the snapshot and the later copies move up one place.
                    _mementoFunctions.Add(saveFunction);
                }
            }
        }

        /// <summary>
        /// Returns the stored collection itself, not a copy, so a caller that changes it changes
        /// the snapshot too.
        /// </summary>
        public ObservableCollection<IComposerFunction> Functions
        {
            get
            {
                return _mementoFunctions;
            }
        }
    }
}

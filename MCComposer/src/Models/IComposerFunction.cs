using System;
using System.ComponentModel;
using MCManager.Models;
using MCComposer.ViewModels;

namespace MCComposer.Models
{
    public delegate void OnChangedValuesDelegate();
    public delegate void OnFunctionDeletedDelegate(IComposerFunction function);
    /*
     * Abstract interface for functions. Every function inhertis this methods so the caller can process independently of types
     */ 
    public interface IComposerFunction
    {
        /*
     * Instruction number (index) in macro code
     */ 
        UInt16 Instruction { get; set; }
        
        /*Label in current instruction*/
        String Label { get; set; }

        /*Function type*/
        EFunctionType Type { get; }
        /*Function type string*/
        String TypeString { get; }

        /*Function size(number of instructions)*/
        UInt16 Size { get; }

        /*Function name(i.e. "Wait Function")*/
        String Name { get; }

        /*Debug description for quick look*/
        String Description { get; }
        
        /*Label fields to be modified only on macro code by the GUI*/
        String Comment { get; set; }
        /*Whether to run this function*/
        bool Active { get; set; }



        /*Return macro code for this object*/
        EmclMacro getMacroCode();

        OnChangedValuesDelegate Delegate { get; set; }

        void RefreshFieldsVisibility();
    }

    
}

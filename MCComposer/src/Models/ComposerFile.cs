/*
 * Holds one composer document for a drive: sixty macros numbered 0 to 59, eleven interrupt entries
 * with vectors 0x01 to 0x0b, and a memory tally. The constructor builds all three, so Macros,
 * Interruptions and Memory are non-null once it returns. GetMacro looks a macro up by its number,
 * and MoveMacroFunctions uses it to copy or cut one macro's function list onto another.
 * RecalcMemoryUsage resets the tally and then adds each macro's used memory into it.
 */
using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using MCManager.Models;
using System.Xml.Serialization;
using MCComposer.Models;

using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace MCComposer.Models
{
    public class ComposerFile : ViewModelBase
    {
        private string _sFileName;
        private ObservableCollection<ComposerMacro> _macros;
        private ObservableCollection<ComposerInterruption> _interruptions;
        private MemoryInfo _memoryInfo;

        public ComposerFile(string sFileName)
        {
            _sFileName = sFileName;
            CreateComposerMacros();
            CreateInterruptionsInfoValues();
            InitMemoryInfoValues();
        }

        public string Name
        {
            get { return _sFileName; }
            set { _sFileName = value; OnPropertyChanged("Name"); }
        }

        public ObservableCollection<ComposerMacro> Macros
        {
            get { return _macros; }
            set { _macros = value; OnPropertyChanged("Macros"); }
        }

        public ObservableCollection<ComposerInterruption> Interruptions
        {
            get { return _interruptions; }
            set { _interruptions = value; OnPropertyChanged("Interruptions"); }
        }

        public MemoryInfo Memory
        {
            get { return _memoryInfo; }
            set { _memoryInfo = value; OnPropertyChanged("Memory"); }
        }

        /// <summary>
        /// Linear search that returns the first macro whose Number matches, or null when none does;
        /// with the default list, any number from 60 up yields null.
        /// </summary>
        public ComposerMacro GetMacro(UInt16 u16MacroNumber)
        {
            ComposerMacro targetMacro = null;
            foreach (ComposerMacro m in _macros)
            {
                if (m.Number == u16MacroNumber)
                {
                    targetMacro = m;
                    break;
                }
            }

            return targetMacro;
        }

        internal void MoveMacroFunctions(UInt16 u16MacroNumberFrom, UInt16 u16MacroNumberTo, bool bIsCutOperation)
        {
            // Copying a macro onto itself is skipped, because clearing the target below would
            // otherwise empty the source before anything is copied.
            if (u16MacroNumberFrom == u16MacroNumberTo)
            {
                return;
            }
            // Both numbers must name existing macros, since a null from GetMacro makes the calls
            // below throw; the copy dialog catches such an exception and shows its message.
            ComposerMacro macroOrigen = GetMacro(u16MacroNumberFrom);
            ComposerMacro macroTarget = GetMacro(u16MacroNumberTo);

            // The target's previous functions are replaced, not merged, and each copy is a
            // duplicate made by the origin macro, added with a null second argument, so the origin
            // keeps its own function objects.
            macroTarget.deleteAllFunctions();
            foreach (IComposerFunction func in macroOrigen.Functions)
            {
                macroTarget.addFunction(macroOrigen.createDuplicateFunction(func), null);
            }

            // A cut empties the origin only after every function has been copied to the target.
            if (bIsCutOperation)
            {
                macroOrigen.deleteAllFunctions();
            }
        }

        /// <summary>
        /// Starts from the fixed initial values, then for each macro calls getMacroCode before
        /// reading its Memory.UsedMemory; for example, two macros using 100 and 50 give UsedMemory
        /// 150 and FreeMemory 7680 - 150 = 7530.
        /// </summary>
        internal void RecalcMemoryUsage()
        {
            InitMemoryInfoValues();
            foreach (ComposerMacro m in _macros)
            {
                m.getMacroCode();
                _memoryInfo.UsedMemory += m.Memory.UsedMemory;
                _memoryInfo.FreeMemory -= m.Memory.UsedMemory;
            }
        }

        private void CreateComposerMacros()
        {
            _macros = new ObservableCollection<ComposerMacro>();
            // Creates macros 0 through 59, each with an empty string as its second constructor
            // argument.
            for (UInt16 i = 0; i < 60; i++)
            {
                _macros.Add(new ComposerMacro(i, ""));
            }
        }

        private void CreateInterruptionsInfoValues()
        {
            _interruptions = new ObservableCollection<ComposerInterruption>();
            _interruptions.Add(new ComposerInterruption("0x01", "GPI1 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x02", "GPI2 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x03", "GPI3 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x04", "GPI4 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x05", "Timer 1 overflow"));
            _interruptions.Add(new ComposerInterruption("0x06", "Timer 2 overflow"));
            _interruptions.Add(new ComposerInterruption("0x07", "Timer 3 underflow"));
            _interruptions.Add(new ComposerInterruption("0x08", "Timer 4 underflow"));
            _interruptions.Add(new ComposerInterruption("0x09", "User I2t exceeded"));
            _interruptions.Add(new ComposerInterruption("0x0a", "HS_GPI1 state enabled"));
            _interruptions.Add(new ComposerInterruption("0x0b", "HS_GPI2 state enabled"));
        }

        private void InitMemoryInfoValues()
        {
            // Reuses the existing MemoryInfo object rather than replacing it, so anything holding
            // Memory keeps the same instance; the Memory setter and its change notification are
            // not used here.
            if(_memoryInfo==null){
                _memoryInfo = new MemoryInfo();
            }
            _memoryInfo.UsedMemory = 0;
            _memoryInfo.FreeMemory = 7680;
            _memoryInfo.ReservedMemory = 512;

        }
    }
}

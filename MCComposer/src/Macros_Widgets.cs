/*
 * Shared constants for the macro composer: macro slot counts and sizes, BIOS macro numbering, the
 * BIOS macro file name and image paths for toolbar actions. It also holds one image converter
 * instance that other code reads through a static field.
 */
using System.Windows;
using System.Windows.Controls;

using MCManager.ViewModels.ViewHelpers;
using MCManager.ViewModels;

using Telerik.Windows;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Docking;
using Microsoft.Win32;

namespace MCComposer
{
    class MacrosConstants
    {
        /// <summary>
        /// Four fewer than u16CTotalMacros, so 60 of the 64 slots count as available.
        /// </summary>
        internal const ushort u16CAvailableMacros = 60;
        internal const ushort u16CTotalMacros = 64;               //total macros SE mapper supports
        internal const ushort u16CMacroSize = 128;                //size of a macro
        /// <summary>
        /// Derived from the other two constants: 128 * 64 = 8192, which still fits in a ushort.
        /// </summary>
        internal const ushort u16CDriveSize = u16CMacroSize * u16CTotalMacros;
        /// <summary>
        /// With u8CTotalBiosMacros, this covers macro numbers 61, 62 and 63, all below
        /// u16CTotalMacros (64).
        /// </summary>
        internal const byte u8CInitialBiosMacro = 61;
        internal const byte u8CTotalBiosMacros = 3;
    }

    class FilePaths
    {
        internal const string sCBiosFile = "bios.mlm";
    }


    class ResourceNames
    {
        internal const string ProgramMemoryImage = "program_memory_48.png";
        internal const string LoadFileImage = "../Resources/file_load.png";
        internal const string SaveFileImage = "../Resources/file_save.png";
        internal const string DownloadAllMacrosImage = "../Resources/download_macro.png";
        internal const string AddFunctionImage = "../Resources/add.png";
        internal const string DeleteFunctionImage = "../Resources/remove.png";
        internal const string DeleteAllFunctionsImage = "../Resources/removeAll.png";
        internal const string UnDoImage = "../Resources/undo.png";
        internal const string ReDoImage = "../Resources/redo.png";
        /// <summary>
        /// Uses the same image file as DownloadAllMacrosImage.
        /// </summary>
        internal const string DownloadMacroImage = "../Resources/download_macro.png";
        internal const string RefreshImage = "../Resources/refresh.png";
        internal const string WarningImage = "../Resources/warning_small.png";


        /// <summary>
        /// The static field initializer creates one converter before the class is first used, and
        /// every caller shares that instance.
        /// </summary>
        internal static ConfigKeyToImageSourceConverter ImageConverter = new ConfigKeyToImageSourceConverter();
    }
}

/*
 * Keeps one ComposerFile per drive name in a dictionary behind a single instance created on first
 * use, and passes loading and saving through to a ComposerFileSerializer. GetDriveFile creates a
 * fresh file named Unnamed.ximf whenever the drive has no entry or a null one. ClearFile tears a
 * file down and leaves a null entry, so the next GetDriveFile after a clear starts over with an
 * empty file.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Commands;
using System;
using Telerik.Windows.Controls;
using MCManager.Models;
using MCComposer.Models;

namespace MCComposer.Models
{
    public class ComposerFileManager : ViewModelBase
    {
        private Dictionary<string, ComposerFile> _files;
        private ComposerFileSerializer _fileSerializer;

        /// <summary>
        /// Created on first access through the private constructor; every caller then shares this
        /// one instance and its dictionary.
        /// </summary>
        public static ComposerFileManager Instance 
        {
            get 
            {
                if (instance == null) 
                {
                    instance = new ComposerFileManager();
                }
                return instance;
            }
        }
    
        private ComposerFileManager()
        {
            _files = new Dictionary<string, ComposerFile>();
            _fileSerializer = new ComposerFileSerializer();
        }

        internal ComposerFile GetDriveFile(string sDriveName)
        {
            // A key can exist with a null value after ClearFile, so that case also gets a new
            // file.
            if(_files.ContainsKey(sDriveName))
            {
                if(_files[sDriveName]==null)
                {
                    _files[sDriveName] = new ComposerFile("Unnamed.ximf");
                }
                return _files[sDriveName];
            }
            _files[sDriveName] = new ComposerFile("Unnamed.ximf");
            return _files[sDriveName];
        }


        internal void ClearFile(string sDriveName)
        {
            if (_files.ContainsKey(sDriveName) && _files[sDriveName] != null)
            {
                ComposerFile composerFile = _files[sDriveName];
                foreach(ComposerMacro macro in composerFile.Macros)
                {
                    // Each function's Delegate is set to null and the macro's memento cleared
                    // before the lists are emptied, dropping the references the functions and
                    // macros still hold.
                    foreach (IComposerFunction function in macro.Functions)
                    { 
                        function.Delegate = null;
                    }
                    macro.ClearMemento();
                    macro.Functions.Clear();
                }
                composerFile.Macros.Clear();
                // The key is kept with a null value rather than removed, and GetDriveFile treats
                // that the same as a missing key.
                _files[sDriveName] = null;
            }
        }

        public ComposerFile LoadComposerFile(string sFilePath, string sFileName, OnChangedValuesDelegate valuesDelegate, MotionController mc)
        {
            ComposerFile composerFile = _fileSerializer.LoadComposerFile(sFilePath, sFileName, valuesDelegate, mc);
            // A null result from the serializer is turned into an exception, so callers get either
            // a file or an exception, never null.
            if (composerFile != null)
            {
                return composerFile;
            }
            throw new System.Exception("Unexpected error loading file");
        }

        public void SaveSingleMacroToFile(string sFilePath, string sFileName, ComposerMacro macro)
        {
            _fileSerializer.SaveSingleMacroToFile(sFilePath, sFileName, macro);
        }

        public void SaveMacrosToFile(string sFilePath, string sFileName, ComposerFile composerFile)
        {
            _fileSerializer.SaveAllMacrosToFile(sFilePath, sFileName, composerFile);
        }

        private static ComposerFileManager instance;
    }
}

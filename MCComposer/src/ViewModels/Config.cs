/*
 * Shared view-model types: settings for copying or cutting from one macro number to another, a
 * grid's empty or non-empty state, and a refresh callback signature.
 */
using System;
using System.Windows;
using MCComposer.Models;
using Telerik.Windows.Controls.GridView;

namespace MCComposer.ViewModels
{
    public struct MacroCopyWindowConfig
    {
        public UInt16 _u16MacroNumberFrom;
        public UInt16 _u16MacroNumberTo;
        public Boolean _bIsCutOperation;
    }

    public enum MacroGridState
    {
        Empty, NotEmpty
    };

    public delegate void RefreshInterruptionsDelegate();
}

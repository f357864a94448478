/*
 * Defines DelegateParam, a value type that pairs a chart delegate kind with an untyped target
 * object and value.
 */
using System;
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    public struct DelegateParam
    {
        public ChartDelegates Type
        {
            get;
            set;
        }

        public object DelegateObject
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

    }
}

/*
 * Stop modes for StopFunction, which emits one parameter line per mode; Quickstop is value 0.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EStopFunctionMode
    {
        [Description("Quick Stop")]
        Quickstop,
        
        [Description("Halt")]
        Halt,

        [Description("Slow Stop")]
        Slowstop,
    }
}

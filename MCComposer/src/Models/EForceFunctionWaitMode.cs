/*
 * Force wait choice: None is pinned to 0, so it is the default, and TargetReached is 1.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EForceFunctionWaitMode
    {
        None = 0,
        [Description("TargetReached")]
        TargetReached
    }
}

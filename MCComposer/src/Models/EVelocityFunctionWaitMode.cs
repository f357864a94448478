/*
 * Velocity wait choice, where None is pinned to 0 and so is the default.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EVelocityFunctionWaitMode
    {
        None = 0,
        [Description("TargetReached")]
        TargetReached
    }
}

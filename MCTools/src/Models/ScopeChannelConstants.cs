/*
 * Holds marker strings for register and math scope channel types.
 */
namespace MCTools.Models
{
    public class ScopeChannelConstants
    {
        public const string sCChannelTypeRegister = "_REGISTER_";
        public const string sCChannelTypeMath = "_MATH_";
    }
}

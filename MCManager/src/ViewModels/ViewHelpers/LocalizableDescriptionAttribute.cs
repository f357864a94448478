/*
 * Display texts of enum members: a member carries the key of its text in a resource class
 * (ResourceTexts), and GetLocalizedDescription looks the text up in the current UI culture.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace MCManager.ViewModels.ViewHelpers
{
    /// <summary>
    /// Description taken from a resource class: the key names a string of that class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;
        private readonly Type _resourceType;

        public LocalizableDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceKey = resourceKey;
            _resourceType = resourceType;
        }

        /// <summary>
        /// The text under the key in the resource class; the key itself when the class has none.
        /// </summary>
        public override string Description
        {
            get
            {
                PropertyInfo managerProperty = _resourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                ResourceManager manager = (managerProperty != null) ? managerProperty.GetValue(null, null) as ResourceManager : null;
                string text = null;
                if (manager != null)
                {
                    try
                    {
                        text = manager.GetString(_resourceKey);
                    }
                    catch (MissingManifestResourceException)
                    {
                        text = null;
                    }
                }
                return text ?? _resourceKey;
            }
        }
    }

    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The member's localized description, or its name when it carries none.
        /// </summary>
        public static string GetLocalizedDescription(this Enum value)
        {
            if (value == null)
            {
                return "";
            }
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }
            return value.ToString();
        }
    }
}

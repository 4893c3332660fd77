/*
 * Extension method that returns the text of a DescriptionAttribute on an enum member, or null when
 * the member has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace JalvoZo.Models
{
    public static class ErrorCodesHelper
    {
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            // GetName returns null for a value with no matching named member, such as a combined
            // flag value or an out-of-range cast, so such values yield null.
            var name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    var attr =
                        Attribute.GetCustomAttribute(field,
                            typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }
    }
    
}

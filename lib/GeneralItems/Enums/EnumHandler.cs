using System;
using System.ComponentModel;
using System.Reflection;

namespace GeneralItems.Enums
{
    public static class EnumHandler
    {
        /// <summary>
        /// The text of the value's [Description] attribute, or the value's name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                    return attributes[0].Description;
            }
            return name;
        }
    }
}

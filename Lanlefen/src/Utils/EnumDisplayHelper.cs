/*
 * Turns an enum type into EnumMember pairs. Each pair holds a constant's EnumDescriptionAttribute
 * text and its boxed value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lanlefen.Utils
{
    public class EnumMember
    {
        public EnumMember(string description, object value)
        {
            Description = description;
            Value = value;
        }
        public string Description { get; set; }

        public object Value { get; set; }
    }

    public class EnumDisplayHelper
    {
        /// <summary>
        /// This is an iterator, so the enum check and its ArgumentException run only when
        /// enumeration starts, not when the method is called.
        /// </summary>
        public static IEnumerable<EnumMember> GetEnumMembers(Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Type must be an enum", nameof(enumType));
            }

            // Public static fields of an enum are exactly its named constants. The instance field
            // holding the underlying value is excluded.
            foreach (var fieldInfo in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = fieldInfo.GetCustomAttribute<EnumDescriptionAttribute>();
                
                // Description is null for a constant without the attribute. Value is the boxed
                // enum constant parsed from its field name.
                yield return new EnumMember(attribute?.Description, Enum.Parse(enumType, fieldInfo.Name));
            }
        }
    }
}

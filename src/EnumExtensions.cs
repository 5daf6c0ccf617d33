using System;
using System.ComponentModel;
using System.Reflection;

namespace VideoMix.Domain
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's Description attribute, or the member's name where it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}

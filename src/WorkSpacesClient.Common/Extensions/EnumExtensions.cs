using System.ComponentModel;
using System.Reflection;

namespace WorkSpacesClient.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>The enum value's [Description], or its name when it has none.</summary>
        public static string GetDescriptionFromEnumValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}

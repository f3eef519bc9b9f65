using System;
using System.Reflection;

namespace MelraZo.AppEventDefinition
{
    /// <summary>
    /// Sets the name an enum member is reported under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventNameAttribute : Attribute
    {
        public EventNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns the name set on the member, or null when the member carries none.
        /// </summary>
        public static string GetEnumName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EventNameAttribute>()?.Name;
        }
    }
}

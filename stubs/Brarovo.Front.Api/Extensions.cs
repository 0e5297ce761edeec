// Stand-in for the host's plug-in API (not in the repo): only the members the plug-ins call.
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.Extensions
{
    public static class EnumExtensions
    {
        // The [EnumMember(Value = ...)] text of the value, or its name when there is none.
        public static string GetEnumMemberValue(this Enum value)
        {
            if (value == null) return null;
            var name = value.ToString();
            var attribute = value.GetType().GetField(name)?.GetCustomAttribute<EnumMemberAttribute>();
            return attribute?.Value ?? name;
        }
    }
}

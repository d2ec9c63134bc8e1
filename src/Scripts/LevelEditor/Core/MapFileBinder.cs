using System;
using System.Runtime.Serialization;

namespace LevelEditorDefines
{
    // Binds only the types an old binary map holds (its MapHeader, map data, their lists and plain values), so a map
    // from user content or a downloaded mod makes no other object.
    public sealed class MapFileBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The name is assembly-qualified. With throwOnError false, an unknown type gives null
            // and is rejected below.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Unexpected type in a map file: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, so nested arrays recurse down to it.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            // Delegates are refused before the assembly check, so one declared beside MapHeader is
            // still refused.
            if (typeof(Delegate).IsAssignableFrom(type))
                return false;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                return true;
            // Only generic collections from the core library pass, and only if every type argument
            // passes. For example, List<MapHeader> passes and Dictionary<string, Action> does not.
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic" && type.Assembly == typeof(object).Assembly)
            {
                foreach (Type arg in type.GetGenericArguments())
                    if (!IsAllowed(arg))
                        return false;
                return true;
            }
            return type.Assembly == typeof(MapHeader).Assembly;
        }
    }
}

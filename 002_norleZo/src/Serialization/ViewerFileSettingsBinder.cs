using System;
using System.IO;
using System.Runtime.Serialization;

namespace norleZo.Serialization
{
    /// <summary>
    /// A data file's saved settings may hold only the types the viewer writes there: the types of
    /// the viewer and its libraries, plain values, and lists and collections of these. Any other
    /// type stops the read before an object of it is made.
    /// </summary>
    public sealed class ViewerFileSettingsBinder : SerializationBinder
    {
        private static readonly string programFolder = Path.GetDirectoryName(typeof(ViewerFileSettingsBinder).Assembly.Location);

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsAllowed(type))
                throw new SerializationException("The file's settings hold an unexpected type: " + type.FullName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsAllowed))
                return false;
            if (Path.GetDirectoryName(type.Assembly.Location) == programFolder)
                return true;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) ||
                (type.IsValueType && type.Namespace == "System") ||
                type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel";
        }
    }
}

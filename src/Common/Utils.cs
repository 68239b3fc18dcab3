/*
 * Calls static methods and reads static properties or fields by name on a type in an assembly
 * already loaded into the current domain, matched by its simple name. FindType picks the assembly,
 * then reflection looks for public and non-public static members; misses and exceptions come back
 * as null rather than thrown.
 */
using System;
using System.Reflection;

namespace Common
{
    public static class Utils
    {
        const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Calls a static method of a type in a loaded assembly; any miss is logged and gives null.</summary>
        public static object RflxStaticCall(string typeName, string methodName, object[] args, string assemblyName)
        {
            try
            {
                var type = FindType(typeName, assemblyName);
                // Looking a method up by name alone throws AmbiguousMatchException when the type
                // has overloads of that name; the catch below logs it and null is returned.
                var method = type == null ? null : type.GetMethod(methodName, StaticMembers);
                if (method != null)
                {
                    // A method that returns null or is void gives the same null as a miss, so
                    // callers can't tell the two apart.
                    return method.Invoke(null, args);
                }
                ULogFile.sharedInstance.LogWarning("RflxStaticCall: no {0}.{1} in a loaded {2}", typeName, methodName, assemblyName);
            }
            catch (Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
            }
            return null;
        }

        /// <summary>Reads a static property or field of a type in a loaded assembly; any miss gives null.</summary>
        public static object RflxGetValue(string typeName, string memberName, string assemblyName)
        {
            try
            {
                var type = FindType(typeName, assemblyName);
                if (type == null) return null;
                var property = type.GetProperty(memberName, StaticMembers);
                if (property != null) return property.GetValue(null);
                var field = type.GetField(memberName, StaticMembers);
                if (field != null) return field.GetValue(null);
            }
            catch (Exception e)
            {
                ULogFile.sharedInstance.LogException(e);
            }
            return null;
        }

        static Type FindType(string typeName, string assemblyName)
        {
            // The first assembly with that simple name decides: if it lacks the type, null comes
            // back without trying any other assembly of the same name.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == assemblyName)
                {
                    return assembly.GetType(typeName);
                }
            }
            return null;
        }
    }
}

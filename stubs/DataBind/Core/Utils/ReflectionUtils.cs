// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Utils. Resolves data
// paths the way a binding does.
namespace Slash.Unity.DataBind.Core.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Slash.Unity.DataBind.Core.Data;

    public static class ReflectionUtils
    {
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        ///   Follows a dotted path from the root object: a segment X is read through a non-public field
        ///   xProperty, else a property or field XProperty (the Property's value), else a public property
        ///   or field X; a numeric segment indexes a collection. Every Property and Collection passed is
        ///   added to watched, when given. A null on the way gives null.
        /// </summary>
        public static object GetValue(object root, string path, List<object> watched = null)
        {
            var current = root;
            var segments = string.IsNullOrEmpty(path) ? new string[0] : path.Split('.');
            foreach (var segment in segments)
            {
                if (current == null)
                {
                    return null;
                }
                var collection = current as IEnumerable;
                int index;
                if (collection != null && int.TryParse(segment, out index))
                {
                    if (watched != null && current is Collection)
                    {
                        watched.Add(current);
                    }
                    current = collection.Cast<object>().ElementAtOrDefault(index);
                    continue;
                }
                var property = GetDataProperty(current, segment);
                if (property == null)
                {
                    current = GetMemberValue(current, segment, path);
                    property = current as Property;
                }
                if (property != null)
                {
                    if (watched != null)
                    {
                        watched.Add(property);
                    }
                    current = property.Value;
                }
            }
            return current;
        }

        /// <summary>
        ///   Resolves all but the last segment of the path, then calls the public method named by the last
        ///   segment with the arguments converted to its parameter types.
        /// </summary>
        public static object InvokeMethod(object root, string path, params string[] args)
        {
            var lastDot = path.LastIndexOf('.');
            var target = lastDot < 0 ? root : GetValue(root, path.Substring(0, lastDot));
            var methodName = path.Substring(lastDot + 1);
            if (target == null)
            {
                throw new InvalidOperationException("Path '" + path + "': no object to call '" + methodName + "' on");
            }
            foreach (var method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var parameters = method.GetParameters();
                if (method.Name != methodName || args.Length > parameters.Length ||
                    parameters.Skip(args.Length).Any(parameter => !parameter.IsOptional))
                {
                    continue;
                }
                var values = parameters.Select(
                    (parameter, i) => i < args.Length ? ConvertValue(args[i], parameter.ParameterType) : parameter.DefaultValue);
                return method.Invoke(target, values.ToArray());
            }
            throw new InvalidOperationException(
                "Path '" + path + "': " + target.GetType().Name + " has no public method '" + methodName + "' taking " +
                args.Length + " argument(s)");
        }

        /// <summary>
        ///   Converts a value (a string from a command or a bound value) to the given type.
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString(), true);
            }
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        private static Property GetDataProperty(object target, string name)
        {
            var names = new[] { char.ToLowerInvariant(name[0]) + name.Substring(1) + "Property", name + "Property" };
            foreach (var type in GetTypes(target.GetType()))
            {
                foreach (var memberName in names)
                {
                    var field = type.GetField(memberName, InstanceFlags | BindingFlags.DeclaredOnly);
                    if (field != null && field.GetValue(target) is Property)
                    {
                        return (Property)field.GetValue(target);
                    }
                    var property = type.GetProperty(memberName, InstanceFlags | BindingFlags.DeclaredOnly);
                    if (property != null && property.GetIndexParameters().Length == 0 && property.GetValue(target) is Property)
                    {
                        return (Property)property.GetValue(target);
                    }
                }
            }
            return null;
        }

        private static object GetMemberValue(object target, string name, string path)
        {
            var type = target.GetType();
            var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property != null)
            {
                return property.GetValue(target);
            }
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null)
            {
                return field.GetValue(target);
            }
            throw new InvalidOperationException("Path '" + path + "': " + type.Name + " has no member '" + name + "'");
        }

        private static IEnumerable<Type> GetTypes(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                yield return type;
            }
        }
    }
}

/*
 * Finds a public instance method on the target by name and parameter count, converts each request
 * parameter to that method's declared parameter type, invokes it and casts the result to T.
 * Conversion recurses through arrays, maps enumerations through their integer value and otherwise
 * uses invariant-culture ChangeType.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace VALTABEX.Project.Extensions.BACnetConnect
{
    /// <summary>
    /// Calls a public method by its name with the parameters of a request, converted to the
    /// method's parameter types (numbers, enumerations, arrays of them).
    /// </summary>
    public class MethodCaller
    {
        public T Invoke<T>(object target, string methodName, object[] parameters)
        {
            // A null parameter array counts as no parameters, so it matches parameterless methods.
            parameters = parameters ?? new object[0];
            // Overloads with the same parameter count are not told apart by type; the first one
            // found is used.
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
            if (method == null)
            {
                throw new MissingMethodException(target.GetType().Name, methodName);
            }
            var arguments = method.GetParameters().Select((p, i) => convert(parameters[i], p.ParameterType)).ToArray();
            try
            {
                return (T)method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the called method's own exception instead of the reflection wrapper.
                throw e.InnerException;
            }
        }

        private static object convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray && value is Array)
            {
                var source = (Array)value;
                var result = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    // Each element is converted on its own, so nested arrays convert too.
                    result.SetValue(convert(source.GetValue(i), type.GetElementType()), i);
                }
                return result;
            }
            if (type.IsEnum)
            {
                // For example, the string "3" or the double 3.0 becomes the enumeration value 3.
                return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

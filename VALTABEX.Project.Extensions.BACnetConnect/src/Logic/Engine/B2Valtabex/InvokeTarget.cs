/*
 * Maps a reflected method's parameters to argument arrays for invoking it. The arrays are built
 * either from a ValueWrapper or from a flat string array. The constructor walks the parameters
 * once and flags a leading clientLocation and callerId pair. Every other parameter gets a
 * ParameterLocator that records its kind and its slot among values of that kind. Both
 * AssembleInvokeParameters overloads then replay that locator list in parameter order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.B2Valtabex
{
    #region Class InvokeTarget
    class InvokeTarget
    {
        /// <summary>
        /// Holds one entry per parameter that is not the recognized clientLocation or callerId, in
        /// declaration order; both assembly methods depend on this order.
        /// </summary>
        private readonly List<ParameterLocator> _ParameterLocators = new List<ParameterLocator>();

        public enum ShortTypeName { Unknown, String, StringArray, ListOfObject, Integer, Boolean, ValueWrapper }

        public InvokeTarget(MethodInfo method)
        {
            int index;

            Method = method;

            // The slot counters are static and shared by every InvokeTarget, so the reset and the
            // numbering must happen together under the lock; otherwise two concurrent
            // constructions would interleave their slot numbers.
            lock (InvokeTarget.ParameterLocator.LockHandle)
            {
                InvokeTarget.ParameterLocator.ResetCounters();
                index = 0;
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    // The names count only at fixed positions: clientLocation only as the first
                    // parameter and callerId only as the second; anywhere else they are handled as
                    // ordinary parameters.
                    if ((index == 0) && (parameter.Name == "clientLocation"))
                    { UsingClientLocation = true; }
                    else
                    if ((index == 1) && (parameter.Name == "callerId"))
                    { UsingCallerId = true; }
                    else
                    { _ParameterLocators.Add(new ParameterLocator(parameter.ParameterType)); }
                    index++;
                }
            }
        }

        public MethodInfo Method { get; private set; }

        public bool UsingClientLocation { get; private set; }

        public bool UsingCallerId { get; private set; }

        /// <summary>
        /// Pulls each argument from the wrapper by the locator's kind and slot. Example: for
        /// (string clientLocation, string callerId, string name, int count, string[] tags, bool on)
        /// the result is ClientLocation, CallerId, StringValues[0][0], IntValues[0][0],
        /// StringValues[1], BoolValues[0][0].
        /// </summary>
        public object[] AssembleInvokeParameters(ValueWrapper parameters)
        {
            List<object> returnList;
            object argumentValue;

            returnList = new List<object>();
            argumentValue = null;
            if (UsingClientLocation)
            { returnList.Add(parameters.ClientLocation); }
            if (UsingCallerId)
            { returnList.Add(parameters.CallerId); }
            foreach (ParameterLocator parameterLocator in _ParameterLocators)
            {
                switch (parameterLocator.ShortType)
                {
                    case ShortTypeName.String:
                        argumentValue = parameters.StringValues[parameterLocator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.StringArray:
                        argumentValue = parameters.StringValues[parameterLocator.WrapperValueIndex];
                        break;
                    case ShortTypeName.ListOfObject:
                        argumentValue = new List<object>(parameters.StringValues[parameterLocator.WrapperValueIndex]);
                        break;
                    case ShortTypeName.Integer:
                        argumentValue = parameters.IntValues[parameterLocator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.Boolean:
                        argumentValue = parameters.BoolValues[parameterLocator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.ValueWrapper:
                        // A ValueWrapper parameter receives the whole incoming wrapper rather than
                        // a slot from it.
                        argumentValue = parameters;
                        break;
                    default:
                        argumentValue = null;
                        break;
                }
                // Null values, including every Unknown-kind parameter, add nothing to the list, so
                // later arguments move up one position.
                if (argumentValue is object)
                { returnList.Add(argumentValue); }
            }
            return returnList.ToArray();
        }

        /// <summary>
        /// Consumes the strings strictly left to right, one per parameter. The exception is a
        /// ValueWrapper parameter, which gets a new empty ValueWrapper and consumes none. The
        /// leading clientLocation and callerId are taken only if elements remain. If fewer strings
        /// remain than parameters still to fill, the indexer throws IndexOutOfRangeException.
        /// </summary>
        public object[] AssembleInvokeParameters(String[] parameters)
        {
            List<object> returnList;
            int index;
            object argumentValue;

            returnList = new List<object>();
            index = 0;
            argumentValue = null;

            if (UsingClientLocation && parameters.Length > index)
            { returnList.Add(parameters[index++]); }

            if (UsingCallerId && parameters.Length > index)
            { returnList.Add(parameters[index++]); }

            foreach (ParameterLocator parameterLocator in _ParameterLocators)
            {
                switch (parameterLocator.ShortType)
                {
                    case ShortTypeName.String:
                        argumentValue = parameters[index++];
                        break;
                    case ShortTypeName.StringArray:
                        // Example: "a,b,c" becomes three elements; nothing is trimmed, so "a, b"
                        // yields "a" and " b".
                        argumentValue = parameters[index++].Split(new char[] { ',' });
                        break;
                    case ShortTypeName.ListOfObject:
                        argumentValue = new List<object>(parameters[index++].Split(new char[] { ',' }));
                        break;
                    case ShortTypeName.Integer:
                        // Convert.ToInt32 throws FormatException on non-numeric text and yields 0
                        // for a null string.
                        argumentValue = Convert.ToInt32(parameters[index++]);
                        break;
                    case ShortTypeName.Boolean:
                        // The match ignores case: "TRUE" gives true, and any other text, including
                        // "1", gives false.
                        argumentValue = (parameters[index++].ToLower() == "true");
                        break;
                    case ShortTypeName.ValueWrapper:
                        argumentValue = new ValueWrapper();
                        break;
                    default:
                        argumentValue = null;
                        break;
                }
                if (argumentValue is object)
                { returnList.Add(argumentValue); }
            }

            return returnList.ToArray();
        }

        /// <summary>
        /// Classifies one parameter type and assigns it a zero-based slot within its value family.
        /// Strings, string arrays and List&lt;object&gt; share the string counter, while integers
        /// and booleans each have their own.
        /// </summary>
        private class ParameterLocator
        {
            private static readonly Type _TypeString = typeof(String);
            private static readonly Type _TypeStringArray = typeof(String[]);
            private static readonly Type _TypeListOfObject = typeof(List<object>);
            private static readonly Type _TypeInteger = typeof(Int32);
            private static readonly Type _TypeBoolean = typeof(Boolean);
            private static readonly Type _TypeValueWrapper = typeof(ValueWrapper);

            private static int _StringCount;
            private static int _IntegerCount;
            private static int _BooleanCount;

            internal static readonly object LockHandle = new object();

            public ParameterLocator(Type type)
            {
                if (type.Equals(_TypeString))
                {
                    ShortType = ShortTypeName.String;
                    // Example: parameters string, string[], int, string get string slots 0 and 1,
                    // integer slot 0, then string slot 2.
                    WrapperValueIndex = _StringCount++;
                }
                else if (type.Equals(_TypeStringArray))
                {
                    ShortType = ShortTypeName.StringArray;
                    WrapperValueIndex = _StringCount++;
                }
                else if (type.Equals(_TypeListOfObject))
                {
                    ShortType = ShortTypeName.ListOfObject;
                    WrapperValueIndex = _StringCount++;
                }
                else if (type.Equals(_TypeInteger))
                {
                    ShortType = ShortTypeName.Integer;
                    WrapperValueIndex = _IntegerCount++;
                }
                else if (type.Equals(_TypeBoolean))
                {
                    ShortType = ShortTypeName.Boolean;
                    WrapperValueIndex = _BooleanCount++;
                }
                else if (type.Equals(_TypeValueWrapper))
                {
                    // ValueWrapper takes no slot and leaves WrapperValueIndex at 0; any unlisted
                    // type keeps the default Unknown kind.
                    ShortType = ShortTypeName.ValueWrapper;
                }
                else
                { }
            }

            public ShortTypeName ShortType { get; private set; }

            public int WrapperValueIndex { get; private set; }

            /// <summary>
            /// Must run before the first locator of each method so that slot numbering starts at 0
            /// for every method.
            /// </summary>
            public static void ResetCounters()
            {
                _StringCount = 0;
                _IntegerCount = 0;
                _BooleanCount = 0;
            }
        }
    }
    #endregion
}

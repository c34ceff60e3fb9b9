/*
 * Turns a reflected method into an InvokeTarget that builds the object array for invoking it, from
 * either a ValueWrapper's typed value lists or a flat string array. The constructor walks the
 * parameters once: a first parameter named clientLocation and a second named callerId only set
 * flags, and every other parameter gets a ParameterLocator recording its type category and its
 * index within that category's list. Locator indexes come from static counters, so construction
 * holds LockHandle and resets them first. GetFromCache keeps one target per method, and both
 * AssembleInvokeParameters overloads then produce values in parameter order.
 */
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
    public class InvokeTarget
    {
        #region Subclass ImportObjectShortTypeName

        /// <summary>
        /// Category of a parameter type; Unknown is the enum default, so a locator built for an
        /// unsupported type keeps it.
        /// </summary>
        public enum ShortTypeName
        {
            Unknown,
            String,
            StringArray,
            ListOfObject,
            Integer,
            IntegerArray,
            Double,
            DoubleArray,
            Boolean,
            ValueWrapper
        }

        #endregion Subclass ImportObjectShortTypeName

        #region Subclass ParameterLocator

        /// <summary>
        /// Records, for one parameter, which wrapper list it reads and at which position.
        /// </summary>
        private class ParameterLocator
        {
            #region Private Vars

            /// <summary>
            /// Per-category counters shared by all locators; they give correct indexes only while
            /// one InvokeTarget constructor holds LockHandle after resetting them.
            /// </summary>
            private static int _StringCount;
            private static int _IntegerCount;
            private static int _DoubleCount;
            private static int _BooleanCount;

            internal static readonly object LockHandle = new object();

            private static readonly Type _TypeString = typeof(string);
            private static readonly Type _TypeStringArray = typeof(string[]);
            private static readonly Type _TypeListOfObject = typeof(List<object>);
            private static readonly Type _TypeInteger = typeof(int);
            private static readonly Type _TypeIntegerArray = typeof(int[]);
            private static readonly Type _TypeDouble = typeof(double);
            private static readonly Type _TypeDoubleArray = typeof(double[]);
            private static readonly Type _TypeBoolean = typeof(bool);
            private static readonly Type _TypeValueWrapper = typeof(ValueWrapper);

            #endregion Private Vars

            /// <summary>
            /// Takes the next free index of the matching category, so indexes count parameters of a
            /// category, not overall position. Example: (string a, int b, string[] c, double d)
            /// gives a=String 0, b=Integer 0, c=StringArray 1, d=Double 0.
            /// </summary>
            public ParameterLocator(Type type)
            {
                if (type.Equals(_TypeString))
                {
                    ShortType = ShortTypeName.String;
                    // String, StringArray and ListOfObject share one counter because all three
                    // read StringValues.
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
                else if (type.Equals(_TypeIntegerArray))
                {
                    ShortType = ShortTypeName.IntegerArray;
                    WrapperValueIndex = _IntegerCount++;
                }
                else if (type.Equals(_TypeDouble))
                {
                    ShortType = ShortTypeName.Double;
                    WrapperValueIndex = _DoubleCount++;
                }
                else if (type.Equals(_TypeDoubleArray))
                {
                    ShortType = ShortTypeName.DoubleArray;
                    WrapperValueIndex = _DoubleCount++;
                }
                else if (type.Equals(_TypeBoolean))
                {
                    ShortType = ShortTypeName.Boolean;
                    WrapperValueIndex = _BooleanCount++;
                }
                else if (type.Equals(_TypeValueWrapper))
                {
                    // No counter advances here; WrapperValueIndex stays 0 and is not read for this
                    // category.
                    ShortType = ShortTypeName.ValueWrapper;
                }
                else
                {
                    //unsupported Type
                }
            }

            public ShortTypeName ShortType { get; private set; }
            public int WrapperValueIndex { get; private set; }

            public static void ResetCounters()
            {
                _StringCount = 0;
                _IntegerCount = 0;
                _DoubleCount = 0;
                _BooleanCount = 0;
            }

        }

        #endregion Subclass ParameterLocator

        #region Instance Vars

        /// <summary>
        /// One locator per parameter in declaration order, excluding the flagged clientLocation and
        /// callerId parameters.
        /// </summary>
        private readonly List<ParameterLocator> _ParameterLocators = new List<ParameterLocator>();

        #endregion Instance Vars

        #region Instance Properties

        public MethodInfo Method { get; private set; }

        public bool UsingClientLocation { get; private set; }
        public bool UsingCallerId { get; private set; }

        #endregion Instance Properties

        #region Static Vars

        /// <summary>
        /// Shared by all threads; keyed as described on GetFromCache.
        /// </summary>
        private static ConcurrentDictionary<string, InvokeTarget> _InvokeTargetCache = new ConcurrentDictionary<string, InvokeTarget>();

        #endregion Static Vars

        #region Construcion

        public InvokeTarget(MethodInfo method)
        {
            Method = method;
            // The counters are static, so two constructions running at once would interleave their
            // indexes.
            lock (ParameterLocator.LockHandle)
            {
                // Without the reset, indexes would continue from the previously built method and
                // point past the right wrapper entries.
                ParameterLocator.ResetCounters();

                int index = 0;
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    // Matching is by exact name and position only: callerId is flagged at position
                    // 1 even when position 0 is an ordinary parameter.
                    if (index == 0 && parameter.Name == "clientLocation")
                    {
                        UsingClientLocation = true;
                    }
                    else if (index == 1 && parameter.Name == "callerId")
                    {
                        UsingCallerId = true;
                    }
                    else
                    {
                        _ParameterLocators.Add(new ParameterLocator(parameter.ParameterType));
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// The key is the declaring type together with the method signature, so each overload and
        /// each class gets its own InvokeTarget.
        /// </summary>
        public static InvokeTarget GetFromCache(MethodInfo method)
        {
            string key = method.DeclaringType?.AssemblyQualifiedName + "|" + method.ToString();
            // Concurrent first calls for one key may each construct a target; the indexer keeps
            // the last, and the lock makes both constructions produce the same locators.
            if (!_InvokeTargetCache.ContainsKey(key))
            {
                _InvokeTargetCache[key] = new InvokeTarget(method);
            }
            return _InvokeTargetCache[key];
        }
        #endregion Construction

        #region Instance Functions

        /// <summary>
        /// Reads each locator's list entry from the wrapper; scalar categories take element 0 of
        /// that entry, array categories take the whole entry. Example: an Integer locator with
        /// index 1 yields IntValues[1][0].
        /// </summary>
        public object[] AssembleInvokeParameters(ValueWrapper parameters)
        {
            var parameterValues = new List<object>();

            object value = null;
            if (UsingClientLocation)
            {
                // Added without a null check, so the flagged leading parameters always occupy the
                // first slots.
                parameterValues.Add(parameters.ClientLocation);
            }
            if (UsingCallerId)
            {
                parameterValues.Add(parameters.CallerId);
            }

            foreach (var locator in _ParameterLocators)
            {
                switch (locator.ShortType)
                {
                    case ShortTypeName.String:
                        value = parameters.StringValues[locator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.StringArray:
                        value = parameters.StringValues[locator.WrapperValueIndex];
                        break;
                    case ShortTypeName.ListOfObject:
                        // Copies the string entry into a new List<object>, since a string array is
                        // not a List<object>.
                        value = new List<object>(parameters.StringValues[locator.WrapperValueIndex]);
                        break;
                    case ShortTypeName.Integer:
                        value = parameters.IntValues[locator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.IntegerArray:
                        value = parameters.IntValues[locator.WrapperValueIndex];
                        break;
                    case ShortTypeName.Double:
                        value = parameters.DoubleValues[locator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.DoubleArray:
                        value = parameters.DoubleValues[locator.WrapperValueIndex];
                        break;
                    case ShortTypeName.Boolean:
                        value = parameters.BoolValues[locator.WrapperValueIndex][0];
                        break;
                    case ShortTypeName.ValueWrapper:
                        // The whole incoming wrapper is passed through, so the method sees every
                        // list.
                        value = parameters;
                        break;
                    default:
                        value = null;
                        break;
                }

                // Null results, such as an Unknown category or a null string element, add nothing,
                // leaving the array one entry shorter than the parameter list.
                if (value != null)
                {
                    parameterValues.Add(value);
                }

            }

            return parameterValues.ToArray();
        }

        /// <summary>
        /// Consumes the strings strictly in order, one per locator except ValueWrapper and Unknown,
        /// after the optional clientLocation and callerId entries. A too-short array throws
        /// IndexOutOfRangeException inside the loop.
        /// </summary>
        public object[] AssembleInvokeParameters(string[] parameters)
        {
            var parameterValues = new List<object>();
            int index = 0;

            object value = null;
            // The length checks only guard the flagged entries; when the array is too short they
            // are simply not added.
            if (UsingClientLocation && parameters.Length > index)
            {
                parameterValues.Add(parameters[index++]);
            }
            if (UsingCallerId && parameters.Length > index)
            {
                parameterValues.Add(parameters[index++]);
            }

            // Holds the raw text of an array parameter so null or empty can be mapped to an empty
            // array before splitting.
            var arrayParameter = string.Empty;
            foreach (var locator in _ParameterLocators)
            {
                switch (locator.ShortType)
                {
                    case ShortTypeName.String:
                        value = parameters[index++];
                        break;
                    case ShortTypeName.StringArray:
                        // Comma-separated, unlike the numeric arrays; an empty string yields a
                        // one-element array holding an empty string.
                        value = parameters[index++].Split(',');
                        break;
                    case ShortTypeName.ListOfObject:
                        value = new List<object>(parameters[index++].Split(','));
                        break;
                    case ShortTypeName.Integer:
                        // Convert.ToInt32 returns 0 for null and throws FormatException for
                        // non-numeric text.
                        value = Convert.ToInt32(parameters[index++]);
                        break;
                    case ShortTypeName.IntegerArray:
                        arrayParameter = parameters[index++];

                        if (!string.IsNullOrEmpty(arrayParameter))
                        {
                            // Pipe-separated: "1|2|3" gives {1, 2, 3}; any empty segment, as in
                            // "1||3", throws FormatException.
                            value = arrayParameter.Split('|').Select(p => Convert.ToInt32(p)).ToArray();
                        }
                        else
                            value = new int[0];

                        break;
                    case ShortTypeName.Double:
                        // Parsed with the culture settings in Tools.NumberFormat rather than the
                        // thread's current culture.
                        value = Convert.ToDouble(parameters[index++], Tools.NumberFormat);
                        break;
                    case ShortTypeName.DoubleArray:
                        arrayParameter = parameters[index++];

                        if (!string.IsNullOrEmpty(arrayParameter))
                        {
                            // Same pipe splitting as integer arrays, each part parsed with
                            // Tools.NumberFormat.
                            value = arrayParameter.Split('|').Select(p => Convert.ToDouble(p, Tools.NumberFormat)).ToArray();
                        }
                        else
                            value = new double[0];

                        break;
                    case ShortTypeName.Boolean:
                        // Case-insensitive: "True" and "TRUE" give true, any other text false, and
                        // null throws NullReferenceException.
                        value = parameters[index++].ToLower() == "true";
                        break;
                    case ShortTypeName.ValueWrapper:
                        // No string is consumed; the method receives a fresh, empty wrapper.
                        value = new ValueWrapper();
                        break;
                    default:
                        value = null;
                        break;
                }

                if (value != null)
                {
                    parameterValues.Add(value);
                }

            }

            // Order matches the method's parameters only when no entry was skipped as null.
            return parameterValues.ToArray();
        }

        #endregion Instance Functions
    }
}

/*
 * Projects objects into nested dictionaries of chosen property values described by dotted path
 * strings, and adds small reflection and assembly-location helpers. Paths such as "Address.City",
 * "Orders[].Id" or "Orders[0]" are merged into a tree of PropertyNode objects, and each node
 * parses its segment into a simple, whole-list or single-element selector as its Value is set. The
 * recursive SelectProperties walks that tree against the object and reads properties through a
 * ReflectionHelper.TypePropertyCache. One cache is created per top-level call and shared by every
 * recursion level and, in SelectPropertiesFromItems, by every item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VALTABEX.Repository;
using VALTABEX.Repository.Nodes;
using ReflectionHelper = VALTABEX.Repository.ReflectionHelper;

namespace VALTABEX.Project.Extensions.Portal.ClassExtensions
{
    public static class ExtensionMethods
    {
        #region Selecting properties from objects

        /// <summary>
        /// Selects chosen properties and returns them in a dictionary 
        /// </summary>
        public static Dictionary<string, object> SelectProperties(this object instance, IEnumerable<string> propertyList)
        {
            // Each call builds its own path tree and a fresh cache, so types read in one call are
            // not reused by the next.
            var propertyNodeTree = PropertyListToTree(propertyList);
            var knownTypeProperties = new ReflectionHelper.TypePropertyCache();

            return SelectProperties(instance, (Node<string>)propertyNodeTree, knownTypeProperties);
        }

        /// <summary>
        /// Each dot-separated segment reuses a child with the same Value or adds a new one, so
        /// ["Name", "Address.City", "Address.Zip"] gives ROOT with children Name and Address, and
        /// Address with children City and Zip. A repeated path adds nothing, and the root's own
        /// name never reaches the output.
        /// </summary>
        private static PropertyNode PropertyListToTree(IEnumerable<string> propertyList)
        {
            PropertyNode result = new PropertyNode("ROOT");

            foreach (string propertyPath in propertyList)
            {
                var propertyDotSplit = propertyPath.Split('.');
                Node<string> currentNode = result;
                for (int i = 0; i < propertyDotSplit.Length; i++)
                {
                    var split = propertyDotSplit[i];
                    // The match is an exact, case-sensitive string comparison, so "Items[]" and
                    // "Items[0]" become separate sibling nodes.
                    var existingNode = currentNode.Children.FirstOrDefault(n => n.Value == split);
                    if (existingNode != null)
                    {
                        currentNode = existingNode;
                    }
                    else
                    {
                        PropertyNode newNode = new PropertyNode(split);
                        currentNode.Add(newNode);
                        currentNode = newNode;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds its own tree and cache from the list, then runs the recursive overload.
        /// </summary>
        private static Dictionary<string, object> SelectProperties(this object instance, List<string> propertyList, Dictionary<Type, IEnumerable<PropertyNode>> knownTypeProperties)
        {
            var propertyNodeTree = PropertyListToTree(propertyList);
            var knownTypeProperties2 = new ReflectionHelper.TypePropertyCache();

            return SelectProperties(instance, (Node<string>)propertyNodeTree, knownTypeProperties2);
        }

        /// <summary>
        /// Returns all the values of the properties of the instance, given in the propertyList
        /// </summary>
        /// <param name="instance">Object instance</param>
        /// <param name="propertyList">List of property paths to get values for</param>
        /// <param name="knownTypeProperties">Known type properties</param>
        private static Dictionary<string, object> SelectProperties(this object instance, Node<string> propertyList, ReflectionHelper.TypePropertyCache knownTypeProperties)
        {
            // A null instance yields an empty dictionary, so a nested path on a null property
            // value also produces an empty dictionary rather than null.
            Dictionary<string, object> result = new Dictionary<string, object>();

            if (instance != null)
            {
                var instanceType = instance.GetType();
                result = new Dictionary<string, object>();
                // The instance type is registered once, so later lookups for it at any depth hit
                // the shared cache.
                if (!knownTypeProperties.ContainsType(instanceType))
                    knownTypeProperties.Add(instanceType);

                // Each child writes exactly one entry keyed by OutputPropertyName, and a property
                // the type lacks gives a null entry. A later child with the same output name, such
                // as "Items" after "Items[]", overwrites the earlier entry.
                foreach (PropertyNode childNode in propertyList.Children)
                {
                    object value = null;
                    try
                    {
                        switch (childNode.ExpectedPropertyType)
                        {
                            case ExpectedPropertyType.SimpleProperty:
                                //Do a property request
                                if (knownTypeProperties.ContainsPropertyInfo(instanceType, childNode.ExpectedPropertyName))
                                {
                                    value = knownTypeProperties.GetPropertyInfo(instanceType, childNode.ExpectedPropertyName).GetValue(instance, null);
                                    if (childNode.HasChildren)
                                    {
                                        // With child paths the raw value is replaced by a nested
                                        // dictionary built from this node's subtree.
                                        value = SelectProperties(value, childNode, knownTypeProperties);
                                    }
                                }
                                break;
                            case ExpectedPropertyType.ListProperty:
                                if (knownTypeProperties.ContainsPropertyInfo(instanceType, childNode.ExpectedPropertyName))
                                {
                                    var instanceProperty = knownTypeProperties.GetPropertyInfo(instanceType, childNode.ExpectedPropertyName);
                                    value = knownTypeProperties.InvokeGetterDelegate(instance, childNode.ExpectedPropertyName);
                                    // The list branch runs only when the property's declared type
                                    // is assignable to IList. Otherwise the raw getter result is
                                    // kept unchanged.
                                    if (value != null && PropertyImplementIList(instanceProperty))
                                    {
                                        List<object> listOutputItems = new List<object>();
                                        // Items are projected in order, and a null item stays null
                                        // in its position, so the output has the same count. For
                                        // "Orders[].Id", each order becomes a dictionary with one
                                        // Id entry.
                                        foreach (var outputItem in ((IList)value))
                                        {
                                            object outputElemValue = null;
                                            if (outputItem != null)
                                            {
                                                if (childNode.HasChildren)
                                                    outputElemValue = SelectProperties(outputItem, childNode, knownTypeProperties);
                                                else
                                                    outputElemValue = outputItem;
                                            }
                                            listOutputItems.Add(outputElemValue);
                                        }
                                        value = listOutputItems;
                                    }
                                }
                                break;
                            // Example: for "Tags[1]" on a two-element list, the element at index 1
                            // is stored under "Tags_1", while "Tags[2]" stores null.
                            case ExpectedPropertyType.ListElementProperty:
                                if (knownTypeProperties.ContainsPropertyInfo(instanceType, childNode.ExpectedPropertyName))
                                {
                                    var instanceProperty = knownTypeProperties.GetPropertyInfo(instanceType, childNode.ExpectedPropertyName);
                                    value = knownTypeProperties.InvokeGetterDelegate(instance, childNode.ExpectedPropertyName);
                                    if (value != null && PropertyImplementIList(instanceProperty))
                                    {
                                        var valueList = value as IList;
                                        if (valueList != null)
                                        {
                                            // Without child paths, value is the element itself.
                                            // An index outside the list gives null.
                                            if (childNode.ExpectedListIndex >= valueList.Count)
                                                value = null;
                                            else if (childNode.HasChildren)
                                                value = SelectProperties(valueList[childNode.ExpectedListIndex], childNode, knownTypeProperties);
                                            else
                                                value = valueList[childNode.ExpectedListIndex];
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    catch (NullReferenceException)
                    {
                        
                    }

                    // A NullReferenceException inside the switch is swallowed, so value keeps
                    // whatever was last assigned (null if nothing was) and the entry is still
                    // written. Other exceptions propagate to the caller.
                    var outputPropertyName = childNode.OutputPropertyName;
                    result[outputPropertyName] = value;
                }
            }
            return result;
        }

        /// <summary>
        /// One tree and one cache serve all items, and a null item yields an empty dictionary.
        /// Select is deferred, so nothing runs until the result is enumerated, and each enumeration
        /// repeats the projection.
        /// </summary>
        public static IEnumerable<Dictionary<string, object>> SelectPropertiesFromItems<T>(this IEnumerable<T> instance, IEnumerable<string> propertyList)
        {
            var typeProperties = new ReflectionHelper.TypePropertyCache();
            Node<string> rootNode = PropertyListToTree(propertyList);
            var result = instance.Select(item => SelectProperties(item, rootNode, typeProperties));
            return result;
        }

        public static string ToHungarianNotation(this string instance)
        {
            // Lower-cases only the first character with invariant culture, for example "FirstName"
            // to "firstName". The string must be non-empty, since instance[0] throws on an empty
            // one.
            return char.ToLowerInvariant(instance[0]) + instance.Substring(1);
        }

        #endregion

        #region Extension methods
        
        public static bool PropertyImplementIList(this PropertyInfo instance)
        {
            // Checks the declared property type, not the runtime value. Arrays and List<T> pass,
            // but a property declared as IEnumerable<T> fails even when it holds a List<T>.
            return typeof(IList).IsAssignableFrom(instance.PropertyType);
        }

        public static string GetAssemblyPath(this Assembly instance)
        {
            var uri = new Uri(instance.EscapedCodeBase);
            // LocalPath is unescaped and in the local file system form.
            return uri.LocalPath;
        }

        public static string GetAssemblyDirectory(this Assembly instance)
        {
            // Returns the folder part of the local path above.
            return Path.GetDirectoryName(GetAssemblyPath(instance));
        }
        #endregion

        #region Property nodes

        /// <summary>
        /// Tree node for one path segment. Setting Value, including in the constructor, parses the
        /// segment into a kind, a property name and an index.
        /// </summary>
        private class PropertyNode : Node<string>
        {
            public PropertyNode(string nodeId) : base(nodeId)
            {
                // Assigning through this class's Value setter is what parses the segment at
                // construction.
                Value = nodeId;
            }

            public PropertyNode(string nodeId, Type instanceType) : this(nodeId)
            {

            }

            public ExpectedPropertyType ExpectedPropertyType { get; private set; }

            public string ExpectedPropertyName
            {
                get; private set; 
            }

            public int ExpectedListIndex
            {
                get; private set; 
            }

            public string OutputPropertyName
            {
                get
                {
                    // Example: "Items[2]" outputs "Items_2", so several indexes of one list get
                    // distinct keys, while "Items[]" and "Items" both output "Items".
                    var outputPropertyName = ExpectedPropertyName;
                    if (ExpectedPropertyType == ExpectedPropertyType.ListElementProperty)
                    {
                        outputPropertyName += "_" + ExpectedListIndex;
                    }
                    return outputPropertyName;
                }
            }

            /// <summary>
            /// \w matches letters, digits and underscore. A segment with any other character, or an
            /// empty segment from a stray dot, matches none of these patterns.
            /// </summary>
            private static Regex _RegexSimpleProperty = new Regex(@"^\w+$", RegexOptions.IgnoreCase);
            private static Regex _RegexListProperty = new Regex(@"^(?<propertyname>\w+)\[\]$", RegexOptions.IgnoreCase);
            private static Regex _RegexListElementProperty = new Regex(@"^(?<propertyname>\w+)\[(?<index>\d+)\]$", RegexOptions.IgnoreCase);
            
            public override string Value
            {
                set
                {
                    base.Value = value;
                    ParseNodeValue();
                }
            }

            private void ParseNodeValue()
            {
                // Patterns are tried in this order: simple, whole list, then indexed element. A
                // segment that matches none keeps its previous values, which on a new node are
                // SimpleProperty, a null name and index 0. An index too large for int makes
                // int.Parse throw OverflowException while the tree is built.
                Match matchListingProp = null;
                Match matchListElemProp = null;
                if (_RegexSimpleProperty.IsMatch(Value))
                {
                    ExpectedPropertyType = ExpectedPropertyType.SimpleProperty;
                    ExpectedPropertyName = Value;
                }
                else if ((matchListingProp = _RegexListProperty.Match(Value)).Success)
                {
                    ExpectedPropertyType = ExpectedPropertyType.ListProperty;
                    ExpectedPropertyName = matchListingProp.Groups["propertyname"].Value;
                }
                else if ((matchListElemProp = _RegexListElementProperty.Match(Value)).Success)
                {
                    ExpectedPropertyType = ExpectedPropertyType.ListElementProperty;
                    ExpectedPropertyName = matchListElemProp.Groups["propertyname"].Value;
                    ExpectedListIndex = int.Parse(matchListElemProp.Groups["index"].Value);
                }

            }
        }

        /// <summary>
        /// Segment forms: "Name" is SimpleProperty, "Name[]" is ListProperty and "Name[3]" is
        /// ListElementProperty.
        /// </summary>
        public enum ExpectedPropertyType
        {
            SimpleProperty,
            ListProperty,
            ListElementProperty
        }
        #endregion
    }
}

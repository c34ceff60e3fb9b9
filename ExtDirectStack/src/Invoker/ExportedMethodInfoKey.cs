/*
 * Identifies an exported method by action, method name and parameter type list, so overloads
 * sharing a name get distinct keys. A key is built either from an IExportedMethodInfo or from the
 * three parts directly. The internal comparer compares all three parts, which lets keys serve in
 * dictionaries and sets. ToString renders a readable signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExtDirectStack.Interfaces;

namespace ExtDirectStack.Invoker
{
public class ExportedMethodInfoKey
{
    #region Member
    private string _Action;
    private string _MethodName;
    private Type[] _ParameterTypes;
    #endregion

    public string Action
    {
        get { return _Action; }
    }
    public string MethodName
    {
        get { return _MethodName; }
    }
    public Type[] ParameterTypes
    {
        get { return _ParameterTypes; }
    }

    public ExportedMethodInfoKey(IExportedMethodInfo methodInfo)
    {
        // Only the argument itself is checked: a null ExportedMethod throws NullReferenceException
        // on the next line, and a null Action or ParameterTypes is stored as given.
        if (methodInfo == null) throw new ArgumentNullException();

        _MethodName = methodInfo.ExportedMethod.Name;
        _ParameterTypes = methodInfo.ParameterTypes;
        _Action = methodInfo.Action;
    }

    public ExportedMethodInfoKey(String methodAction, String methodName, Type[] parameterTypes)
    {
        // An empty parameterTypes array is accepted and stands for a parameterless method; only a
        // null array is rejected.
        if (String.IsNullOrEmpty(methodAction) || String.IsNullOrEmpty(methodName) || parameterTypes == null)
            throw new ArgumentNullException();

        _Action = methodAction;
        _MethodName = methodName;
        _ParameterTypes = parameterTypes;
    }

    public override string ToString()
    {
        // Example: action Orders, method Load and types String and Int32 give
        // Orders.Load(String,Int32), while no types give Orders.Load().
        String code = String.Format("{0}.{1}(##)", Action, MethodName);
        String parameters = String.Join(",", ParameterTypes.Select(p => p.Name).ToArray()).TrimEnd(',');
        return code.Replace("##", parameters);
    }
}


internal class ExportedMethodInfoKeyComparer : IEqualityComparer<ExportedMethodInfoKey>
{
    #region IEqualityComparer<ExportedMethodInfoKey> Members
    public bool Equals(ExportedMethodInfoKey x, ExportedMethodInfoKey y)
    {
        if (String.Compare(x.Action, y.Action) != 0) return false;
        if (String.Compare(x.MethodName, y.MethodName) != 0) return false;
        if (x.ParameterTypes.Length != y.ParameterTypes.Length) return false;
        // Types are compared position by position, so the same types in a different order make a
        // different key.
        for (int i = 0; i < x.ParameterTypes.Length; i++)
            if (!x.ParameterTypes[i].Equals(y.ParameterTypes[i])) return false;
        return true;
    }

    public int GetHashCode(ExportedMethodInfoKey obj)
    {
        // Parameter types are left out of the hash, so overloads fall into the same bucket and are
        // told apart by Equals; equal keys still always get equal hashes.
        return obj.MethodName.GetHashCode() ^ obj.Action.GetHashCode();
    }
    #endregion
}
}

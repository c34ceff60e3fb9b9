/*
 * Describes a reflected method together with the instance it runs on, its parameter types, action
 * and namespace names, and an authentication flag.
 */
using System;
using System.Reflection;

namespace ExtDirectStack.Interfaces
{
public interface IExportedMethodInfo
{
    MethodInfo ExportedMethod { get; }
    object ObjectInstance { get; }

    Type[] ParameterTypes { get; }
    String Action { get; set; }
    String Namespace { get; }

    Boolean NeedsAuthentication { get; }
}


}

/*
 * Describes an exported method: the instance to invoke it on, parameter types, namespace,
 * authentication need and action name.
 */
using System;
using System.Reflection;

namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public interface IExportedMethodInfo
        {
        MethodInfo ExportedMethod { get; }
        object ObjectInstance {get;}
        Type[] ParameterTypes { get; }
        string Namespace { get; }
        bool NeedsAuthentication { get;  }
        string Action { get; set; }
        }
    }

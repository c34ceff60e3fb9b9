/*
 * Describes one namespace of the API for GetApi: its url, type and namespace, plus the method
 * definitions grouped by action name.
 */
using System.Collections.Generic;

namespace ExtDirectStack.Api
{
    internal class ApiDefinition
    {
        public ApiDefinition( string url, string apiType, string actionNamespace )
        {
            this.actions = new Dictionary<string, List<MethodDefinition>>();
            this.url = url;
            this.type = apiType;
            this.@namespace = actionNamespace;
        }

        public string url { get; private set; }
        public string type { get; private set; }
        public string @namespace { get; private set; }
        public Dictionary<string, List<MethodDefinition>> actions { get; private set; }
         
        public void Add( MethodDefinition methodDefinition, string action )
        {
            // The list for an action is created when the action is first seen. Adding the same
            // method twice keeps both entries.
            if (!actions.ContainsKey(action) )
                actions[action] = new List<MethodDefinition> ();
            actions[ action ].Add( methodDefinition );
        }
        public void Add( string methodName, int methodParameterCount, string action )
        {
            Add( new MethodDefinition( methodName, methodParameterCount ), action );
        }
    }
}

/*
 * Marks public instance methods for export and keeps static registries of them that the whole
 * process shares. ScanForMethods reflects over an instance once and stores on each attribute it
 * finds the MethodInfo, the parameter types and the instance. It files each attribute both in a
 * per-instance list and under a key of action, name and parameter types. For an incoming call,
 * GetParameterTypes picks the types used to build that key, GetExportedMethodByKey resolves it,
 * and ConvertArguments turns the JSON arguments into those types before invocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExtDirectStack.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false )]
    public class ExportMethodAttribute
        : Attribute, Interfaces.IExportedMethodInfo
    {
        /// <summary>
        /// Per-instance results of ScanForMethods; this table also records which instances have
        /// already been scanned.
        /// </summary>
        private static Dictionary < object, List<ExportMethodAttribute >> _ExportedMethods = new Dictionary<object, List<ExportMethodAttribute>>();  
        /// <summary>
        /// Dispatch table compared through ExportedMethodInfoKeyComparer. The scans fill it, and
        /// neither Clear nor ClearAll empties it.
        /// </summary>
        private static Dictionary <Invoker.ExportedMethodInfoKey, ExportMethodAttribute> _KeyedAndExportedMethods = new Dictionary<Invoker.ExportedMethodInfoKey, ExportMethodAttribute>(new Invoker.ExportedMethodInfoKeyComparer ());
        
        [Obsolete ("Method is replaced by T ScanForMethods<T>(T targetInstance)")]
        public static List<ExportMethodAttribute> ScanForMethods( object targetInstance )
        {
            List<ExportMethodAttribute> result = null; 
            
            // Each instance is reflected over once; later calls return the stored list, so its
            // methods are not registered again.
            if (! _ExportedMethods.ContainsKey( targetInstance ))
            {   
                var methodes =  targetInstance.GetType().GetMethods( BindingFlags.Public | BindingFlags.Instance );
                result = new List<ExportMethodAttribute>();
    
                foreach ( var item in methodes )
                {
                    // GetCustomAttributes builds new attribute objects on every call, so the
                    // method, types and instance set below exist only on the objects registered by
                    // this scan.
                    var customAttributes =  item.GetCustomAttributes( typeof( ExportMethodAttribute ), true ) as ExportMethodAttribute[];
                    foreach ( var attribute in customAttributes )
                    {
                        attribute.ExportedMethod = item;
                        attribute.ParameterTypes = item.GetParameters().Select( parameterInfo => parameterInfo.ParameterType ).ToArray();
                        attribute.ObjectInstance = targetInstance;
                        // A later method with an equal key replaces the earlier entry instead of
                        // adding a second one.
                        _KeyedAndExportedMethods[new Invoker.ExportedMethodInfoKey( attribute )] = attribute;
                    }
                     
                    result.AddRange( customAttributes );
                    
                    _ExportedMethods[ targetInstance ] = result;
                }
            } 
            else 
                result = _ExportedMethods[targetInstance];
            
            return result;
        }
        
        /// <summary>
        /// adds methods to the pool of _ExportedMethods for later use with GetExportedMethodByKey()
        /// </summary>
        /// <param name="targetInstance"></param>
        /// <returns></returns>
      
        public static T ScanForMethods<T>( T targetInstance )
        {
            // Performs the same scan as the obsolete overload, but returns the instance so the
            // scan can be chained onto the expression that created it.
            List<ExportMethodAttribute> result = null; 
            
            if (! _ExportedMethods.ContainsKey( targetInstance ))
            {   
                var methodes =  targetInstance.GetType().GetMethods( BindingFlags.Public | BindingFlags.Instance );
                result = new List<ExportMethodAttribute>();
    
                foreach ( var item in methodes )
                {
                    var customAttributes =  item.GetCustomAttributes( typeof( ExportMethodAttribute ), true ) as ExportMethodAttribute[];
                    foreach ( var attribute in customAttributes )
                    {
                        attribute.ExportedMethod = item;
                        attribute.ParameterTypes = item.GetParameters().Select( parameterInfo => parameterInfo.ParameterType )
                            .ToArray();
                        attribute.ObjectInstance = targetInstance;
                        _KeyedAndExportedMethods[ new Invoker.ExportedMethodInfoKey( attribute ) ] = attribute;
                    }
                     
                    result.AddRange( customAttributes );
                    
                    _ExportedMethods[ targetInstance ] = result;
                }
            } 
            else 
                result = _ExportedMethods[ targetInstance ];
            
            return targetInstance;
        }
        
        /// <summary>
        /// Returns a copy with the same comparer, so callers can enumerate or change it without
        /// touching the registry.
        /// </summary>
        public static Dictionary <Invoker.ExportedMethodInfoKey, ExportMethodAttribute> GetExportedMethods()
        {
            return new Dictionary<Invoker.ExportedMethodInfoKey, ExportMethodAttribute>( _KeyedAndExportedMethods, new Invoker.ExportedMethodInfoKeyComparer() );
        }
        
        /// <summary>
        /// A valid key defines the MethodName and its parameterTypes, use ScanForMethods (first) to add methodes to the pool of _ExportedMethods. 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ExportMethodAttribute GetExportedMethodByKey( Invoker.ExportedMethodInfoKey key )
        {
            // Returns null rather than throwing, which HandleApiAccess uses to retry with a
            // trailing MetaInformation.
            if ( !_KeyedAndExportedMethods.ContainsKey( key ) ) 
                return null;
            return _KeyedAndExportedMethods[ key ];       
        }
        
        /// <summary>
        /// The declared parameter types of the exported method with this action and name that takes
        /// as many arguments as given, a trailing MetaInformation parameter not counted; without
        /// such a method, the runtime types of the arguments.
        /// </summary>
        public static Type[] GetParameterTypes( string action, string methodName, object[] arguments )
        {
            // Walks the registered methods in dictionary order and takes the first whose action
            // and name match and whose parameter count fits. For Save(int, List<string>,
            // MetaInformation) with arguments [5L, JArray], dropping the trailing MetaInformation
            // gives [int, List<string>], which matches two arguments.
            foreach ( var item in _KeyedAndExportedMethods.Values )
            {
                if ( item.Action != action || item.ExportedMethod.Name != methodName )
                    continue;
                var parameterTypes = item.ParameterTypes;
                if ( parameterTypes.Length == arguments.Length + 1 && typeof( Invoker.MetaInformation ).Equals( parameterTypes.Last() ) )
                    parameterTypes = parameterTypes.Take( arguments.Length ).ToArray();
                if ( parameterTypes.Length == arguments.Length )
                    return parameterTypes;
            }
            // Without a fitting method the runtime types are used, with object for null, so the
            // later key lookup finds only a method declared with exactly those types.
            return arguments.Select( argument => argument == null ? typeof( object ) : argument.GetType() ).ToArray();
        }

        /// <summary>
        /// Converts every argument that is not of its parameter's type from its JSON form, e.g. 5L
        /// for an int, a JArray for a List&lt;string&gt; or a JObject for a filter.
        /// </summary>
        public static object[] ConvertArguments( object[] arguments, Type[] parameterTypes )
        {
            // Expects parameterTypes to hold at least as many entries as arguments;
            // HandleApiAccess passes the method's full type list after appending MetaInformation
            // when needed.
            var serializer = JsonSerializer.Create( Serializer.ExtDirectPostSerializer.DeserializerSettings );
            var result = new object[ arguments.Length ];
            for ( int i = 0; i < arguments.Length; i++ )
            {
                // Null and already fitting values, such as the appended MetaInformation, pass
                // through unchanged. Anything else goes through a JToken, so 5L becomes 5 for an
                // int parameter.
                if ( arguments[ i ] == null || parameterTypes[ i ].IsInstanceOfType( arguments[ i ] ) )
                    result[ i ] = arguments[ i ];
                else
                    result[ i ] = JToken.FromObject( arguments[ i ] ).ToObject( parameterTypes[ i ], serializer );
            }
            return result;
        }

        /// <summary>
        /// Wichtig damit Garbage Collection funktioniert.
        /// </summary>
        public static void Clear( object targetInstance )
        {
           // Removes only the per-instance list, which also lets the same instance be scanned
           // again.
           if ( _ExportedMethods.ContainsKey( targetInstance ) )
            _ExportedMethods.Remove( targetInstance );
        }
        
        /// <summary>
        /// Defaults to the namespace "de.norretor.api" and requires authentication unless
        /// NeedsAuthentication is set to false.
        /// </summary>
        public ExportMethodAttribute( string action )
        {
            this.Action = action;
            this.Namespace = "de.norretor.api";
            NeedsAuthentication = true;
        }

        /// <summary>
        /// Set only by ScanForMethods, so it is null on an attribute that was never registered.
        /// </summary>
        public System.Reflection.MethodInfo ExportedMethod { get; private set; }
        public Type[] ParameterTypes { get; private set; }

        public string Namespace { get; set; }
        public bool NeedsAuthentication { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// The target object passed to MethodInfo.Invoke.
        /// </summary>
        public object ObjectInstance { get; private set; }

        /// <summary>
        /// Forgets every scanned instance so each can be scanned again; the keyed table is left as
        /// it is.
        /// </summary>
        public static void ClearAll()
        {
            _ExportedMethods.Clear();
        }

        /// <summary>
        /// Flattens the per-instance lists; instances removed by Clear are no longer included.
        /// </summary>
        public static List<ExportMethodAttribute> GetDiscoveredAttributes()
        {
            var result = new List<ExportMethodAttribute>();
            
            foreach ( var item in ExportMethodAttribute._ExportedMethods.Values )
                result.AddRange( item );
            
            return result;
        }
    }
}

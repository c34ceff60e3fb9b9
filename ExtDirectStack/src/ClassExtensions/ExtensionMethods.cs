using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using System.Reflection.Emit;

namespace ExtDirectStack.ClassExtensions
{
    public static class ExtensionMethods
    {

        /// <summary>
        /// A plain cast, so a mismatched type throws InvalidCastException and null fails for value
        /// types.
        /// </summary>
        public static T AsType<T>( this object instance)
        {
            return (T)instance;
        }
        
        /// <summary>
        /// Reads a public instance property by name; an unknown name makes pi null and throws.
        /// </summary>
        public static T GetValue<T>(this object instance, string propertyName)
        {
            var type = instance.GetType();
            var pi = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public );
            return AsType<T>(pi.GetValue(instance, null));
            
        }
        
        /// <summary>
        /// Gets a range of objects from an IEnumerable from fromIndex up to, but not including, toIndex -> [fromIndex,toIndex)
        /// </summary> 
        /// <param name="fromIndex">A valid index or -1, meaning from the beginning</param>
        /// <param name="toIndex">A valid index or -1, meaning the last index</param>
        public static IEnumerable<T> IndexRange<T>( this IEnumerable<T> instance, long fromIndex, long toIndex )
        {
            if ( instance.Count() > 0 )
            {
                if ( fromIndex < 0 ) fromIndex = 0;
                // With toIndex -1 the end becomes Count, which is exclusive, so the last element
                // is included.
                if ( toIndex < 0 ) toIndex = instance.Count();
                int currIndex = -1;                
                var it = instance.GetEnumerator();
                // Advances the enumerator to fromIndex before yielding.
                while ( currIndex < fromIndex )
                {
                    currIndex++;
                    it.MoveNext();
                }
                bool endOfList = false;
                while ( currIndex <= toIndex - 1 && !endOfList )
                {
                    yield return it.Current;        
                    endOfList = !it.MoveNext();
                    currIndex++;
                }
                it.Dispose();
            }
        }
        
        /// <summary>
        /// Returns null when the session holds no data or no settings, and callers then fall back
        /// to the defaults.
        /// </summary>
        internal static JsonSerializerSettings GetCustomJsonSerializerSettings(this Session2 instance)
        {
            JsonSerializerSettings result = null;            
            
            var sessionData = instance.Data;
            if (sessionData != null)
            {
                if (sessionData.ContainsKey("CustomJsonSerializerSettings"))
                    result = sessionData["CustomJsonSerializerSettings"] as JsonSerializerSettings;                
            }              
            
            return result;
        }
        
        /// <summary>
        /// Sets the custom json serializer settings to be used when serializing the response. There is no guarantee that the custom json serializer settings will be used. 
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="settings">If NULL use default serilaizer settings instead</param>
        /// <returns>
        /// <c>true</c> if custom json serializer settings were properly set; otherwise, <c>false</c>. <c>False</c> will be returned if the session holds no data
        /// </returns>
        internal static bool SetCustomJsonSerializerSettings(this Session2 instance, JsonSerializerSettings settings )
        {
            var sessionData = instance.Data;
            var result = false;
            if ( sessionData != null )
            {
                var key = "CustomJsonSerializerSettings"; 
                if ( settings != null )
                {
                    sessionData[key]=settings;
                    result = settings.Equals(sessionData[key]);
                    
                } else {
                    sessionData.Remove(key);
                    result = true;    
                }
                
            }

            return result;
        }
    }
}

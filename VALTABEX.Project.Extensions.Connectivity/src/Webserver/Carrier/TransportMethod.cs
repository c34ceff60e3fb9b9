/*
 * Serializable record that pairs a method name with its wrapped parameters and result.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
    [Serializable]
    public class TransportMethod
    {
        /// <summary>
        /// Starts with an empty name and new wrappers, so no property is null until a caller
        /// assigns null.
        /// </summary>
        public TransportMethod() {
            this.Name = string.Empty;
            this.Parameters = new ValueWrapper();
            this.Result = new ValueWrapper();
        }

        public String Name { get; set; }

        public ValueWrapper Parameters { get; set; }

        public ValueWrapper Result { get; set; }

    }
}

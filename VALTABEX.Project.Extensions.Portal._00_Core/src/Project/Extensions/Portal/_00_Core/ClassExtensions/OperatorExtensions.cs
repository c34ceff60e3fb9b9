/*
 * Reads the JSON text stored under "UserProfile" in the operator's Storage and turns it into a
 * VALTABEXProfile, returning null when the key is absent or the stored value cannot be
 * deserialized.
 */
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Project.Extensions.Portal._00_Core.Helper;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions
{
    public static class OperatorExtensions
    {
        public static VALTABEXProfile GetVALTABEXProfile(this IOperator instance)
        {
            VALTABEXProfile ret = null;

            #region grab operator profile from database
            if (instance.Storage.ContainsKey("UserProfile"))
            {
                try
                {
                    // A value that is not a string becomes null through the as cast; that failure,
                    // like malformed JSON, is swallowed and leaves ret null.
                    ret = JsonConvert.DeserializeObject<VALTABEXProfile>(instance.Storage["UserProfile"] as string);
                }
                catch (Exception)
                {
                }
            }
            #endregion

            return ret;
        }
    }
}

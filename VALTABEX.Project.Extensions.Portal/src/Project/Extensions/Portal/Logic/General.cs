/*
 * Exposes one method under the General export name that needs no authentication and returns the
 * current request's HTTP headers as a name-to-value dictionary.
 */
using VALTABEX.Interface.Project;
using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.Invoker;
using System.Collections.Generic;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal.Logic
    {
    internal class General
        {
        public General(IBCONProject project)
            {
            _HostingProject = project;
            }

        private IBCONProject _HostingProject;

        [ExportMethod("General", NeedsAuthentication = false)]
        public object GetHttpHeaders(MetaInformation metaInfos)
            {
            var headers = new Dictionary<string, object>();
            // Each header name maps to the collection's value for it, which for a repeated header
            // holds all its values joined by commas.
            foreach(var key in metaInfos.Context.Request.Headers.AllKeys)
                {
                headers[key] = metaInfos.Context.Request.Headers[key];
                }
            return headers;
            }
        }
    }

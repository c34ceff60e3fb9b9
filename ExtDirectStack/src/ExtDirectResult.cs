using System.Linq;
using Newtonsoft.Json;

namespace ExtDirectStack
{
    /// <summary>
    /// This class represents a typical ExtDirect-Data-Model. It contains typical elements like success, result, error or total.
    /// Note: It asumes, that error or results are set explicitly (in the constructor, into the instance), otherwise no data will be transmitted at all.   
    /// </summary>
    public class ExtDirectResult
    {
        /// <summary>
        /// Contains the Ext.Direct success-property of the model.
        /// </summary>
        /// <value>true, when no error occured, false, when error-message is set</value>
        public bool success { get; set; }
        /// <summary>
        /// Contains the Ext.Direct total-property of the model.
        /// count of whole server side existing items outside of a page (in a paging environment), is used to have a reference how far data is loaded or to recalculate the page-indexes (result, start, limit).
        /// </summary>
        /// <value>Number value</value>
        public long total { get; set; }
        /// <summary>
        /// Contains the Ext.Direct result-property of the model.
        /// this can be simple or a complex object. is used to contain the requested data (read) or a result-value (create, update and delete)
        /// </summary>
        /// <value>null if nothing is reported by success or other number or object</value>
        public object result { get; set; }
        /// <summary>
        /// Describes possible server-side errors.
        /// if a result cannot be interpreted by the client-side Ext. direct script, or a server side error occured, this property can be set as an explanary string 
        /// or an arbitrary object to describe the error to the client.
        /// one way to use this property is to change the response from html-500 to html-200 and describe the occurred error with arbitrary html from inside 
        /// the exception-handler in the catch-clause of the try clause of this ajax-webservice.   
        /// </summary>
        /// <value>null if nothing was set, otherwise a object</value>
        public object error { get; set; }

        /// <summary>
        /// Defaults to failure with no result; error stays null.
        /// </summary>
        public ExtDirectResult()
        {
            this.success = false;
            this.total = 0;
            this.result = null;
        }

        /// <summary>
        /// Total is the full server-side count for paging, not the number of items in result.
        /// </summary>
        public ExtDirectResult(bool success, long total, object result)
        {
            this.success = success;
            this.total = total;
            this.result = result;
        }

        /// <summary>
        /// Creates a simple result-object with success = true and total = 0
        /// </summary>
        /// <param name="result">this can be simple or a complex object. is used to contain the requested data (read) or a result-value (create, update and delete)
        /// this client-side script will use a not-null result to show a success-dialog</param>
        public ExtDirectResult(object result)
        {
            this.success = true;
            this.result = result;
            this.total = 0;
        }
    }
}

namespace ExtDirectStack
{
    // This is the class that has to be answered by an external method result
    public class Response : RequestResponseBase
    {
        /// <summary>
        /// Has to be filled if method was executed in a successful way
        /// </summary>
        public object result;
        /// <summary>
        /// Has to be filled if an exception or error occured while calling an external method
        /// </summary>
        public object error;

        /// <summary>
        /// Default instance gets a fresh tid; use the template constructor to echo a call's tid.
        /// </summary>
        public Response()
        {
        }

        public Response(RequestResponseBase template) 
            : base(template)
        {
        }
    }
}

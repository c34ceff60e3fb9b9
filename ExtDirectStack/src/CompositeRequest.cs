namespace ExtDirectStack
{
    using System.Collections.Generic;

    /// <summary>
    ///   Represents a collection of ExtDirect requests.
    /// </summary>
    public class CompositeRequest
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="CompositeRequest" /> class.
        /// </summary>
        public CompositeRequest()
        {
            this.data = new List<Request>();    
        }
        
        /// <summary>
        /// The session id travels with the batch and is used to look up the caller's session.
        /// </summary>
        public CompositeRequest(string sessionId) : this()
        {
 			this.sessionId=sessionId;   
        }

        /// <summary>
        /// Keeps the order of the requests, which the responses follow.
        /// </summary>
        public CompositeRequest(string sessionId, IEnumerable<Request> requests ) :this(sessionId)
        {
            foreach (var r in requests) this.data.Add(r);   
        }
        
        public CompositeRequest(IEnumerable<Request> requests )
            :this()
        {
            foreach (var r in requests) this.data.Add(r);   
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="CompositeRequest" /> class.
        /// </summary>
        public CompositeRequest(Request request)
            : this()
        {
            this.data.Add( request );
        }

        public CompositeRequest(string sessionId, Request request)
            : this(sessionId)
        {
            this.data.Add( request );
        }

        /// <summary>
        ///   Gets the collection of the requests.
        /// </summary>
        /// <value>The collection of the request.</value>
        public IList<Request> data { get; set; }
        public string sessionId {get; set;}
    }
}

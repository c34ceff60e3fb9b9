namespace ExtDirectStack
{
    /// <summary>
    /// This base class has to be inherited by Request and Response.
    /// It defines all members that are required by the protocol for both directions
    /// </summary>
    public abstract class RequestResponseBase
    {
        /// <summary>
        /// Shared counter for all requests and responses; the increment is not atomic, so
        /// concurrent construction can produce duplicate ids.
        /// </summary>
        private static ulong _tid = 0;

        public RequestResponseBase()
        {
            _tid++;
            // Every new instance takes the next counter value, so the first one gets 1.
            tid = _tid;
        }

        /// <summary>
        /// Copies the template's tid so an answer matches its call; this() still advances the
        /// counter.
        /// </summary>
        public RequestResponseBase(RequestResponseBase other) : this()
        {
            type = other.type;
            tid = other.tid;
            action = other.action;
            method = other.method;
        }

        public string type { get; set; }
        public ulong tid { get; set; }
        public string action { get; set; }
        public string method { get; set; }
    }
}

namespace ExtDirectStack
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a colletion of ExtDirect responses.
    /// </summary>
    public class CompositeResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeResponse"/> class.
        /// </summary>
        public CompositeResponse()
        {
            this.data = new List<Response>();
        }

        /// <summary>
        /// Gets the responses.
        /// </summary>
        /// <value>The responses.</value>
        public IList<Response> data { get; set; }
    }
}

using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// The items of a request sent in chunks, with the number of chunks received so far.
    /// </summary>
    public class ChunkList<T> : List<T>
    {
        public ChunkList(IEnumerable<T> items) : base(items)
        {
        }

        public int ChunkCount { get; set; }
    }
}

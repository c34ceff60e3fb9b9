/*
 * Abstract serializable base that gives derived objects a new GUID string ID and UTC creation time
 * at construction.
 */
namespace VALTABEX.Project.Extensions.Connectivity
{
    [System.Serializable]
    public abstract class Identity
    {
        public Identity() : this(true, true) { }
        /// <summary>
        /// Passing false leaves ID null or CreationTime at DateTime.MinValue.
        /// </summary>
        public Identity(bool createId, bool createCreationTime)
        {
            if (createId)
            {
                ID = System.Guid.NewGuid().ToString();
            }
            if (createCreationTime)
            {
                CreationTime = System.DateTime.UtcNow;
            }
        }

        public string ID { get; private set; }
        public System.DateTime CreationTime { get; private set; }
    }
}

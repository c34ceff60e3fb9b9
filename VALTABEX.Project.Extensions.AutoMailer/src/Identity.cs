/*
 * Base class that gives each new object a fresh GUID string ID, a UTC creation time and an empty
 * name, all settable.
 */
using System;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public abstract class Identity
    {
        public Identity()
        {
            ID = Guid.NewGuid().ToString();
            CreationTime = DateTime.UtcNow;
            Name = string.Empty;
        }

        public string ID { get; set; }

        public DateTime CreationTime { get; set; }

        public string Name { get; set; }
    }
}

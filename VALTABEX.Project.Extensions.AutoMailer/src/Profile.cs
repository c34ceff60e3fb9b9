using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// A mail sent to its recipients whenever its schedule fires; its content comes from the
    /// handlers of ContentCreation.
    /// </summary>
    public class Profile : Identity
    {
        public Profile()
        {
            Recipients = new List<Recipient>();
        }

        /// <summary>
        /// Shared by all profiles; a handler tells the profiles apart by the sender.
        /// </summary>
        public static event ContentCreationEvent ContentCreation;

        public Schedule Schedule { get; set; }

        public List<Recipient> Recipients { get; set; }

        /// <summary>
        /// Asks the handlers for the mail content; without a handler no mail data is set.
        /// </summary>
        public virtual ContentCreationEventArgs HandleContentCreation(DateTime executionTime)
        {
            ContentCreationEventArgs rval = new ContentCreationEventArgs(executionTime);
            ContentCreationEvent handler = ContentCreation;
            if (handler != null)
            {
                handler(this, rval);
            }
            return rval;
        }
    }
}

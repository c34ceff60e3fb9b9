/*
 * Gives every derived data type a string ID and a creation time, filled in at construction with a
 * new GUID string and the current UTC time.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public abstract class Identity
    {
        private string _id;
        private DateTime dt;

        #region Constructors

        public Identity()
        {
            this._id = Guid.NewGuid().ToString();
            this.dt = DateTime.UtcNow;
        }

        #endregion

        #region Underlying Data Accessors

        public string ID
        {
            get
            {
                return this._id;
            }
            // The public setters let any caller replace these values, so the ID is unique only as
            // long as nobody overwrites it.
            set
            {
                this._id = value;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return this.dt;
            }
            set
            {
                this.dt = value;
            }
        }

        #endregion
    }
}

using System;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// Days of the week a schedule sends on; any combination.
    /// </summary>
    [Flags]
    public enum Weekday
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }
}

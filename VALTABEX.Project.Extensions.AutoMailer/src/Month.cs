using System;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// Months of the year a schedule sends in; any combination.
    /// </summary>
    [Flags]
    public enum Month
    {
        None = 0,
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048
    }
}

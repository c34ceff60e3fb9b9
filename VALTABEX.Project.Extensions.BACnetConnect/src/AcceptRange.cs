using System.Globalization;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;

namespace VALTABEX.Project.Extensions.BACnetConnect
{
    /// <summary>
    /// A range of accepted device instances, written "low-high" or as one instance. Text that is
    /// no range leaves both limits at -1, which the range check reads as unbounded.
    /// </summary>
    public class AcceptRange
    {
        /// <summary>
        /// Every device instance.
        /// </summary>
        public static readonly string All = string.Format("0-{0}", SimpleBACnetDevice.MaxInstance);

        public AcceptRange(string range)
        {
            LowLimit = -1;
            HighLimit = -1;
            var limits = (range ?? string.Empty).Split('-');
            int low, high;
            if (limits.Length <= 2
                && int.TryParse(limits[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out low)
                && int.TryParse(limits[limits.Length - 1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out high))
            {
                LowLimit = low;
                HighLimit = high;
            }
        }

        public int LowLimit { get; private set; }

        public int HighLimit { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}-{1}", LowLimit, HighLimit);
        }
    }
}

using LANROLIA.MobileClient.Database;

namespace LANROLIA.MobileClient.Models
{
    /// <summary>
    /// A stored defibrillator together with its distance from the position it was searched from,
    /// as DBDefibrillatorInfos.GetClosestDefibrillators returns it.
    /// </summary>
    public class DefibrillatorVM
    {
        public DBDefibrillatorEntry DefibrillatorInfo { get; set; }

        /// <summary>
        /// Distance in kilometres (LocationUtils.CalculateDistance); the pages multiply by 1000
        /// to show metres.
        /// </summary>
        public double Distance { get; set; }
    }
}

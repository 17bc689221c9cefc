/*
 * Scan frequencies stored as the integers 0 to 3, with Never first.
 */
namespace DSASharedCore.Models
{
    public enum AutoCheckScanFrequency
    {
        Never,
        Daily,
        Weekly,
        Monthly
    }
}

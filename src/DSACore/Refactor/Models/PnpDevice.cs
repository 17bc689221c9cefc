namespace DSACore.Refactor.Models
{
    /// <summary>
    /// A Plug and Play device of this system and its signed driver.
    /// </summary>
    public class PnpDevice
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string HardwareId { get; set; }
        /// <summary>
        /// Stored as the raw class string; it is not mapped to a report category here.
        /// </summary>
        public string DeviceClass { get; set; }
    }
}

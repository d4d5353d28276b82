namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// System settings
    /// </summary>
    public interface ISystemSettings
    {
        /// <summary>
        /// Vendor id for matching the headset hardware.
        /// </summary>
        int VendorId { get; }
    }
}

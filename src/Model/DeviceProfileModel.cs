namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// The profile that the ribbon saves to and loads from an XML file.
    /// </summary>
    public class DeviceProfileModel
    {
        public string ProductName { get; set; }

        public int Parameter1 { get; set; }

        public int Parameter2 { get; set; }
    }
}

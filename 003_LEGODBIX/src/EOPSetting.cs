namespace LEGO.DBIX
{
    /// <summary>
    /// Represents a user-setting for the 3D Model toggle in EOP
    /// </summary>
    public class EOPSetting : UserSettings
    {
        public EOPSetting()
        {
            // The key under which this setting is stored.
            featurePath = "DBIX_EOP";
        }
    }
}

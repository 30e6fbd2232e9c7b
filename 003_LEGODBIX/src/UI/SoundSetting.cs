/*
 * A UserSettings entry whose featurePath is fixed to DBIX_Sound.
 */
namespace LEGO.DBIX.UI
{
    public class SoundSetting : UserSettings
    {
        public static string FeaturePath = "DBIX_Sound";

        public SoundSetting()
        {
            featurePath = FeaturePath;
        }
    }
}

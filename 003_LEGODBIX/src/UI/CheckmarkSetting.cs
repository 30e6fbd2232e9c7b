using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// Stores settings related to the CheckmarkPanel 
    /// </summary>
    public class CheckmarkSetting : UserSettings
    {
        public CheckmarkSetting()
        {
            // Key under which UserSettings stores this feature's settings.
            featurePath = "DBIX_Checkmark";
        }
    }
}

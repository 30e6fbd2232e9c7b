/*
 * Serializable settings holding an on/off flag and a path string; virtual accessors read and write
 * the flag, and subclasses can override them.
 */
using System;

namespace LEGO.DBIX
{

    [Serializable]
    public class UserSettings
    {
        public bool featureOn = false;
        public string featurePath;

        public virtual void SetFeatureOn(bool featureOn)
        {
            this.featureOn = featureOn;
        }

        public virtual bool IsFeatureOn()
        {
            return featureOn;
        }
    }


}

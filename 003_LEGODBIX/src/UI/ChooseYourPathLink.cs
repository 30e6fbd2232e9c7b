/*
 * Asset holding the BRITERO_Base registered at the moment, so other objects can reach it without a
 * scene reference.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    [CreateAssetMenu(menuName = "Dependency Links/Choose Your Path Link")]
    public class ChooseYourPathLink : ScriptableObject
    {
        public BRITERO_Base chooseYourPath;
    }
}

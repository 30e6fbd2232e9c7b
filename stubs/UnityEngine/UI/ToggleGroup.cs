// Stand-in for UnityEngine.UI.ToggleGroup: keeps at most one of its toggles on, written for the scenes' language toggles.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The toggles whose group is this one: when one turns on, the others turn off; a tap on the toggle that is on leaves
    /// it on.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle other in new List<Toggle>(m_Toggles))
            {
                if (other != toggle)
                {
                    if (sendCallback)
                        other.isOn = false;
                    else
                        other.SetIsOnWithoutNotify(false);
                }
            }
        }
    }
}

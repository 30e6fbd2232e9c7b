/*
 * Base for edit panels whose ToggleUI shows or hides the containerUI object.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public abstract class FeaturePanel : PayAttentionModes
    {
        [SerializeField] protected GameObject containerUI;
        public void ToggleUI(bool state) => containerUI.SetActive(state);
    }
}

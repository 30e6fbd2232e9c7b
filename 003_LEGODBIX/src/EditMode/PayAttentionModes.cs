/*
 * Base for panels that have a main-view toggle and a widget-view toggle. Awake routes each
 * toggle's changes to the matching abstract handler and OnDestroy removes them, so subclasses that
 * override either method must call base.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public abstract class PayAttentionModes : MonoBehaviour
    {
        [SerializeField] protected ToggleC mainViewToggle;
        [SerializeField] protected ToggleC widgetViewToggle;

        protected abstract void OnMainViewButton(bool on);
        protected abstract void OnWidgetViewButton(bool on);

        protected virtual void Awake()
        {
            mainViewToggle.onValueChanged.AddListener(OnMainViewButton);
            widgetViewToggle.onValueChanged.AddListener(OnWidgetViewButton);
        }

        protected virtual void OnDestroy()
        {
            mainViewToggle.onValueChanged.RemoveListener(OnMainViewButton);
            widgetViewToggle.onValueChanged.RemoveListener(OnWidgetViewButton);
        }
    }
}

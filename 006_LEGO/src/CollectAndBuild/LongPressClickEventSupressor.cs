/*
 * An EventTrigger that passes click and pointer-up events on to its configured handlers unless the
 * LongPressButton on the same object reports a long press for the current press. It expects that
 * component to be present, and each override logs before deciding.
 */
using UnityEngine.EventSystems;

namespace LEGO.CollectAndBuild
{
    public class LongPressClickEventSupressor : EventTrigger
    {    
        public override void OnPointerClick(PointerEventData data)
        {
            UnityEngine.Debug.Log("OnPointerClick called.");
            
            if (GetComponent<LongPressButton>().triggeredLongPress)
            {
                UnityEngine.Debug.Log("Suppressed OnPointerClick because long press was detected");
                return;
            }
            else
            {
                base.OnPointerClick(data);
            }
        }

        public override void OnPointerUp(PointerEventData data)
        {
            UnityEngine.Debug.Log("OnPointerClick called.");
            
            if (GetComponent<LongPressButton>().triggeredLongPress)
            {
                UnityEngine.Debug.Log("Suppressed OnPointerUp because long press was detected");
                return;
            }
            else
            {
                base.OnPointerUp(data);
            }
        }
    }
}

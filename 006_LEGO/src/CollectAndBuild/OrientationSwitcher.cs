/*
 * Each frame, reparents the target under the portrait holder when the screen is no wider than it
 * is tall, so a square screen counts as portrait, and under the landscape holder otherwise. The
 * target keeps its local transform values and is centred on the holder's origin. Nothing happens
 * while the parent already matches.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class OrientationSwitcher : MonoBehaviour
    {
        public Transform targetObject;
        public Transform portraitHolder;
        public Transform landscapeHolder;
        

        // Update is called once per frame
        public void Update()
        {
            if (Screen.width <= Screen.height)
            {
                if (targetObject.parent != portraitHolder)
                {
                    targetObject.SetParent(portraitHolder, false);
                    targetObject.localPosition = Vector3.zero;
                }
            }
            else
            {
                if (targetObject.parent != landscapeHolder)
                {
                    targetObject.SetParent(landscapeHolder, false);
                    targetObject.localPosition = Vector3.zero;
                }
            }
        }
    }
}

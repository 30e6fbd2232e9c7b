/*
 * Keeps this object at a target RectTransform's world position every frame, optionally plus the
 * offset between the two measured in Awake.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class PositionSyncer : MonoBehaviour
    {

        public RectTransform target;
        public bool useOffset;
        Vector3 offset;

        public void Update()
        {
            if (useOffset)
            {
                transform.position = target.position + offset;
            }
            else
            {
                transform.position = target.position;
            }
        }

        void Awake()
        {
            // The offset is taken before the first sync, so it reflects the scene layout; an
            // object starting 20 units above the target stays 20 above.
            offset = transform.position - target.position;
            Update();
        }
        void OnEnable()
        {
            Update();
        }
    }
}

/*
 * Each frame sets this object's world rotation to identity when in global mode, the default, or
 * when no reference is set, and otherwise copies the reference's rotation, so the object's axes
 * line up with either the world or the reference.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class AxisAligned : MonoBehaviour
    {
        private Transform _reference;
        private bool _isGlobal = true;

        private void Update()
        {
            // Global mode wins even when a reference is set, so SetLocal shows an effect only once
            // SetReference has supplied a transform.
            if (_isGlobal)
            {
                transform.rotation = Quaternion.identity;
                return;
            }

            if (_reference == null)
            {
                transform.rotation = Quaternion.identity;
                return;
            }

            transform.rotation = _reference.rotation;
        }

        public void SetReference(Transform reference)
        {
            _reference = reference;
        }

        public void ClearReference()
        {
            _reference = null;
        }

        public void SetLocal()
        {
            _isGlobal = false;
        }

        public void SetGlobal()
        {
            _isGlobal = true;
        }
    }
}

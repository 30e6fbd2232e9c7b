using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Just disables the object attached to it after Awake has been called.
    /// </summary>
    public class DeactivateObject : MonoBehaviour
    {
        private void Awake()
        {
            // The object stays inactive after this until other code turns it back on.
            this.gameObject.SetActive(false);
        }
    }
}

/*
 * Fits the BoxCollider2D to the Image's rect size on Awake. It then reports every 2D collision
 * start as a parameterless CollisionEvent, and the collision details are discarded.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class DBIXImageController : MonoBehaviour
    {
        #region Events

        public event CollisionHandler CollisionEvent = null;

        #endregion Events

        #region Delegates

        public delegate void CollisionHandler();

        #endregion Delegates

        #region Functions

        private void Awake()
        {
            // Requires both a BoxCollider2D and an Image on this object, and the collider is not
            // resized again if the rect changes later.
            GetComponent<BoxCollider2D>().size = GetComponent<Image>().rectTransform.rect.size;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            CollisionEvent?.Invoke();
        }

        #endregion Functions
    }
}

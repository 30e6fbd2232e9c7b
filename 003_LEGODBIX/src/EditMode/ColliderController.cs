using System.Collections.Generic;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    /// <summary>
    /// Adds a box collider to each brick for picking and keeps track of them so they can be removed
    /// later.
    /// </summary>
    public class ColliderController : MonoBehaviour
    {
        private List<BoxCollider> _brickColliders = new List<BoxCollider>();

        /// <summary>
        /// Calling this twice for the same brick adds a second collider, because nothing checks for
        /// an existing one.
        /// </summary>
        public void AddColliders(List<SceneBrick> bricks)
        {
            foreach (var brick in bricks)
            {
                var brickTransform = brick.transform;

                // We need to set brick transform rotation and position to identity/default in order to 
                // have a valid bounds result (bounds calculated exclude any rotation applied). 
                var brickRotation = brickTransform.rotation;
                var brickPosition = brickTransform.position;
                brickTransform.rotation = Quaternion.identity;
                brickTransform.position = Vector3.zero;

                // Bounds must be recomputed after the reset, because values cached earlier could
                // still hold the old pose.
                brick.CalculateVerticesBounds();
                var brickBounds = brick.GetBrickBounds();

                var brickCollider = brick.gameObject.AddComponent<BoxCollider>();
                brickCollider.center = brickBounds.center;
                brickCollider.size = brickBounds.size;

                // Restore brick original rotation and position
                brickTransform.rotation = brickRotation;
                brickTransform.position = brickPosition;

                _brickColliders.Add(brickCollider);
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, and the list is not cleared, so it still
        /// holds references to the destroyed colliders.
        /// </summary>
        public void RemoveColliders()
        {
            foreach (var box in _brickColliders)
            {
                Destroy(box);
            }
        }
    }
}

/*
 * Places one loose brick copy inside a bag's box collider and makes it wobble until the bag
 * explodes. Awake gives the brick a random spin and a kinematic Rigidbody, and resets the shared
 * stacking state. Start then calls PositionBrick, which either hides an oversized brick, whose
 * OnDisable then destroys it, or places it and starts the endless jiggle coroutine. Static fields
 * carry the running Z offset and a quadrant index from one brick to the next, so bricks positioned
 * one after another stack along Z and cycle through four corners of the bag. EnablePhysics(true)
 * ends the jiggle and throws the brick with an explosion force and random torque.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LEGO.ModelSDK;

namespace LEGO.DBIX
{
    public class BrickJiggler : MonoBehaviour
    {
        /// <summary>
        /// A pair of these names the bag quadrant a brick is pushed toward.
        /// </summary>
        enum HorizontalPosition { Left, Right }
        enum VerticalPosition { Up, Down }

        [SerializeField] public BrickJigglerData brickJigglerData;

        public BoxCollider BagBoxCollider { get; set; }

        /// <summary>
        /// Shared by every jiggler: the running Z position where the next positioned brick goes.
        /// </summary>
        private static float _deltaZ = 0;

        /// <summary>
        /// Shared half-depth of the brick positioned last, added, scaled, to the next brick's Z
        /// step.
        /// </summary>
        private static float _prevBoundsExtents = 0;

        private Transform _cachedTransform;
        private Vector3 _center;
        private Vector3 _moveVector;
        private Bounds _brickBounds;
        private Rigidbody _rigidbody;
        private Coroutine _jiggleBrickCoroutine;

        /// <summary>
        /// Filled once, in the first Awake, with four quadrants in the order Right-Up, Left-Up,
        /// Left-Down, Right-Down; successive bricks take them modulo 4.
        /// </summary>
        private static List<System.Tuple<HorizontalPosition, VerticalPosition>> brickPositions = new List<System.Tuple<HorizontalPosition, VerticalPosition>>();
        /// <summary>
        /// Shared index into brickPositions; PositionBrick advances it and EnablePhysics resets it
        /// to 0 whatever its argument.
        /// </summary>
        private static int brickPositionsIndex = 0;

        private void Awake()
        {
            _cachedTransform = transform;

            _brickBounds = gameObject.GetAABounds();
            _center = _brickBounds.center;

            // Random roll about world Z through the bounds centre, then a flip about X: half the
            // time about 180° (170–190), otherwise nearly none (-10 to 10), so either face of the
            // brick can show.
            _cachedTransform.RotateAround(_center, Vector3.forward, Random.Range(0.0f, 360.0f));

            _cachedTransform.RotateAround(_center, Vector3.right, Random.Range(0f, 1f) > 0.5f
                                                    ? Random.Range(170f, 190f)
                                                    : Random.Range(-10f, 10f));

            // Starts kinematic with gravity off so the brick holds the place PositionBrick gives
            // it; this call also resets brickPositionsIndex to 0.
            _rigidbody = gameObject.AddComponent<Rigidbody>();
            EnablePhysics(false);

            if (brickPositions.Count == 0)
            {
                brickPositions.Add(new System.Tuple<HorizontalPosition, VerticalPosition>(HorizontalPosition.Right, VerticalPosition.Up));
                brickPositions.Add(new System.Tuple<HorizontalPosition, VerticalPosition>(HorizontalPosition.Left, VerticalPosition.Up));
                brickPositions.Add(new System.Tuple<HorizontalPosition, VerticalPosition>(HorizontalPosition.Left, VerticalPosition.Down));
                brickPositions.Add(new System.Tuple<HorizontalPosition, VerticalPosition>(HorizontalPosition.Right, VerticalPosition.Down));
            }

            //Without JigglerData
            _deltaZ = brickJigglerData ? brickJigglerData.StartZOffset : 50;
            // Each Awake restarts the shared Z stack: _deltaZ from StartZOffset, or 50 without a
            // data asset, and no previous depth.
            _prevBoundsExtents = 0;
        }

        private void Start()
        {
            // A brick hidden by PositionBrick gets no jiggle coroutine, and its OnDisable destroys
            // it.
            if (PositionBrick())
                _jiggleBrickCoroutine = StartCoroutine(JiggleBrickCoroutine());
        }

        private void OnDisable()
        {
            // Any deactivation, including the oversized case in PositionBrick, destroys the brick
            // object.
            Destroy(gameObject);
        }

        private bool PositionBrick()
        {
            Bounds bagBounds = BagBoxCollider.bounds;

            _brickBounds = gameObject.GetAABounds();
            Vector3 brickBoundsCenter = _brickBounds.center;

            // We need to rotate the long faces by 90 deg.
            if (_brickBounds.size.z > _brickBounds.size.x || _brickBounds.size.z > _brickBounds.size.y)
            {
                // A brick deeper along Z than its X or Y width is turned 90° about its local X so
                // the long side lies in the XY plane, then measured again.
                transform.Rotate(90, 0, 0);
                _brickBounds = gameObject.GetAABounds();
                brickBoundsCenter = _brickBounds.center;
            }

            // We adjust X & Z to the bigger one between them so it's easier to position and don't clip.
            float brickHighestSizeXZ = _brickBounds.size.x > _brickBounds.size.y ? _brickBounds.size.x : _brickBounds.size.y;
            float brickHeightSizeY = _brickBounds.size.z;

            // Replaces the bounds with a box that has a square XY footprint of the larger side and
            // the measured Z depth, so placement below treats every roll angle alike.
            _brickBounds = new Bounds(brickBoundsCenter, new Vector3(brickHighestSizeXZ, brickHighestSizeXZ, brickHeightSizeY));

            //To hide the oversized brick
            if (brickHighestSizeXZ > Mathf.Min(bagBounds.size.x, bagBounds.size.y) * 2 / 3 - 0.5f)
            {
                // Too big when the footprint exceeds two thirds of the bag's smaller XY side minus
                // 0.5; e.g. a 9×12 bag allows 5.5, so a footprint of 6 is hidden.
                gameObject.SetActive(false);
                return false;
            }

            // Position the brick in Z axis
            _deltaZ += _brickBounds.extents.z + _prevBoundsExtents * brickJigglerData.PositionZOffsetMultiplier;
            // _deltaZ grew by this brick's half-depth plus the previous half-depth times
            // PositionZOffsetMultiplier; e.g. start 50, half-depths 1 then 2, multiplier 1: first
            // brick at Z 51, second at 51+2+1 = 54.
            _prevBoundsExtents = _brickBounds.extents.z;
            _cachedTransform.position += new Vector3(0, 0, _deltaZ - _cachedTransform.position.z);

            // Position the brick in position for X & Y
            Vector3 moveVector = Vector3.zero;
            float moveDistance;
            // Right/Up: moveDistance is the gap from the brick's edge to the bag's far edge, and a
            // random fraction of it (PositioningRangeMin to Max) is used; e.g. gap 4 with range
            // 0.2–0.8 moves 0.8 to 3.2. A negative gap (brick poking out) is added in full to pull
            // it back inside.
            if (brickPositions[brickPositionsIndex % brickPositions.Count].Item1 == HorizontalPosition.Right)
            {
                // Position to the right
                moveDistance = bagBounds.max.x - _brickBounds.max.x;
                moveVector.x = Random.Range(moveDistance * brickJigglerData.PositioningRangeMin, moveDistance * brickJigglerData.PositioningRangeMax) + (moveDistance < 0 ? moveDistance : 0);
                if (_brickBounds.min.x + moveVector.x < bagBounds.min.x)
                {
                    // If the move pushed the opposite edge past the bag's min X, step back by the
                    // overshoot plus 5%.
                    moveVector.x -= (_brickBounds.min.x + moveVector.x - bagBounds.min.x) * 1.05f; // 5% extra margin
                }
            }
            else
            {
                // Position to the left
                moveDistance = bagBounds.min.x - _brickBounds.min.x;
                // Mirror of the right case: moveDistance is usually negative here, so the larger
                // multiplier comes first to keep the range ordered, and a positive gap is added in
                // full.
                moveVector.x = Random.Range(moveDistance * brickJigglerData.PositioningRangeMax, moveDistance * brickJigglerData.PositioningRangeMin) + (moveDistance > 0 ? moveDistance : 0);
                if (_brickBounds.max.x + moveVector.x > bagBounds.max.x)
                {
                    moveVector.x -= (_brickBounds.max.x + moveVector.x - bagBounds.max.x) * 1.05f; // 5% extra margin
                }
            }

            if (brickPositions[brickPositionsIndex % brickPositions.Count].Item2 == VerticalPosition.Up)
            {
                // Position to the top
                moveDistance = bagBounds.max.y - _brickBounds.max.y;
                moveVector.y = Random.Range(moveDistance * brickJigglerData.PositioningRangeMin, moveDistance * brickJigglerData.PositioningRangeMax) + (moveDistance < 0 ? moveDistance : 0);
                if (_brickBounds.min.y + moveVector.y < bagBounds.min.y)
                {
                    // For the top case, overshooting the bag's bottom is handled by using the
                    // largest fraction of the gap instead of a 5% correction.
                    moveVector.y = moveDistance * brickJigglerData.PositioningRangeMax + (moveDistance < 0 ? moveDistance : 0);
                }
            }
            else
            {
                // Position to the bottom
                moveDistance = bagBounds.min.y - _brickBounds.min.y;
                moveVector.y = Random.Range(moveDistance * brickJigglerData.PositioningRangeMax, moveDistance * brickJigglerData.PositioningRangeMin) + (moveDistance > 0 ? moveDistance : 0);
                if (_brickBounds.max.y + moveVector.y > bagBounds.max.y)
                {
                    moveVector.y -= (_brickBounds.max.y + moveVector.y - bagBounds.max.y) * 1.05f; // 5% extra margin
                }
            }

            // The next brick takes the next quadrant in the cycle.
            ++brickPositionsIndex;

            _cachedTransform.position += moveVector;

            // Re-measures the real bounds after the move; afterwards only the gizmos read them.
            _brickBounds = gameObject.GetAABounds();

            return true;
        }

        private IEnumerator JiggleBrickCoroutine()
        {
            while (true)
            {
                // Each cycle offsets the brick diagonally in XY, with no Z part, scaled by
                // MoveAnimationCurve over JiggleLoopDuration from its position at cycle start.
                _moveVector = new Vector3(brickJigglerData.MoveDistance, brickJigglerData.MoveDistance, 0);
                var originalPos = transform.localPosition;
                var timer = 0f;

                while (timer < brickJigglerData.JiggleLoopDuration)
                {
                    float deltatime = Time.deltaTime;

                    // Normalised 0..1 time within the jiggle; timer advances after use, so the
                    // first frame evaluates the curve at 0.
                    var relativeNormalizedTime = Utils.Remap(timer, 0, brickJigglerData.JiggleLoopDuration, 0, 1f);
                    float value = brickJigglerData.MoveAnimationCurve.Evaluate(relativeNormalizedTime);
                    _cachedTransform.transform.localPosition = originalPos + _moveVector * value;
                    timer += deltatime;
                    yield return null;
                }

                // Snaps back to the cycle's start so offsets never build up across cycles.
                transform.localPosition = originalPos;

                // Rests for the remainder of MainLoopDuration; e.g. main 3 s and jiggle 0.5 s give
                // half a second of motion, then 2.5 s still.
                yield return new WaitForSeconds(brickJigglerData.MainLoopDuration - brickJigglerData.JiggleLoopDuration);
            }
        }

        public void EnablePhysics(bool enable = true)
        {
            if (enable)
            {
                // Stops the jiggle first so it no longer rewrites localPosition while physics
                // moves the brick.
                StopCoroutine(_jiggleBrickCoroutine);

                var pos = _cachedTransform.position;
                // Each brick gets a random Z between ExplosionZOffsetMin and Max before release,
                // keeping its X and Y.
                _cachedTransform.position = new Vector3(pos.x, pos.y, Random.Range(brickJigglerData.ExplosionZOffsetMin, brickJigglerData.ExplosionZOffsetMax));
                _rigidbody.isKinematic = false;
                _rigidbody.useGravity = true;

                // The explosion force pushes away from ExplosionOrigin, weaker with distance and
                // none beyond ExplosionRadius; the torque impulse is random on each axis within
                // ±ExplosionTorque.
                _rigidbody.AddExplosionForce(brickJigglerData.ExplosionForce, brickJigglerData.ExplosionOrigin, brickJigglerData.ExplosionRadius);
                _rigidbody.AddTorque(new Vector3(
                                        Random.Range(-brickJigglerData.ExplosionTorque, brickJigglerData.ExplosionTorque),
                                        Random.Range(-brickJigglerData.ExplosionTorque, brickJigglerData.ExplosionTorque),
                                        Random.Range(-brickJigglerData.ExplosionTorque, brickJigglerData.ExplosionTorque)), ForceMode.Impulse);
            }
            else
            {
                _rigidbody.isKinematic = true;
                _rigidbody.useGravity = false;
            }

            // Both branches reset the shared quadrant cycle, so the next positioning starts at
            // Right-Up.
            brickPositionsIndex = 0;
        }

        private void OnDrawGizmos()
        {
            // Editor gizmos for the last measured bounds: cyan box with centre and corner spheres,
            // red at min, blue at max; the previous gizmo colour is restored.
            Vector3[] corners = _brickBounds.GetBoundsCorners();
            Color c = Gizmos.color;

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(_brickBounds.center, _brickBounds.size);
            Gizmos.DrawWireSphere(_brickBounds.center, 0.2f);
            for (int i = 0; i < corners.Length; i++)
            {
                Gizmos.DrawSphere(corners[i], 0.1f);
            }
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_brickBounds.min, 0.2f);
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(_brickBounds.max, 0.2f);

            Gizmos.color = c;
        }
    }
}

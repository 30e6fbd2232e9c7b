/*
 * An asset of tuning values for a brick jiggle and explosion effect. Code reads the values through
 * read-only properties, and MoveDistance draws a fresh random value on every read.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Configs/BrickJigglerData")]
public class BrickJigglerData : ScriptableObject
{
    [SerializeField] private float startZOffset = 20.0f;
    [SerializeField] private float jiggleLoopDuration = 0.5f;
    [SerializeField] private float mainLoopDuration = 2.0f;
    [SerializeField] private float minMoveDistance = 1.0f;
    [SerializeField] private float maxMoveDistance = 2.0f;
    /// <summary>
    /// Both positioning bounds are limited to 0..1 by the Inspector slider and have no initializer,
    /// so they are 0 unless set in the asset.
    /// </summary>
    [SerializeField, Range(0, 1)] private float positioningRangeMin;
    [SerializeField, Range(0, 1)] private float positioningRangeMax;
    [SerializeField] private float positionZOffsetMultiplier = 1.5f;
    [SerializeField] private float explosionForce = 1000f;
    [SerializeField] private Vector3 explosionOrigin = new Vector3(0, -5, 40);
    [SerializeField] private float explosionRadius = 3000f;
    [SerializeField] private float explosionTorque = 5f;
    /// <summary>
    /// Nothing here keeps the min and max pairs ordered; each pair is passed out exactly as stored.
    /// </summary>
    [SerializeField] private float explosionZOffsetMin = 40f;
    [SerializeField] private float explosionZOffsetMax = 60f;
    /// <summary>
    /// Has no default, so it is null until a curve is assigned in the asset.
    /// </summary>
    [SerializeField] private AnimationCurve moveAnimationCurve;

    public float JiggleLoopDuration => jiggleLoopDuration;
    public float MainLoopDuration => mainLoopDuration;
    public AnimationCurve MoveAnimationCurve => moveAnimationCurve;
    /// <summary>
    /// Float Random.Range includes both ends, so with the defaults each read returns a new value
    /// between 1 and 2. Store the result if one distance must be used more than once.
    /// </summary>
    public float MoveDistance => Random.Range(minMoveDistance, maxMoveDistance);
    public float ExplosionForce => explosionForce;
    public Vector3 ExplosionOrigin => explosionOrigin;
    public float ExplosionRadius => explosionRadius;
    public float ExplosionTorque => explosionTorque;
    public float PositioningRangeMin => positioningRangeMin;
    public float PositioningRangeMax => positioningRangeMax;
    public float ExplosionZOffsetMin => explosionZOffsetMin;
    public float ExplosionZOffsetMax => explosionZOffsetMax;
    public float PositionZOffsetMultiplier => positionZOffsetMultiplier;
    public float StartZOffset => startZOffset;
}

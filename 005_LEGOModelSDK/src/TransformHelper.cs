/*
 * A component with no behaviour that holds one Transform reference for other code to read.
 */
using UnityEngine;

public class TransformHelper : MonoBehaviour
{
	public Transform referenceObject;
}

/*
 * Empty MonoBehaviour that adds no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeScreenBackground : MonoBehaviour
{
}

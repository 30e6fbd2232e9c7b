/*
 * Empty MonoBehaviour; it declares no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Profiling;
using RSG;
public class StartScene : MonoBehaviour
{
}

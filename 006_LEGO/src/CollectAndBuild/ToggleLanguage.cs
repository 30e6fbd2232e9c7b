/*
 * Holds a language string on its GameObject for other code to read.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class ToggleLanguage : MonoBehaviour
    {
        public string Language;
    }
}

/*
 * Writes a step's title and description into two TextMeshPro labels, and replaces both on every
 * Set call.
 */
using TMPro;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class EditStepInfo : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text title;

        [SerializeField]
        private TMP_Text description;

        public void Set(string title, string description)
        {
            this.title.text = title;
            this.description.text = description;
        }
    }
}

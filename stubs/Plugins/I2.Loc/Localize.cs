// Stand-in for I2 Localization's Localize component (I2.Loc): shows a term's translation in the text beside it.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>Writes the translation of its term into the TextMesh Pro text on its object, when enabled and when the term or language changes.</summary>
    public class Localize : MonoBehaviour
    {
        private static readonly List<Localize> EnabledComponents = new List<Localize>();

        [SerializeField] private string mTerm = "";

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        internal static void LocalizeAll()
        {
            foreach (Localize localize in EnabledComponents.ToArray())
            {
                if (localize != null)
                {
                    localize.OnLocalize();
                }
            }
        }

        private void OnEnable()
        {
            EnabledComponents.Add(this);
            OnLocalize();
        }

        private void OnDisable()
        {
            EnabledComponents.Remove(this);
        }

        private void OnLocalize()
        {
            var text = GetComponent<TMP_Text>();
            if (!string.IsNullOrEmpty(mTerm) && text != null)
            {
                text.text = LocalizationManager.GetTranslation(mTerm);
            }
        }
    }
}

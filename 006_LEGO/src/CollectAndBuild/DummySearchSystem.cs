/*
 * Wires a text input field to the search pipeline. Each edit is trimmed and lowercased, sent to
 * the ResultProvider when long enough, optionally marked up by the ResultEmphasizer, and handed to
 * the ResultDisplayer. The listener is attached in OnEnable and removed in OnDisable, so edits
 * made while the component is disabled are ignored.
 */
using TMPro;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class DummySearchSystem : MonoBehaviour
    {
        public ResultProvider resultProvider;
        public ResultDisplayer resultDisplayer;
        public ResultEmphasizer emphasizer;
        public TMP_InputField searchField;
        
        public int minSearchTermLength = 3;

        void Awake()
        {
            // Logs one edit distance at startup; the value plays no part in searching.
            int num = LevenshteinDistance.GetDistance("uili", "Willie");
            
            Debug.Log("Distance is:" + num.ToString());


            resultProvider.SetMinSearchTermLength(minSearchTermLength);
        }

        void OnValueChangedInSearchField(string input)
        {
            input = input.Trim();
            input = input.ToLower();

            if (!string.IsNullOrEmpty(input) && input.Length >= minSearchTermLength)
            {
                var results = resultProvider.GetResults(input);
                if (emphasizer)
                {
                    results = emphasizer.EmphasizeBulk(results);
                }

                resultDisplayer.ShowResults(results);
            }
            else
            {
                resultDisplayer.ClearResults();
            }
        }

        void OnDisable()
        {
            searchField.onValueChanged.RemoveListener(OnValueChangedInSearchField);
        }

        void OnEnable()
        {
            searchField.onValueChanged.AddListener(OnValueChangedInSearchField);
        }
    }
}

/*
 * Rebuilds the result list under a holder transform. ShowResults destroys the old rows,
 * instantiates one ResultContainer per entry, and forwards row selections through OnSelect.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;

namespace LEGO.CollectAndBuild
{
    public class ResultDisplayer : MonoBehaviour
    {
        public Transform holder;
        public ResultContainer visualResultPrefab;

        public event Action<string, RDS.ProductHeader> OnSelect; 

        public void ClearResults()
        {
            foreach (Transform child in holder.transform)
            {
                // Destroy takes effect at the end of the frame, so the old rows are still children
                // until then.
                Destroy(child.gameObject);
            }
        }

        public void ShowResults(List<SearchDataVO> results)
        {
            ClearResults();
            for (int i = 0, n = results.Count; i < n; i++)
            {
                ResultContainer row = Instantiate(visualResultPrefab, holder, false);

                row.Set(results[i]);

                // Adds the subscribers OnSelect has at this moment; handlers attached later do not
                // reach rows already built.
                row.OnSelect += OnSelect;
            }
        }

        public void ShowNoResults( GameObject gameObject)
        {
            Instantiate(gameObject, holder, false);
        }
    }
}

/*
 * Serves search entries from a SearchDataContainer asset. Each call returns fresh clones, so
 * weights and matched tokens written during scoring stay out of the asset's entries; Init does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class DummySearchDataProvider : SearchDataProviderAbstract
    {
        public SearchDataContainer searchDataContainer;
        private List<SearchDataVO> lowercaseEntries;

        public override List<SearchDataVO> GetEntries()
        {
            List<SearchDataVO> clonedList = new List<SearchDataVO>();

            for (int i = 0, n = searchDataContainer.entries.Count; i < n; i++)
            {
                clonedList.Add(searchDataContainer.entries[i].Clone());
            }

            return clonedList;
        }

        public override void Init()
        {
        }
    }
}

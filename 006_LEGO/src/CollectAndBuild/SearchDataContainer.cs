/*
 * Asset created from the editor menu that holds a list of search entries, read by
 * DummySearchDataProvider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    [CreateAssetMenu(fileName = "SearchDataContainer", menuName = "Temporary/SearchDataContainer", order = 1)]
    public class SearchDataContainer : ScriptableObject
    {
        public List<SearchDataVO> entries;
    }
}

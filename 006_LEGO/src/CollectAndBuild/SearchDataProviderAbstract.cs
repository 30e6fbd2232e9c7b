/*
 * Base for components that supply search entries to ResultProvider, which calls Init when enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public abstract class SearchDataProviderAbstract : MonoBehaviour
    {
        public abstract List<SearchDataVO> GetEntries();

        public abstract void Init();
    }
}

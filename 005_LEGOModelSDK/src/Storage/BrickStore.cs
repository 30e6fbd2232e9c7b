/*
 * Static cache of BrickDraft objects keyed by a string, shared by all callers. The first draft
 * added for a key is kept, and later adds for that key only log a warning. ClearStore empties the
 * cache.
 */
using System.Collections.Generic;
using LEGO.ModelSDK.Model;

namespace LEGO.ModelSDK.Storage
{
    public static class BrickStore
    {
        static Dictionary<string, BrickDraft> _store = new Dictionary<string, BrickDraft>();
        
        public static void AddBrickDraft(string nos, BrickDraft draft)
        {
            if (!_store.ContainsKey(nos))
            {
                _store[nos] = draft;
            }
            else
            {
                LEGOLogger.LogWarning("Attempting to add an already existing nos to the brickstore");
            }
        }

        /// <summary>
        /// Try-pattern: returns false and sets outDraft to null when the key is missing.
        /// </summary>
        public static bool GetBrickDraft(string nos, out BrickDraft outDraft)
        {
            if (_store.ContainsKey(nos))
            {
                outDraft = _store[nos];
                return true;
            }

            outDraft = null;
            return false;
        }

        public static void ClearStore() 
        {
            _store.Clear();
        }
    }
}

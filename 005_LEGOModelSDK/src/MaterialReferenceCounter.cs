using System.Collections.Generic;
using System;
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Global, non-thread-safe reference counts for materials, keyed by asset UID.
    /// </summary>
    public static class MaterialReferenceCounter
    {
        //run time record of all materials created by the counter with their UUID as a string value
        private static Dictionary<string, int> _referenceDict = new Dictionary<string, int>();

        /// <summary>
        /// Increments the reference count for the given material entry
        /// </summary>
        /// <param name="assetKey"> The unique asset key from the Asset.GetUid() method</param>
        public static int Increment(string assetKey)
        {
            if (!_referenceDict.ContainsKey(assetKey))
            {
                _referenceDict.Add(assetKey, 1);
            }
            else
            {
                _referenceDict[assetKey]++;
            }

            // The first increment of a key returns 1.
            return _referenceDict[assetKey];
        }

        /// <summary>
        /// Decrements the reference count for a given material entry
        /// </summary>
        /// <param name="assetKey">The unique asset key from the Asset.GetUid() method</param>
        public static bool Decrement(string assetKey)
        {
            if (_referenceDict.ContainsKey(assetKey))
            {
                var count = _referenceDict[assetKey] - 1;
                
                // A decrement below zero is refused and the count stays unchanged, so a count
                // never goes under 0.
                if (count < 0)
                {
                    LEGOLogger.LogWarning("Material reference counter should not go below 0");
                    return false;
                }

                // A count of zero stays in the dictionary, so ContainsKey still reports true.
                _referenceDict[assetKey] = count;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the reference count of a given material entry if it exists. If it doesn't return -1.
        /// </summary>
        /// <param name="id"> The UID of the material to fetch its count value for</param>
        public static int GetRefCount(string id)
        {
            return _referenceDict.ContainsKey(id) ? _referenceDict[id] : -1;
        }

        public static bool ContainsKey(string key)
        {
            return _referenceDict.ContainsKey(key);
        }

        /// <summary>
        /// Prints all materials in the reference dictionary.
        /// THIS IS FOR DEBUGGING. It should not be called during a build 
        /// </summary>
        public static void Print(Type type = null)
        {
            LEGOLogger.LogDebug(">> START Printing Material Reference counter");
            foreach (KeyValuePair<string,int> entry in _referenceDict)
            {
                // entry.GetType() is always the KeyValuePair type, so any non-null type filter
                // skips every entry.
                if (type != null && entry.GetType() != type)
                    continue;

                LEGOLogger.LogDebug("Material Entry. NAME -> " + entry.Key + "   VALUE -> "+ entry.Value);
            }
            LEGOLogger.LogDebug("<< END Printing Material Reference counter");
        }
    }
}

/*
 * Plain data holder pairing a url with two date strings, a byte size and a raw byte array.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild.RDS.AssetCache
{
    internal class AssetFileSaveData
    {
        public string url;
        public string expirationDate;
        public string lastModifiedDate;
        public int size;
        public byte[] data;
    }
}

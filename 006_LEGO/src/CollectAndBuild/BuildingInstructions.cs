/*
 * Serializable entry pairing an instruction URL with a sprite that Unity never serializes.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    [System.Serializable]
    public class BuildingInstructions
    {
        [System.NonSerialized]
        public Sprite image;
        public string url;
    }
}

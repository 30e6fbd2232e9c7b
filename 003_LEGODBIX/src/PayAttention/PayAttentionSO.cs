/*
 * ScriptableObject listing the button, window and focus-area prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.PayAttention
{
    public class PayAttentionSO : ScriptableObject
    {
        public List<GameObject> buttonPrefabs;
        public List<GameObject> windowPrefabs;
        public List<GameObject> focusAreaPrefabs;
    }
}

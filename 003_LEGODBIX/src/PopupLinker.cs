/*
 * A ScriptableObject asset that maps each popup type to a PopupData resource path, loaded from
 * Resources under "PopupData/".
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX
{
    [CreateAssetMenu(fileName = "PopupLinker", menuName = "PopupLinker")]
    public class PopupLinker : ScriptableObject
    {

        #region Public Fields

        public List<PopupLink> popups;

        #endregion

        #region Private Fields

        const string ROOT = "PopupData/";

        #endregion

        [System.Serializable]
        public struct PopupLink
        {
            public PopupManager.ErrorPopup type;
            public string path;
        }

        #region Get PopupData

        public PopupData GetPopupData(PopupManager.ErrorPopup type)
        {
            PopupData popupData = null;
            // The loop does not stop at a match, so every matching entry is loaded and the last
            // one wins. A type with no entry returns null.
            foreach (PopupLink link in popups)
            {
                if (link.type == type)
                {
                    popupData = Resources.Load<PopupData>(ROOT + link.path);
                }
            }

            return popupData;
        }

        #endregion
    }
}

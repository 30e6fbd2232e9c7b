using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LEGO.CollectAndBuild.RDS;
using System;

namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(Button))]
    public class ButtonProductHeader : ButtonID
    {
        /// <summary>
        /// An action fired when the button is selected.
        /// </summary>
        public new event Action<string, ProductHeader> OnSelect;

        /// <summary>
        /// Fire the on click event if the point is over.
        /// </summary>
        protected override void FireOnClick()
        {
            if (OnSelect != null)
            {
                // productHeader stays null unless a subclass sets it, for example through
                // CategoryButton.SetProductHeader.
                OnSelect(id, productHeader);
            }
        }
    }
}

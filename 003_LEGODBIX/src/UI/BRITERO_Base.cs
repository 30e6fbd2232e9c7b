/*
 * Base for a component that puts itself into the chooseYourPath slot of a shared link asset on
 * Awake and clears that slot on destroy. Subclasses supply Initialize and ReturnFromPath, and
 * overrides must call these base methods.
 */
using UnityEngine;
using LEGO.DBIX.UI;

namespace LEGO.DBIX.UI
{
    public abstract class BRITERO_Base : MonoBehaviour
    {
        [SerializeField] private ChooseYourPathLink chooseYourPathLink;
        public abstract void Initialize();
        public abstract void ReturnFromPath();

        protected virtual void Awake()
        {
            chooseYourPathLink.chooseYourPath = this;
        }

        protected virtual void OnDestroy()
        {
            chooseYourPathLink.chooseYourPath = null;
        }
    }
}

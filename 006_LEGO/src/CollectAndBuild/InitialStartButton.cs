/*
 * Starts the first app flow from a button. It records the chosen start state on the MainManager
 * and disables every Button under its parent, so no further press can land. It then either shows
 * the additional-downloads dialog or asks the integration hub to update configurations. The dialog
 * path is taken only on iPhone or the macOS editor, and only while the first-time pref key is
 * absent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(Button))]
    public class InitialStartButton : MonoBehaviour
    {
        [SerializeField]
        protected AdditionalDownloadsDialog dialog;
        [SerializeField]
        protected GameObject progressBar;
        [SerializeField]
        protected GameObject buttonHolder;
        [SerializeField]
        protected StateManager.State desiredState;

        protected Button button;
        protected MainManager mainManager;
        protected IntegrationHubManager ihManager;

        void Awake()
        {
            ihManager = IntegrationHubManager.Instance;
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            // StartBuilding later disables this button as well, since it is a child of the same
            // parent.
            button.enabled = true;
        }

        public void StartBuilding()
        {
            FindObjectOfType<MainManager>().InitialState = desiredState;
            var mainCanvas = transform.parent;
            foreach (var button in mainCanvas.GetComponentsInChildren<Button>())
            {
                button.enabled = false;
            }

            if (!PlayerPrefs.HasKey(MainManager.FIRSTTIME_APPLOADED_PREFPATH) &&
                (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
                )
            {
                dialog.Show(true);
                StartCoroutine(IntegrationHubManager.Instance.SetAdditionalDownloadDialogTextCo(dialog));
            }
            else
            {
                IntegrationHubManager.Instance.UpdateConfigurations();
            }
        }
    }
}

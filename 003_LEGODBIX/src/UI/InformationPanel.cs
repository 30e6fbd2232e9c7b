/*
 * Shows an information overlay with the app version and a position string, and Close hides it and
 * raises OnExitEvent. While the panel is enabled, the EOP button is turned off, the overlay
 * background copies the choose-path background's sprite, and Close is registered as a back-button
 * action. OnDisable reverses all three.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class InformationPanel : MonoBehaviour
    {
        #region Events

        public event OnExitHandler OnExitEvent;

        #endregion Events

        #region Delegates

        public delegate void OnExitHandler();

        #endregion Delegates

        #region Functions

        private void Awake()
        {
            backButton.onClick.AddListener(Close);
            // The version is written once in Awake, while the position text is rebuilt on every
            // enable.
            versionText.text = DbixApplication.Instance.AppVersion.ToString();
        }

        private void OnEnable()
        {
            DbixApplication.Instance.DbixUI.EopManager.EnableEOPButton(false);
            informationPanelBackground.gameObject.SetActive(true);

            // Copies both the sprite and the image type, so sliced or tiled backgrounds render the
            // same way.
            if (choosePathBackground.gameObject != null)
            {
                informationPanelBackground.sprite = choosePathBackground.gameObject.GetComponent<Image>().sprite;
                informationPanelBackground.type = choosePathBackground.gameObject.GetComponent<Image>().type;
            }

            if (DbixApplication.Instance.SkuDraft != null)
            {
                // The parts are joined with dashes. For example, SKU "1234", submodel index 2,
                // path "A" and step 5 give "1234-2-A-5".
                skuText.text = DbixApplication.Instance.SkuDraft.SkuId;
            }

            if (DbixApplication.Instance.Submodel != null)
            {
                skuText.text += "-" + DbixApplication.Instance.Submodel.Index.ToString();
            }

            if (DbixApplication.Instance.Player != null)
            {
                skuText.text += "-" + DbixApplication.Instance.Player.PathName + "-" + DbixApplication.Instance.Player.CurrentStep.ToString();
            }

            // Close is registered here and removed in OnDisable, so the back action exists only
            // while the panel is shown.
            DbixApplication.Instance.DbixUI.AddBackButtonAction(Close);
        }

        private void OnDisable()
        {
            DbixApplication.Instance.DbixUI.EopManager.EnableEOPButton(true);
            informationPanelBackground.gameObject.SetActive(false);
            DbixApplication.Instance.DbixUI.RemoveBackButtonAction(Close);
        }

        private void Close()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound(false);
            // Deactivating runs OnDisable right away, so the EOP button and back action are
            // restored before OnExitEvent listeners run.
            gameObject.SetActive(false);
            OnExitEvent?.Invoke();
        }

        #endregion Functions

        #region Variables

        [SerializeField] private GameObjectLink choosePathBackground = null;
        [SerializeField] private Image informationPanelBackground = null;
        [SerializeField] private TextMeshProUGUI skuText = null;
        [SerializeField] private TextMeshProUGUI versionText = null;
        [SerializeField] private Button backButton = null;

        #endregion Variables
    }
}

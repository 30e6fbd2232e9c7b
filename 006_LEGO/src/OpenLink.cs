/*
 * Turns clicks on links in a TextMeshPro text into an in-app policy panel. The clicked link's ID
 * selects legal or privacy content. That content is read through the localization manager after
 * switching to the zh_hans locale. It fills the title, icon and body, and ClosePolicyPanel hides
 * the panel again.
 */
using LEGO.Core.Legal;
using LEGO.Core.Localization;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenLink : MonoBehaviour, IPointerClickHandler
{
    private Camera pCamera;
    private TextMeshProUGUI textField;

    [Header("Privacy Panel")]
    public Sprite[] policyIcons;
    public GameObject panelPolicyContent;
    public RectTransform contentTr;
    public ScrollRect policyContentScrollRect;
    [SerializeField] private TextMeshProUGUI titleInContentsText;
    [SerializeField] private TextMeshProUGUI policyContentsText;
    [SerializeField] private Image panelIcon;
  
    public void Awake()
    {
        textField = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Returns -1 when the pointer is over no link.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textField, Input.mousePosition, null);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = textField.textInfo.linkInfo[linkIndex];
            string linkId = linkInfo.GetLinkID();
            // Matching is by substring and the legal check runs first; a link matching neither
            // pattern does nothing.
            if (linkId.Contains("notices-and-policies/legal-notice"))
            {
                ButtonOpenContents(PolicyType.Legal);
            }
            else if (linkId.Contains("notices-and-policies/privacy-policy"))
            {
                ButtonOpenContents(PolicyType.Privacy);
            }
        }
    }

    #region Button Function

    private void ButtonOpenContents(PolicyType Type)
    {
        // Looks up the supported locale whose Language is zh_hans and switches to it, so the title
        // and body below come from that locale.
        Locale nextLocale = LocalizationManager.Instance.SupportedLocales.Find(x => x.Language == "zh_hans");
        LocalizationManager.Instance.ChangeLanguage(nextLocale);
        string title = LocalizationManager.Instance.GetPolicyTitle(Type);
        panelPolicyContent.SetActive(true);
        titleInContentsText.text = title;
        // The enum's integer value indexes the icon array, so policyIcons needs an entry for every
        // PolicyType value.
        panelIcon.sprite = policyIcons[(int)Type];

        List<string> lines = LocalizationManager.Instance.GetPolicyBody(Type);

        StringBuilder content = new StringBuilder();
        foreach (var line in lines)
        {
            // Each body line gets a trailing newline, the last one included.
            content.Append(line + "\n");
        }
        policyContentsText.text = content.ToString();
        // A value of 1 is the top of the scroll range, so every panel opens at its start.
        policyContentScrollRect.verticalNormalizedPosition = 1;
        // Rebuilds the layout immediately so the content rect fits the new text in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentTr);
    }

    public void ClosePolicyPanel()
    {
        panelPolicyContent.SetActive(false);
    }

    #endregion
}

/*
 * Wraps a TextMeshPro label's text in a TMP style tag named after the selected enum member. The
 * wrap is applied on enable and again on every language change, with the subscription added in
 * OnEnable and removed in OnDisable.
 */
using UnityEngine;
using TMPro;
using LEGO.Core.Localization;

namespace LEGO.CollectAndBuild
{
[System.Serializable]
public class LocalizeAndStyle : Localize
{
	public enum TMProStyle
	{
		H1,
		H2,
		H2_leftAlign,
		H3,
		H4,
		H4_white,
		H5,
		H5_grey,
        H6,
		Body,
		H7,
        H1_x2,
        TitleLarge,
        NumberLarge,
        Pop,
        Pop2,
        H2_LAS,
        H1_colorless,
        SearchBar,
        ProductNotFound
    }

    public TextMeshProUGUI textUgui;

	[SerializeField]
	protected LocalizeAndStyle.TMProStyle style;

	public TMProStyle Style
	{
		get
		{
			return style;
		}
		set 
		{ 
			style = value;
		}
	}

    public string localizedText = "";

	void OnEnable()
	{
		textUgui = GetComponent<TextMeshProUGUI>();
		SetStyle ();
		LocalizationManager.Instance.OnLanguageChangedEvent += SetStyle;
    }

	void OnDisable()
	{
		LocalizationManager.Instance.OnLanguageChangedEvent -= SetStyle;
	}

	public void SetStyle(Locale locale)
	{
        // localizedText keeps the label text as it stood when the language changed, before this
        // wrap.
        localizedText = textUgui.text;

		SetStyle ();
	}

	public void SetStyle()
	{
		if (textUgui == null)
		{
			textUgui = GetComponent<TextMeshProUGUI>();
		}

		// E.g. style H1 and text Hello give <style="H1">Hello</style>; TMP looks that name up in
		// its style sheet.
		textUgui.text = "<style=\"" + style.ToString () + "\">" + textUgui.text + "</style>";
	}
}
}

using LEGO.DBIX;
using UnityEngine;

/// <summary>
/// Asset holding the button terms, texts, image and prefab for one popup. New ones are made from
/// the PopupData create menu entry.
/// </summary>
[CreateAssetMenu(fileName = "PopupData", menuName = "PopupData")]
public class PopupData : ScriptableObject
{
    [Header("Buttons Text Terms")]
    public string ConfirmTerm;
    public string RetryTerm;
    public string CloseTerm;

    [Header("Texts")]
    public string Title;
    public string SecondaryTitle;
    public string Description;
    public string SecondaryDescription;

    public bool UsesCooldown;
    public bool SecondaryClose;

    [Header("Image")]
    public Sprite Image;

    [Header("Prefab")]
    [SerializeField]
    public Popup PopupPrefab;
}

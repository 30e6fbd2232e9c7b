/*
 * Shows two given strings in two TextMeshPro labels; both label references must be assigned before
 * Set is called.
 */
using TMPro;
using UnityEngine;

public class ElementInfoUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI count;
    [SerializeField] private TextMeshProUGUI sap;

    public void Set(string brickCount, string brickSap)
    {
        count.text = brickCount;
        sap.text = brickSap;
    }
}

/*
 * Renders bag numbers into textures. A ScriptableObject link lets other code reach the live
 * generator, which registers itself in Awake and clears the link in OnDestroy. GenerateNumber
 * spawns a text prefab at a fixed offset under this object and sets its text. It then snapshots
 * the prefab through the SnapshotCamera at the configured size, deactivates and destroys it, and
 * returns the texture.
 */
using TMPro;
using UnityEngine;

namespace LEGO.DBIX
{
    [CreateAssetMenu(menuName = "Dependency Links/Bag Number Generator Link")]
    public class BagNumberGeneratorLink : ScriptableObject
    {
        public BagNumberGenerator bagNumberGenerator;
    }
    
    public class BagNumberGenerator : MonoBehaviour
    {
        [SerializeField] private BagNumberGeneratorLink bagNumberGeneratorLink;
        [SerializeField] private int textureWidth = 512;
        [SerializeField] private int textureHeight = 512;
        [SerializeField] private SnapshotCamera snapshotCamera;
        [SerializeField] private GameObject bagNumberPrefab;
        [SerializeField] private Vector3 cameraObjectOffset;
        
        private void Awake()
        {
            // The link holds only the most recent generator; OnDestroy sets it back to null.
            bagNumberGeneratorLink.bagNumberGenerator = this;
        }

        private void OnDestroy()
        {
            bagNumberGeneratorLink.bagNumberGenerator = null;
        }
        
        public Texture2D GenerateNumber(int number)
        {
            //Spawn prefab
            var bagNumberObject = Instantiate(bagNumberPrefab, transform);
            bagNumberObject.transform.localPosition = cameraObjectOffset;

            //Get the text
            var textMesh = bagNumberObject.GetComponentInChildren<TextMeshPro>();
            // Zero gives empty text, so the texture shows the prefab without a number.
            textMesh.text = number == 0 ? string.Empty : number.ToString();
      
            //Take the screenshot
            Texture2D tmpTexture = snapshotCamera.TakeSnapshot(textureWidth, textureHeight);

            //destroy the prefab
            bagNumberObject.SetActive(false);
            Destroy(bagNumberObject);
            return tmpTexture;        
        }
    }
}

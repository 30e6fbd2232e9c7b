/*
 * Serializable holder for a build's thumbnail and image list, with index access that guards
 * against a missing array.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    [System.Serializable]
    public class InspirationalBuild
    {
        public Sprite thumbnail;
        public Sprite[] images;

        public bool HasImages()
        {
            // True only when the thumbnail and every image are set; with an empty array only the
            // thumbnail is checked.
            bool result = (thumbnail != null);

            foreach (Sprite image in images)
            {
                result &= (image != null);
            }

            return result;
        }

        public Sprite GetImage(int index)
        {
            // A null array, or an index at or past the length, returns null instead of throwing.
            if (images != null && index < images.Length)
            {
                return images[index];
            }

            return null;
        }

        public void SetImage(int index, Sprite image)
        {
            if (images == null)
            {
                return;
            }

            // Writes at or past the end are ignored without notice.
            if (index < images.Length)
            {
                images[index] = image;
            }
        }
    }
}

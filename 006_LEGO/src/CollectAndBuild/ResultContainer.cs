/*
 * Fills one search-result row. Set copies the emphasised name and id into the text fields, stores
 * the entry and its product header, and starts an icon request. The icon arrives later through a
 * callback, which sizes any AspectRatioFitter on the image to the sprite before showing it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class ResultContainer : ButtonProductHeader
    {
        public TextMeshProUGUI nameField;
        public TextMeshProUGUI idField;
        public TextMeshProUGUI themeField;
        private SearchDataVO searchDataVo;
        public Image image;

        public void Set(SearchDataVO result)
        {
            nameField.text = result.nameEmphasised;
            idField.text = result.idEmphasised;
            this.searchDataVo = result;
            productHeader = result.productHeader;
            // SetID must come first, because SetImage requests the icon by this.id and not by its
            // argument.
            SetID(result.productHeader.productNumber);
            SetImage(result.productHeader);
        }

        public void SetImage(RDS.ProductHeader productHeader)
        {
            RDS.RemoteDataService.Instance.GetProductIcon(this.id, (id, image) => { SetSprite(image); });
        }

        private void SetSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                this.image.sprite = null;
                return;
            }
            if (image != null)
            {
                AspectRatioFitter aspRatio = this.image.GetComponent<AspectRatioFitter>();
                
                if (aspRatio != null)
                {
                    // Width over height, e.g. a 200 by 100 sprite gives 2.
                    aspRatio.aspectRatio = sprite.rect.width / sprite.rect.height;
                }
                this.image.sprite = sprite;
            }
        }
    }
}

/*
 * Builds search entries from the remote product catalogue, pairing each product's name and product
 * number with the name of its theme.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class SearchDataProvider : SearchDataProviderAbstract
    {
        private List<SearchDataVO> originalEntries;

        public override List<SearchDataVO> GetEntries()
        {
            // Init runs on every call, so each query sees the current catalogue and gets entries
            // with new, empty matched-token lists.
            Init();
            return new List<SearchDataVO>(originalEntries);
        }

        public override void Init()
        {
            originalEntries = new List<SearchDataVO>();

            RDS.ProductDictionary products = RDS.RemoteDataService.Instance.GetAllProducts();
            Debug.Log("Init search provider: products count = " + products.Count);
            RDS.ThemeManager themes = RDS.RemoteDataService.Instance.GetThemeManager();

            foreach (var product in products)
            {
                RDS.ThemeInfo theme = themes.GetTheme(product.Value.info.header.themeID);
                // Products whose theme is not found are logged and left out of search.
                if (theme == null)
                {
                    Debug.Log("No theme with id: " + product.Value.info.header.themeID);
                    continue;
                }
                var data = new SearchDataVO(product.Value.info.header.name, product.Value.info.header.productNumber, theme.name);
                data.productHeader = product.Value.info.header;
                originalEntries.Add(data);
            }
        }
    }
}

/*
 * Holds one searchable product: display text, lazily cached lowercase copies used for matching,
 * emphasised copies for display, a weight, and the tokens matched during scoring.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    [System.Serializable]
    public struct SearchDataVO
    {
        public string name;
        public string id;
        public string theme;

        /// <summary>
        /// The lowercase caches live in the struct, so a value filled in on a copy, such as one
        /// read from a list indexer, is lost with that copy.
        /// </summary>
        string nameLower;
        string idLower;
        string themeLower;

        [HideInInspector]
        public string nameEmphasised;

        [HideInInspector]
        public string idEmphasised;

        [HideInInspector]
        public string themeEmphasised;

        public float weight;

        public List<string> matchedTokensName;
        public List<string> matchedTokensThemes;
        public List<string> matchedTokensId;

        public RDS.ProductHeader productHeader;

        /// <summary>
        /// All three token lists start empty and non-null, since scoring adds to them directly.
        /// </summary>
        public SearchDataVO(string name, string id, string theme, float weight = 0)
        {
            matchedTokensName = new List<string>();
            matchedTokensThemes = new List<string>();
            matchedTokensId = new List<string>();

            this.name = name;
            this.id = id;
            this.theme = theme;
            this.weight = weight;

            this.nameEmphasised = name;
            this.idEmphasised = id;
            this.themeEmphasised = theme;

            this.nameLower = null;
            this.idLower = null;
            this.themeLower = null;
            this.productHeader = null;
        }

        public string GetNameLowercase()
        {
            // An empty cache counts as not yet filled, so an empty name is lowered again on each
            // call.
            if (string.IsNullOrEmpty(nameLower))
            {
                nameLower = name.ToLower();
            }

            return nameLower;
        }

        public string GetIdLowercase()
        {
            if (string.IsNullOrEmpty(idLower))
            {
                idLower = id.ToLower();
            }

            return idLower;
        }

        public string GetThemeLowercase()
        {
            if (string.IsNullOrEmpty(themeLower))
            {
                themeLower = theme.ToLower();
            }

            return themeLower;
        }

        public SearchDataVO Clone()
        {
            // Plain struct assignment shares the three token lists, but Clone gives the copy its
            // own lists holding the same tokens. The product header is still shared, and the
            // lowercase caches start empty.
            SearchDataVO copiedSearchDataVO = new SearchDataVO(name, id, theme, weight);

            copiedSearchDataVO.nameEmphasised = nameEmphasised;
            copiedSearchDataVO.idEmphasised = idEmphasised;
            copiedSearchDataVO.themeEmphasised = themeEmphasised;

            copiedSearchDataVO.matchedTokensId.AddRange(matchedTokensId);
            copiedSearchDataVO.matchedTokensName.AddRange(matchedTokensName);
            copiedSearchDataVO.matchedTokensThemes.AddRange(matchedTokensThemes);

            copiedSearchDataVO.productHeader = productHeader;

            return copiedSearchDataVO;
        }
    }
}

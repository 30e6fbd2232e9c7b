/*
 * Serializable shapes for theme and product data returned by the registration service, read with
 * Unity's JsonUtility, which maps public fields by exact name. JsonUtility cannot parse a bare
 * top-level JSON array, so each Get...Response class wraps one array field.
 * ProductRegistrationService wraps the raw reply text as {"themes": ...} or {"products": ...} to
 * match. Those field names must therefore stay as they are.
 */
using System;
using LEGO.Core.ProductRegistration.Models;
using UnityEngine;

namespace LEGO.CollectAndBuild.RDS.ProductRegistration
{
    [Serializable]
    public class BackendProductData
    {
        public int BrickCount;
        public string ProductNumber;
        public string Title;
        public string Description;
        public PrimayImageInfo PrimaryImage;
        public string InvariantId;
        public string ThemeId;
        public PrimayImageInfo Thumbnail;
        public bool HideDBIXAvailability;
        public bool HasDBIX;
    }

    [Serializable]
    public class GetProductsResponse
    {
        public BackendProductData[] products;
    }

    [Serializable]
    public class BackendThemeData
    {
        public string Title;
        public string Description;
        public string ShortDescription;
        public PrimayImageInfo PrimaryImage;
        public PrimayImageInfo Thumbnail;
        public string ThemeId;
        public string Language;
        public PrimayImageInfo Logo;
        public PrimayImageInfo BoxLogo;
    }

    [Serializable]
    public class GetThemesResponse
    {
        public BackendThemeData[] themes;
    }
}

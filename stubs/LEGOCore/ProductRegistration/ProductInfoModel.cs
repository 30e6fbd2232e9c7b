// Stand-in for LEGO.Core.ProductRegistration.Models: the product registration service's product records, written for this project's callers.
using System;

namespace LEGO.Core.ProductRegistration.Models
{
    /// <summary>
    /// Everything the service knows about one product. Parsed from the service's JSON by field
    /// name; lists missing from the JSON stay empty.
    /// </summary>
    [Serializable]
    public class ProductInfoModel
    {
        public string ProductNumber;
        public string Title;
        public string Description;
        public string ThemeId;
        public bool DigitalBuildingInstructionAvailable;
        public PrimayImageInfo PrimaryImage = new PrimayImageInfo();
        public PrimayImageInfo IconImage;
        public PrimayImageInfo[] Images = new PrimayImageInfo[0];
        public InspirationBuildModel[] InspirationalBuilds = new InspirationBuildModel[0];
        public BuildingInstructionModel[] BuildingInstructions = new BuildingInstructionModel[0];
    }

    /// <summary>An image on the content server; signed URLs carry their lifetime in the query.</summary>
    [Serializable]
    public class PrimayImageInfo
    {
        public string Url;
    }

    /// <summary>An alternative model the set can be built into, shown as pictures.</summary>
    [Serializable]
    public class InspirationBuildModel
    {
        public PrimayImageInfo[] Images;
    }

    /// <summary>A PDF building instruction booklet and its cover picture.</summary>
    [Serializable]
    public class BuildingInstructionModel
    {
        public string Url;
        public PrimayImageInfo Thumbnail = new PrimayImageInfo();
    }
}

using System.IO;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Storage;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The building-instruction player's start: the asset rules its brick downloads rest on.</summary>
    [Collection("Engine")]
    public class PlayerStartTests
    {
        [Fact]
        public void BrickWithoutRevisionTakesTheManifestsLatestChecksum()
        {
            Host.Reset();
            var manifest = new BundleManifest();
            manifest.LoadFromAsset(new XmlAsset(null, File.ReadAllText(Path.Combine("Data", "dbix", "manifest.xml"))));

            CachedAssetBundle latest = manifest.GetBundleEntry(new BrickGeometryAsset(new AssetArgs { ID = "3004" }, null));

            Assert.Equal("BrickGeometryAsset_3004_latest", latest.name);
            Assert.Equal(Hash128.Parse("30040000000000000000000000000001"), latest.hash);
        }
    }
}

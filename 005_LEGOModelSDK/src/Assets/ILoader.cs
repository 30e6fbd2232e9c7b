/*
 * Declares one asset loading method per source, each taking AssetArgs and returning an Asset.
 */
namespace LEGO.ModelSDK.Assets
{
    public interface ILoader
    {
        Asset LoadFileAsset(AssetArgs args);

        Asset LoadResourceAsset(AssetArgs args);

        Asset LoadWebAsset(AssetArgs args);
        
        Asset LoadStreamingFileAsset(AssetArgs args);
    }
}

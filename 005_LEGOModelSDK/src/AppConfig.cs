/*
 * Plain settings holder: four of its five flags default to true, forceOfflineSkuAssets defaults to
 * false, and logging defaults to Info.
 */
namespace LEGO.ModelSDK
{
    public class AppConfig
    {
        public bool forceOfflineSkuAssets;

        public int overrideMemorySize;

        public bool interruptProgressOnFail = true;

        public bool useBrickRevisioning = true;

        public bool standaloneMode = true;
        
        public bool hasChoosePath = true;

        public LEGOLogger.LogCategory logTarget = LEGOLogger.LogCategory.Info;
    }
}

// Stand-in for LEGO.Core.Native.NativeApiFactory and INativeAPI: the SDK's bridge to the device, a plain stand-in that keeps values.
namespace LEGO.Core.Native
{
    public interface INativeAPI
    {
        /// <summary>The device's language setting, for example "en-US".</summary>
        string GetDeviceLocale();
    }

    public class NativeApiFactory
    {
        public INativeAPI GetNativeApi() => new NativeAPI();
    }

    public class NativeAPI : INativeAPI
    {
        /// <summary>The language the device reports; set it to start the app as a device in that language.</summary>
        public static string DeviceLocale = "en-US";

        public string GetDeviceLocale() => DeviceLocale;
    }
}

using System.Xml;

namespace LEGO.DBILib.Internal.Loader
{
internal class LoaderFactory
{
    public static ILoader Create(XmlNode lxfmlNode)
    {
        // Reading the version here means a root without version attributes fails before any loader
        // is chosen.
        var version = new LxfmlVersion(lxfmlNode);

        // The major version tells us the basic structure of LXFML.  The minor
        // version mostly doesn't matter.
        if (version.Major == 5)
        {
            return new Lxfml5Loader();
        }

        // Every major version other than 5 is rejected, whatever the minor.
        throw new VersionException(version.Major, version.Minor);
    }
}
}

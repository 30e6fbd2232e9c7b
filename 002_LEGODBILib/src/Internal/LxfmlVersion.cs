/*
 * Holds the major and minor version of an LXFML document, either read from the given node with
 * GenericParser.ReadInt or supplied directly.
 */
using System.Xml;

namespace LEGO.DBILib.Internal
{
internal struct LxfmlVersion
{
    public int Major { get; private set; }
    public int Minor { get; private set; }

    public LxfmlVersion(XmlNode lxfmlNode)
    {
        Major = GenericParser.ReadInt(lxfmlNode, "versionMajor");
        Minor = GenericParser.ReadInt(lxfmlNode, "versionMinor");
    }

    public LxfmlVersion(int majorVersion, int minorVersion)
    {
        Major = majorVersion;
        Minor = minorVersion;
    }
}
}

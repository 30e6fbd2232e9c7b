/*
 * Lookup helpers that throw FormatException instead of returning null when a required XML child
 * element or attribute is missing.
 */
using System;
using System.Xml;

namespace LEGO.DBILib.Internal
{
public static class XmlExtensions
{
    public static XmlNode SelectRequiredNode(this XmlNode value, string nodeName)
    {
        // The XmlNode indexer returns the first child element with this name, or null when there
        // is none.
        var rc = value[nodeName];
        if (rc == null)
        {
            throw new FormatException($"Required XML tag not found {nodeName}");
        }

        return rc;
    }

    public static XmlAttribute SelectRequiredAttribute(this XmlAttributeCollection value, string attributeName)
    {
        var rc = value[attributeName];
        if (rc == null)
        {
            throw new FormatException($"Required Attribute not found {attributeName}");
        }

        return rc;
    }
}
}

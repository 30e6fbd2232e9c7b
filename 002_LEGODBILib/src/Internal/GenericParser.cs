using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Xml;

namespace LEGO.DBILib.Internal
{
/// <summary>
/// Reads typed values from XML attributes. Numbers use the invariant culture and lists are
/// comma-separated. A missing attribute gives the type's empty value (null, 0, false, an empty
/// list, -1 for references) unless a reader says otherwise; text that does not parse throws
/// FormatException.
/// </summary>
internal static class GenericParser
{
    public static string ReadString(XmlNode node, string attributeName)
    {
        return node.Attributes[attributeName]?.Value;
    }

    public static int ReadInt(XmlNode node, string attributeName)
    {
        return ReadOptionalInt(node, attributeName) ?? 0;
    }

    public static float ReadFloat(XmlNode node, string attributeName)
    {
        return ReadOptionalFloat(node, attributeName) ?? 0;
    }

    public static bool ReadBoolean(XmlNode node, string attributeName)
    {
        string value = ReadString(node, attributeName);
        return value != null && bool.Parse(value);
    }

    /// <summary>
    /// A missing reference gives -1, the "no reference" value of LoadMap.
    /// </summary>
    public static int ReadReference(XmlNode node, string attributeName)
    {
        return ReadOptionalInt(node, attributeName) ?? -1;
    }

    public static List<int> ReadIntList(XmlNode node, string attributeName)
    {
        return ReadEntries(node, attributeName, fields => int.Parse(fields[0], CultureInfo.InvariantCulture));
    }

    public static int? ReadOptionalInt(XmlNode node, string attributeName)
    {
        string value = ReadString(node, attributeName);
        return value == null ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
    }

    public static float? ReadOptionalFloat(XmlNode node, string attributeName)
    {
        string value = ReadString(node, attributeName);
        return value == null ? (float?)null : float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "x,y"; a missing attribute gives Vector2.Zero.
    /// </summary>
    public static Vector2 ReadVector2(XmlNode node, string attributeName)
    {
        var v = ReadFloats(node, attributeName, 2);
        return v == null ? Vector2.Zero : new Vector2(v[0], v[1]);
    }

    /// <summary>
    /// "x,y,z"; a missing attribute gives Vector3.Zero.
    /// </summary>
    public static Vector3 ReadVector3(XmlNode node, string attributeName)
    {
        var v = ReadFloats(node, attributeName, 3);
        return v == null ? Vector3.Zero : new Vector3(v[0], v[1], v[2]);
    }

    /// <summary>
    /// "minX,minY,minZ,maxX,maxY,maxZ"; a missing attribute gives the default Box.
    /// </summary>
    public static Box ReadBox(XmlNode node, string attributeName)
    {
        var v = ReadFloats(node, attributeName, 6);
        return v == null ? new Box() : new Box(v[0], v[1], v[2], v[3], v[4], v[5]);
    }

    /// <summary>
    /// Reads "transformation", or "&lt;prefix&gt;Transformation" when a prefix is given, as 12
    /// floats: the 3×3 rotation row by row (row i is the image of axis i, as System.Numerics
    /// matrices hold it) followed by the translation. A missing attribute gives the identity.
    /// </summary>
    public static Transformation ReadTransformation(XmlNode node, string prefix = "")
    {
        var v = ReadFloats(node, prefix == "" ? "transformation" : prefix + "Transformation", 12);
        if (v == null)
            return new Transformation(Vector3.Zero, Quaternion.Identity);

        return new Transformation(new Matrix4x4(
            v[0], v[1], v[2], 0,
            v[3], v[4], v[5], 0,
            v[6], v[7], v[8], 0,
            v[9], v[10], v[11], 1));
    }

    /// <summary>
    /// One surface per comma-separated entry, "colorId" or "colorId:shaderId" with the shader as
    /// its SurfaceDescription.Shader number (0, ShinyPlastic, when left out). "21,26:1" gives
    /// colour 21 shiny plastic and colour 26 matte plastic.
    /// </summary>
    public static List<SurfaceDescription> ReadSurfaceDescriptions(XmlNode node, string attributeName)
    {
        return ReadEntries(node, attributeName, fields => new SurfaceDescription
        {
            ColorId = int.Parse(fields[0], CultureInfo.InvariantCulture),
            ShaderId = fields.Length > 1 ? (SurfaceDescription.Shader)int.Parse(fields[1], CultureInfo.InvariantCulture) : SurfaceDescription.Shader.ShinyPlastic
        });
    }

    /// <summary>
    /// One decoration per comma-separated entry, "imageId:surfaceName" or
    /// "imageId:surfaceName:revision". The image id is also the decoration's Name, the key its
    /// asset is looked up by; sticker images have the form "&lt;sheet&gt;_&lt;number&gt;".
    /// </summary>
    public static List<DecorationDescription> ReadDecorationDescriptions(XmlNode node, string attributeName)
    {
        return ReadEntries(node, attributeName, fields => new DecorationDescription
        {
            ImageId = fields[0],
            Name = fields[0],
            SurfaceName = fields.Length > 1 ? fields[1] : null,
            Revision = fields.Length > 2 ? fields[2] : null
        });
    }

    /// <summary>
    /// "rigid", "flex" or "sticker" (any case); a missing attribute gives Rigid.
    /// </summary>
    public static Part.Type ReadPartType(XmlNode node, string attributeName)
    {
        string value = ReadString(node, attributeName);
        return value == null ? Part.Type.Rigid : ParseEnum<Part.Type>(value);
    }

    /// <summary>
    /// Null when the attribute is missing, so the caller's default applies.
    /// </summary>
    public static BICamera.Type? ReadBICameraType(XmlNode node, string attributeName)
    {
        string value = ReadString(node, attributeName);
        return value == null ? (BICamera.Type?)null : ParseEnum<BICamera.Type>(value);
    }

    /// <summary>
    /// Reads "orientationPivot", "orientationRotation" (Euler degrees) and
    /// "orientationTranslation", each "x,y,z" and zero when missing. A view's orientation is
    /// optional: when the view node has none of the three, null is returned and the view takes
    /// its sub-build's orientation.
    /// </summary>
    public static BIOrientation ReadBIOrientation(XmlNode node, bool isStep)
    {
        if (isStep && ReadString(node, "orientationPivot") == null && ReadString(node, "orientationRotation") == null && ReadString(node, "orientationTranslation") == null)
            return null;

        return new BIOrientation
        {
            Pivot = ReadVector3(node, "orientationPivot"),
            Rotation = ReadVector3(node, "orientationRotation"),
            Translation = ReadVector3(node, "orientationTranslation")
        };
    }

    /// <summary>
    /// Matches the enum member name in any case; an unknown name throws.
    /// </summary>
    public static T ParseEnum<T>(string value) where T : struct
    {
        if (!Enum.TryParse(value, true, out T result) || !Enum.IsDefined(typeof(T), result))
            throw new FormatException($"Invalid {typeof(T).Name} value {value}");

        return result;
    }

    private static float[] ReadFloats(XmlNode node, string attributeName, int count)
    {
        var values = ReadEntries(node, attributeName, fields => float.Parse(fields[0], CultureInfo.InvariantCulture));
        if (values.Count == 0)
            return null;
        if (values.Count != count)
            throw new FormatException($"Attribute {attributeName} needs {count} values: {ReadString(node, attributeName)}");

        return values.ToArray();
    }

    private static List<T> ReadEntries<T>(XmlNode node, string attributeName, Func<string[], T> read)
    {
        string value = ReadString(node, attributeName);
        if (string.IsNullOrWhiteSpace(value))
            return new List<T>();

        return value.Split(',').Select(entry => read(entry.Trim().Split(':'))).ToList();
    }
}
}

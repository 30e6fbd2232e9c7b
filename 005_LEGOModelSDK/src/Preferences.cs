/*
 * Holds an XmlDocument built from an XML string and reads preference values by XPath under the
 * document's last top-level node, returning them as a string, number, vector or comma-split array.
 * A missing node gives an empty string or null, and the numeric getters fall back to zero with a
 * warning.
 */
#region

using System.Xml;
using UnityEngine;

#endregion

namespace LEGO.ModelSDK
{
    public class Preferences
    {
        private XmlDocument preferencesDocument;

        public Preferences(string xml)
        {
            preferencesDocument = xml.GetXmlDocument();
        }

        // ReSharper disable once UnusedMember.Global
        public float GetPrefAsFloat(string preferencesPath)
        {
            // A missing node yields an empty string, which fails to parse, so the warning covers
            // both a missing path and an unparsable value. float.TryParse uses the current
            // culture.
            if (float.TryParse(GetPrefAsString(preferencesPath), out float parseResult))
            {
                return parseResult;
            }

            DisplayPrefWarning(preferencesPath);

            return 0f;
        }

        public int GetPrefAsInt(string preferencesPath)
        {
            if (int.TryParse(GetPrefAsString(preferencesPath), out int parseResult))
            {
                return parseResult;
            }

            DisplayPrefWarning(preferencesPath);

            return 0;
        }

        public Vector3 GetPrefAsVector3(string preferencesPath)
        {
            // A missing path passes an empty string to Utils.ReadVector3.
            return Utils.ReadVector3(GetPrefAsString(preferencesPath));
        }

        public string GetPrefAsString(string preferencesPath)
        {
            // LastChild is normally the root element, since an XML declaration comes before it, so
            // paths resolve under the root.
            XmlNode rslt = preferencesDocument.LastChild.SelectSingleNode(preferencesPath);
            if (rslt != null)
            {
                return rslt.InnerText;
            }

            return "";
        }

        public string[] GetPrefAsStringArr(string preferencesPath)
        {
            XmlNode rslt = preferencesDocument.LastChild.SelectSingleNode(preferencesPath);
            if (rslt != null)
            {
                string val = rslt.InnerText;
                // Split keeps whitespace and empty entries. For example, "a, b," gives "a", " b"
                // and "".
                return val.Split(',');
            }

            return null;
        }

        private void DisplayPrefWarning(string val)
        {
            LEGOLogger.LogWarning("Couldn't find pref at '{0}'", new string[] {val});
        }
    }
}

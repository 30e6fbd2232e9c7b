/*
 * Builds a building instruction or model from an LXFML XmlNode, each returned with its
 * LxfmlVersion.
 */
using System.Xml;

namespace LEGO.DBILib.Internal.Loader
{
    internal interface ILoader
    {
        (BuildingInstruction instruction, LxfmlVersion version) CreateBuildingInstruction(XmlNode lxfml);
        (Model model, LxfmlVersion version) CreateModel(XmlNode lxfml);
    }
}

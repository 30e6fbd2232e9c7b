/*
 * Declares a contract exposing one read-only Part to implementers.
 */
namespace LEGO.DBILib
{
    public interface IPartDeformation
    {
        Part Part
        {
            get;
        }
    }
}

using UnityEngine;

/// <summary>
/// A custom attribute that defines a dropdown list of strings in the Unity editor
/// </summary>
public class StringInList : PropertyAttribute
{
    /// <summary>
    /// An override for a list of strings that may be public members in an object
    /// </summary>
    public StringInList(params string[] list)
    {
        List = list;
    }

    /// <summary>
    /// Method to pass to the property drawer that defines how strings are passed and returned through it.
    /// </summary>
    public delegate string[] GetStringList();

    /// <summary>
    /// Creates a new string in list.
    /// </summary>
    public StringInList(System.Type type, string methodName)
    {
        // Only public methods are found, and the method is invoked with no instance, so it must be
        // static and take no parameters.
        var method = type.GetMethod(methodName);
        if (method != null)
        {
            // If the method does not return a string array, List ends up null rather than
            // throwing.
            List = method.Invoke(null, null) as string[];
            return;
        }
        // On a missing method List stays null, so the drawer must cope with a null list.
        Debug.LogError("NO SUCH METHOD " + methodName + " FOR " + type);
    }

    /// <summary>
    /// The list of strings that the editor will use, and display in a custom properly drawer of this type.
    /// </summary>
    public string[] List { get; private set; }
}

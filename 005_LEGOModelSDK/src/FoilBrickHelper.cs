/*
 * Keeps a scene-wide list of foil brick components. Each FoilBrickHelper adds itself to
 * FoilBrickManager when it awakes and removes itself when destroyed, and the manager is created as
 * a new GameObject the first time Instance is read.
 */
using UnityEngine;
using System.Collections.Generic;

public class FoilBrickHelper : MonoBehaviour
{
    public Renderer shell;
    public Renderer backShell;
    public Renderer front;
    public Renderer back;

    private void Awake() 
    {
        // Reading Instance here creates the manager when no live one exists.
        FoilBrickManager.Instance.Register(this);
    }

    private void OnDestroy()
    {
        FoilBrickManager.Unregister(this);
    }
}

public class FoilBrickManager : MonoBehaviour
{
    private static FoilBrickManager _instance;
    public static FoilBrickManager Instance 
    {
        get
        {
            //Create the object with this Singleton
            if (_instance == null)
            {
                GameObject singletonObject = new GameObject();
                singletonObject.name = "FoilBrickManager";
                // Unity's null check also treats a destroyed manager as null, so a fresh one
                // replaces it.
                _instance = singletonObject.AddComponent<FoilBrickManager>();
            }
            return _instance;
        }
    }

    public List<FoilBrickHelper> foilBrickList;

    public void Register(FoilBrickHelper foilBrickHelper)
    {
        // The list is created lazily; Register does not check for duplicates, and Remove drops
        // only the first match.
        foilBrickList ??= new List<FoilBrickHelper>();
        foilBrickList.Add(foilBrickHelper);
    }

    public static void Unregister(FoilBrickHelper foilBrickHelper)
    {
        // Reads _instance directly, so destroying a helper never creates a manager.
        if (_instance != null && _instance.foilBrickList != null) 
        {
            _instance.foilBrickList.Remove(foilBrickHelper);
        }
    }
}

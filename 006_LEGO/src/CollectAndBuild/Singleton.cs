using UnityEngine;


namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Generic lazy lookup of a single scene component. The first read of instance searches the
    /// scene for an object of type T and caches it. When none exists, it logs an error and returns
    /// null, and later reads search again.
    /// </summary>
    public class Singleton<T>: MonoBehaviour where T : MonoBehaviour
    {
        protected static T _instance;
 
        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));
                    if (_instance == null)
                    {
                        UnityEngine.Debug.LogError(typeof(T) + " instance is is not found in the scene."); 
                    }
                }
 
                return _instance;
            }
        }
    }
}

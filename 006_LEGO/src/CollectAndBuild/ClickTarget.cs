using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Carries an id for the object it sits on; its lifecycle methods are empty.
    /// </summary>
    public class ClickTarget : MonoBehaviour
    {
        public string id;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}

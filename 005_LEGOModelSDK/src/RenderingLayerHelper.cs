/*
 * Each Update forces the GameObject onto currentLayer, which defaults to the first layer seen; a
 * negative currentLayer falls back to that original.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingLayerHelper : MonoBehaviour
	{
	    public int originalLayer = -1;
	    public int currentLayer = -1;
	
	    private void Update()
	    {
		    if (originalLayer < 0)
		    {
			    originalLayer = gameObject.layer;
		    }

		    if (currentLayer < 0)
		    {
			    currentLayer = originalLayer;
		    }

		    if (gameObject.layer != currentLayer)
		    {
			    gameObject.layer = currentLayer;
		    }
		}
	}
}

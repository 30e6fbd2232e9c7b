/*
 * On Awake, turns a list of layer names into masks on the Camera, Light and PhysicsRaycaster of
 * the same GameObject, each only when its flag is set and the component is present. With
 * overrideCurentMask set, the first valid layer replaces each existing mask and later layers are
 * ORed in. Otherwise every layer is added to the current masks.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CullingMaskLayer : MonoBehaviour
{
	public bool overrideCurentMask;
	[Space]
	public List<string> layers;
	public bool maskCamera;
	public bool maskLight;
	public bool maskPhysicsRaycaster;
    
	void Awake()
	{
		Camera camera = null;
		Light light = null;
		PhysicsRaycaster rc = null;
		// This stays true only until the first valid layer is applied. A name that is skipped does
		// not clear it.
		bool firstLayerParsed = overrideCurentMask;

		if (maskCamera)
		{
			camera = gameObject.GetComponent<Camera>();
		}
		if (maskLight)
		{
			light = gameObject.GetComponent<Light>();
		}
		if (maskPhysicsRaycaster)
		{
			rc = gameObject.GetComponent<PhysicsRaycaster>();
		}

		foreach (var layerName in layers)
		{
			int layer = LayerMask.NameToLayer(layerName);
            
			// NameToLayer returns -1 for an unknown name, which is logged and skipped.
			if (layer == -1)
			{
				Debug.LogError("Missing layer named: " + layerName);
				continue;
			}
            
			if (camera != null)
			{
				if (firstLayerParsed)
				{
					// Layer 8, for example, gives a mask of 1 << 8 = 256.
					camera.cullingMask = 1 << layer;
				}
				else
				{
					camera.cullingMask |= 1 << layer;
				}
			}
			if (light != null)
			{
				if (firstLayerParsed)
				{
					light.cullingMask = 1 << layer;
				}
				else
				{
					light.cullingMask |= 1 << layer;
				}
			}
			if (rc != null)
			{
				if (firstLayerParsed)
				{
					rc.eventMask = 1 << layer;
				}
				else
				{
					rc.eventMask |= 1 << layer;
				}
			}

			firstLayerParsed = false;
		}
	}
}

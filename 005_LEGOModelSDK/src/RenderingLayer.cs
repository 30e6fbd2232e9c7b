/*
 * Named rendering layer whose mask is resolved lazily. Every instance registers itself in a static
 * list that ForEachLayer walks. A mask of -1 marks the layer as unresolved, and GetMask asks
 * RenderingManager.PrepareLayers to fill it in on first use.
 */
using System.Collections.Generic;

namespace LEGO.ModelSDK
{
	public class RenderingLayer
	{
		static List<RenderingLayer> _layerList = new List<RenderingLayer>();
		
		public string name;
		public int mask;

		public RenderingLayer(string newName)
		{
			name = newName;
			mask = -1;
			_layerList.Add(this);
		}

		public int GetMask()
		{
			if (mask < 0)
			{
				RenderingManager.PrepareLayers();
			}

			return mask;
		}

		~RenderingLayer()
		{
			_layerList.Remove(this);
		}

		public delegate void LayerFunction(RenderingLayer layer);

		public static void ForEachLayer(LayerFunction layerFunction)
		{
			// The count is taken once, so layers created inside the callback are not visited.
			var cnt = _layerList.Count;
			for (var i = 0; i < cnt; i++)
			{
				layerFunction(_layerList[i]);
			}
		}

		public static implicit operator int(RenderingLayer layer)
		{
			return layer.GetMask();
		}

		/// <summary>
		/// Each conversion creates and registers a new instance, so converting the same string
		/// twice adds two list entries.
		/// </summary>
		public static implicit operator RenderingLayer(string name)
		{
			return new RenderingLayer(name);
		}
	}
}

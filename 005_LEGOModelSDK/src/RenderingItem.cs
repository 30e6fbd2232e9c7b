/*
 * Puts a GameObject, and by default all its descendants, on the opaque or transparent rendering
 * layer chosen by itemType. This happens once at Start and again whenever UpdateItemType is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingItem : MonoBehaviour
	{
		public bool updateChildren = true;
		public enum ItemType {opaque = 0, transparent = 1};
		public ItemType itemType;

		void Start()
		{
			UpdateItemType();
		}
        
		public void UpdateItemType()
		{
			// Layer 0 is the fallback if itemType holds neither enum value.
			int layer = 0;
			switch (itemType)
			{
				case ItemType.opaque:
					layer = (int) RenderingManager.OPAQUE_LAYER;
					break;
				case ItemType.transparent:
					layer = (int) RenderingManager.TRANSPARENT_LAYER;
					break;
			}

			gameObject.layer = layer;

			if (!updateChildren)
			{
				return;
			}

			// A breadth-first walk over every descendant, not just direct children, using a queue
			// instead of recursion.
			var queue = new Queue<Transform>();
			queue.Enqueue(transform);

			while (queue.Count > 0)
			{
				var t = queue.Dequeue();
				var cnt = t.childCount;
				for (var i = 0; i < cnt; i++)
				{
					var child = t.GetChild(i);
					child.gameObject.layer = layer;
					queue.Enqueue(child);
				}
			}
		}
	}
}

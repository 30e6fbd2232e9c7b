/*
 * Assigns Unity layer indices to rendering-layer names. Init creates the storage and AddLayer
 * queues names. PrepareLayers gives each name either the index of the project layer that already
 * bears it or the lowest slot not claimed by a requested name. GetLayer and GetSupportedLayers
 * then read the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingLayers
	{
		private List<string> _names;

		private readonly int MAX_LAYERS = 32;
		private string [] _layers;
		private Dictionary<string, int> _layerData;

		public void Init()
		{
			_names = new List<string>();
			_layers = new string[MAX_LAYERS];
			_layerData = new Dictionary<string, int>();
		}
		
		public void AddLayer(string name)
		{
			_names.Add(name);
		}

		public void PrepareLayers()
		{
			Dictionary<string, int> _layersOriginal = new Dictionary<string, int>();
			// Only names requested through AddLayer fill _layers, so a slot counts as free when no
			// requested name holds it, even if the project names that layer.
			for (var i = 0; i < MAX_LAYERS; i++)
			{
				_layers[i] = "";
				var s = LayerMask.LayerToName(i);
				if (!string.IsNullOrEmpty(s))
				{
					_layersOriginal.Add(s, i);
				}
			}

			var cnt = _names.Count;
			for (var i = 0; i < cnt; i++)
			{
				int val = -1;
				if (_layersOriginal.TryGetValue(_names[i], out val))
				{
					_layers[val] = _names[i];
					// A name added twice that already exists in the project keeps the same
					// index.
					_layerData[_names[i]] = val;
					_names[i] = ""; // Mark as prepared
				}
			}

			// Example: name A matches project layer 9 and name B matches none. A keeps 9 and B
			// takes slot 0, the lowest slot not holding a requested name. A name already in
			// _layerData, such as a duplicate, is skipped.
			int next = 0;
			for (var i = 0; i < cnt; i++)
			{
				if (!string.IsNullOrEmpty(_names[i]))
				{
					if (_layerData.ContainsKey(_names[i]))
					{
						continue;
					}

					while (next < MAX_LAYERS && !string.IsNullOrEmpty(_layers[next]))
					{
						next++;
					}

					// On overflow the error is logged, and any remaining names stay without an
					// index.
					if (next >= MAX_LAYERS)
					{
						Debug.LogError("Maximum number of layers exceeded");
						return;
					}

					_layerData.Add(_names[i], next);
					_layers[next++] = _names[i];
				}
			}
		}

		public int GetLayer(string name)
		{
			int result;
			if (!_layerData.TryGetValue(name, out result))
			{
				// Unknown names give 33, one past the valid range of 0 to 31.
				result = MAX_LAYERS + 1;
			}

			return result;
		}

		/// <summary>
		/// Returns 32 labels, one per index: the names mapped to that index joined with a slash, or
		/// --unused_ plus the index when none is mapped.
		/// </summary>
		public string[] GetSupportedLayers()
		{
			var l = new string[MAX_LAYERS];

			for (var i = 0; i < MAX_LAYERS; i++)
			{
				l[i] = "";
			}

			foreach (var kvp in _layerData)
			{
				if(kvp.Value < 0 || kvp.Value >= MAX_LAYERS) continue;
				l[kvp.Value] += (string.IsNullOrEmpty(l[kvp.Value]) ? "" : " / ") + kvp.Key;
			}

			for (var i = 0; i < MAX_LAYERS; i++)
			{
				if (string.IsNullOrEmpty(l[i]))
				{
					l[i] = "--unused_" + i;
				}
			}

			return l;
		}
	}
}

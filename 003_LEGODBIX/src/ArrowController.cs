/*
 * Describes lines and arrows as data and spawns prefab instances to draw them. LineInfo shifts
 * both ends along their tangents by given offsets; ArrowInfo adds tip flags and maps an ArrowColor
 * to a fixed palette. ArrowController creates one prefab instance per info under a single "Arrows"
 * container, hands the info to the instance's BaseConfigureRenderer, and can show, toggle or
 * destroy all instances.
 */
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Empty base type so AddObj can take either a LineInfo or an ArrowInfo.
    /// </summary>
    public class Info
    {}

    public class LineInfo : Info
    {
        public Vector3 start = Vector3.zero;
        public Vector3 end = Vector3.zero;
        public Vector3 startTangent = Vector3.zero;
        public Vector3 endTangent = Vector3.zero;
        public float size = 0.1f;
        public Color color = Color.yellow;
        public LineStyle style;
        public bool DepthAware = false;
        
        public LineInfo(
            Vector3 start, 
            Vector3 end, 
            Vector3 startTangent, 
            Vector3 endTangent, 
            float startOffset, 
            float endOffset, 
            float size, 
            Color color, 
            LineStyle style,
            bool depthAware)
        {
            this.start = start;
            this.end = end;
            this.startTangent = startTangent;
            this.endTangent = endTangent;

            // Each end moves toward its tangent point by its offset, e.g. start (0,0,0), tangent
            // (0,2,0) and offset 0.5 give a start of (0,0.5,0). Vector3.Normalize returns zero for
            // near-zero vectors, so a tangent equal to its point gives no shift.
            Vector3 startDirection = Vector3.Normalize(startTangent - start) * startOffset;
            Vector3 endDirection = Vector3.Normalize(endTangent - end) * endOffset;
            
            this.start += startDirection;
            this.end += endDirection;
            // Tangents move by the same vector as their ends, so the curve keeps its shape.
            this.startTangent += startDirection;
            this.endTangent += endDirection;
            this.color = color;
            this.size = size;
            this.style = style;
            this.DepthAware = depthAware;
        }
    }

    public class ArrowInfo : LineInfo
    {
        private const float LINE_WIDTH = 0.1f;
        
        public bool startTip;
        public bool endTip;

        public ArrowInfo(
            Vector3 start,
            Vector3 end,
            Vector3 startTangent,
            Vector3 endTangent,
            float startOffset,
            float endOffset,
            bool startTip,
            bool endTip,
            ArrowColor arrowColor)
            : base(start, end, startTangent, endTangent, startOffset, endOffset, LINE_WIDTH, Color.yellow, LineStyle.Solid, true)
        {
            this.startTip = startTip;
            this.endTip = endTip;

            // Default keeps the base Color.yellow; values not listed fall back to the palette
            // yellow, which is a different shade.
            switch (arrowColor)
            {
                case ArrowColor.Red:
                {
                    color = new Color32(0xCC, 0x22, 0x29, 255);
                    break;
                }
                case ArrowColor.Green:
                {
                    color = new Color32(0x33, 0xA4, 0x57, 255);
                    break;
                }
                case ArrowColor.LightGreen:
                {
                    color = new Color32(0x9F, 0xC5, 0x4D, 255);
                    break;
                }
                case ArrowColor.Yellow:
                {
                    color = new Color32(0xF2, 0xCA, 0x31, 255);
                    break;
                }
                case ArrowColor.Blue:
                {
                    color = new Color32(0x00, 0xAC, 0xEC, 255);
                    break;
                }
                case ArrowColor.White:
                {
                    color = new Color32(0xFF, 0xFF, 0xFF, 255);
                    break;
                }
                case ArrowColor.Default:
                {
                    break;
                }
                default:
                {
                    color = new Color32(0xF2, 0xCA, 0x31, 255);
                    break;
                }
            }
        }
    }

    public class ArrowController 
    {
        /// <summary>
        /// Every spawned renderer is tracked here so Show and Clear can reach all of them.
        /// </summary>
        private List<BaseConfigureRenderer> _objects = new List<BaseConfigureRenderer>();
        private readonly GameObject _container;

        public ArrowController(GameObject root)
        {
            // A single container under root lets ToggleArrows hide or show every instance at once.
            _container = new GameObject("Arrows");
            _container.transform.SetParent(root.transform);
        }
        
        public void AddArrow(Info info)
        {
            AddObj(info, AssetCache.GetAddResource<GameObject>("Prefabs/Arrow"));
        }
        
        public void AddLine(Info info)
        {
            AddObj(info, AssetCache.GetAddResource<GameObject>("Prefabs/Line"));
        }
        
        private void AddObj(Info info, GameObject prefab)
        {
            GameObject obj = GameObject.Instantiate(prefab);
            obj.transform.SetParent(_container.transform);

            // Only arrows are moved to the arrow render layer; lines keep the layer from their
            // prefab.
            if (info is ArrowInfo)
            {
                obj.layer = (int)RenderingManager.ARROW_LAYER;
            }

            // Both prefabs must carry a BaseConfigureRenderer; it receives the info as its Data.
            BaseConfigureRenderer arrow = obj.GetComponent<BaseConfigureRenderer>();
            arrow.Data = info;
            _objects.Add(arrow);
        }

        public void Show()
        {
            foreach (BaseConfigureRenderer obj in _objects)
            {
                obj.Show();
            }
        }
        
        public void ToggleArrows(bool on)
        {
            // Only the container is toggled, so each instance keeps its own active state.
            _container.SetActive(on);
        }
        
        public void Clear()
        {
            foreach (BaseConfigureRenderer obj in _objects)
            {
                // Unity defers Destroy until the end of the frame, but the list is emptied at
                // once, so later calls no longer see these objects.
                GameObject.Destroy(obj.gameObject);
            }
            _objects.Clear();
        }
    }
}

/*
 * Transform helpers: a RectTransform cast that yields null for a plain Transform, and a
 * breadth-first search that collects components of type T.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class TransformExtensions
    {
        public static RectTransform GetRectTransform(this Transform transform)
        {
            return transform as RectTransform;
        }

        public static List<T> GetAllComponents<T>(this Transform root)
        {
            var componentList = new List<T>();
            var queue = new Queue<Transform>();
            
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();

                // Only the first T on each object is added, even if it has several. The root is
                // included, and results run level by level.
                if (t.GetComponents<T>().Length > 0)
                {
                    T component = t.GetComponent<T>();

                    componentList.Add(component);
                }

                foreach(Transform child in t)
                {
                    queue.Enqueue(child);
                }
            }

            return componentList;
        }
    }
}

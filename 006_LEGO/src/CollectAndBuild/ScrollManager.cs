/*
 * Tracks which registered ScrollItem is current in a vertical scroller driven by a
 * ScrollController. While enabled, it forwards scroll start and arrival to the current item and
 * raises OnProductSelected with a clicked ClickTarget's id. At the end of a drag it picks a new
 * index and scrolls to that item. Every index change is clamped to the list and reported through
 * OnIndexSet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class ScrollManager : MonoBehaviour
    {
        public delegate void IndexSetHandler(int index);

        public event Action<string> OnProductSelected;
        public event IndexSetHandler OnIndexSet;

        List<ScrollItem> targets;

        public float minDrag = 10f;


        public ScrollController controller;
        int currentIndex;

        public void Awake()
        {
            targets = new List<ScrollItem>();
        }

        public void OnEnable()
        {
            // Enabling replaces the list, so items added before this point are dropped and must
            // register again.
            targets = new List<ScrollItem>();
            controller.OnScrollingStarted += Controller_OnScrollingStarted;
            controller.OnScrollingFinished += Controller_OnScrollingFinished;
            controller.OnArrived += Controller_OnArrived;
            controller.OnClicked += Controller_OnClicked;
        }

        void OnDisable()
        {
            controller.OnScrollingStarted -= Controller_OnScrollingStarted;
            controller.OnScrollingFinished -= Controller_OnScrollingFinished;
            controller.OnArrived -= Controller_OnArrived;
            controller.OnClicked -= Controller_OnClicked;
        }

        public void SetIndex(int index)
        {
            SetCurrentIndex(index);
            controller.scrollRect.normalizedPosition = Vector2.zero;
            // SetIndex needs at least one registered target.
            controller.SetToChild(targets[currentIndex].rectTransform, false);
        }

        public int GetIndex()
        {
            return currentIndex;
        }

        void Start()
        {
        }

        public void AddTarget(ScrollItem target)
        {
            targets.Add(target);
        }

        public void RemoveTarget(ScrollItem target)
        {
            targets.Remove(target);
        }

        void SetCurrentIndex(int index)
        {
            currentIndex = index;
            // Clamped to a valid index, e.g. 7 with 5 targets becomes 4, and -2 becomes 0.
            currentIndex = Mathf.Clamp(currentIndex, 0, targets.Count - 1);

            if (OnIndexSet != null)
            {
                OnIndexSet(currentIndex);
            }
        }

        void Controller_OnArrived()
        {
            if (targets.Count > 0)
            {
                targets[currentIndex].OnScrollArrived();
            }
        }

        void Controller_OnClicked(GameObject gameObject)
        {
            Debug.Log("rectTransform:" + gameObject.name);
            ClickTarget clickTarget = gameObject.GetComponent<ClickTarget>();
            if (clickTarget && OnProductSelected != null)
                OnProductSelected(clickTarget.id);
        }

        void Controller_OnScrollingStarted()
        {
            if (targets.Count > 0)
            {
                targets[currentIndex].OnScrollStarted();
            }
        }

        void Controller_OnScrollingFinished(Vector2 delta)
        {
            if (targets.Count > 0)
            {
                int index = currentIndex;
                // Drags no longer than minDrag snap back to the current item.
                if (Mathf.Abs(delta.y) > minDrag)
                {
                    GetSnapTargetChildBasedOnDelta(targets, delta, out index);
                    // The choice is then moved one step past the second-last item in the drag's
                    // direction. With 5 targets, index 3 becomes 4 for a positive delta.y and 2
                    // for a negative one.
                    if (delta.y > 0 && index == targets.Count - 2)
                        index++;
                    else if (delta.y < 0 && index == targets.Count - 2)
                        index--;
                }

                SetCurrentIndex(index);
                controller.ScrollToChild(targets[currentIndex].rectTransform, false);
            }
        }

        public RectTransform GetSnapTargetChildBasedOnDelta(List<ScrollItem> targets, Vector2 delta, out int index)
        {
            List<TargetVO> indexList = new List<TargetVO>();

            for (int i = 0; i < targets.Count; i++)
            {
                RectTransform rectTransform = targets[i].rectTransform;
                // Items are ranked by the controller's distance from the top, nearest first.
                float distance = controller.GetDistanceFromTop(rectTransform);

                indexList.Add(new TargetVO(targets[i], i, distance));
            }

            indexList.Sort((TargetVO a, TargetVO b) => {
                return a.distance.CompareTo(b.distance);
            });

            string indexString = "";
            for (int i = 0; i < indexList.Count; i++)
            {
                indexString += string.Format("[{0}]@{1}     ", indexList[i].index, indexList[i].distance);
            }
            Debug.Log("<color=red>INDEX</color>: " + indexString);

            int correctionFactor = 0;

            Debug.Log(string.Format("currentIndex {0}", currentIndex));


            // True only when the nearest item is already the current one.
            bool touchingADifferentNeighbour = Math.Abs(indexList[0].index - currentIndex) <= 0;

            // The caller has already required |delta.y| > minDrag, so the first test means a
            // negative drag and steps back one, and the second means a positive drag and steps
            // forward. E.g. current 2, nearest 2 and delta.y 30 give 3.
            if (delta.y < minDrag & touchingADifferentNeighbour)
            {
                correctionFactor = -1;
            }
            else if (delta.y > minDrag & touchingADifferentNeighbour)
            {
                correctionFactor = 1;
            }

            // Clamping keeps the step inside the list, e.g. nearest 0 with correction -1 stays 0.
            int returnIndex = Mathf.Clamp(indexList[0].index + correctionFactor, 0, targets.Count - 1);
            index = returnIndex;
            return targets[returnIndex].rectTransform;
        }
        
    }

}

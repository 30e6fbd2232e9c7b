/*
 * An on-screen debug console. Log writes colored lines into a scroll view and reuses the oldest
 * line once the capacity is reached, while a separate permanent panel holds labels that can be
 * added or rewritten by index. Update adds one frame sample to accum and frames each frame. Awake
 * must run before Log, because it caches the scroll content transform that Log counts children on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
    public class DebugUI : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI currentChronoStep;
        [SerializeField] protected TextMeshProUGUI fpsCounter;
        [SerializeField] protected TextMeshProUGUI graphicsTier;
        [SerializeField] protected TextMeshProUGUI currentStep;
        [SerializeField] protected TextMeshProUGUI memoryCounter;
        [SerializeField] protected TextMeshProUGUI vertexCounter;
        [SerializeField] protected TextMeshProUGUI trisCounter;
        [SerializeField] protected TextMeshProUGUI completionCounter;
        [SerializeField] protected ScrollRect scrollRect;
        [SerializeField] protected Button toggleLogs;
        [SerializeField] protected Button clearLogs;
        [SerializeField] protected TextMeshProUGUI textPrefab;
        [SerializeField] protected float updateInterval = 0.25f;
        /// <summary>
        /// Maximum number of log lines. Once 150 exist, each new message reuses the oldest line
        /// instead of creating one.
        /// </summary>
        [SerializeField] private int textCapacity = 150;
        protected float accum = 0f;
        protected int frames = 0;

        [SerializeField] protected Transform permanentPanel;
        [SerializeField] protected TextMeshProUGUI permaPanelLabel;

        public static DebugUI Instance { get; set; }

        private Transform _textParentTransform;

        protected List<TextMeshProUGUI> permaPanelItems;
        public enum LogLevel
        {
            Info,
            Debug,
            Warning,
            Error
        }

        protected virtual void Awake()
        {
            _textParentTransform = scrollRect.content.transform;
        }

        void Update()
        {
            // Adds the frame rate of this frame, scaled by timeScale. A 0.02 s frame at timeScale
            // 1 adds 50, so accum / frames is the average over the sampled frames.
            accum += (Time.timeScale / Time.deltaTime);
            frames++;
        }

        public void Log(string message, LogLevel logLevel = LogLevel.Info)
        {
            // Messages sent while the component is disabled are dropped.
            if (!enabled)
            {
                return;
            }

            TextMeshProUGUI text;

            if (_textParentTransform.childCount < textCapacity)
            {
                text = Instantiate(textPrefab);
                text.transform.SetParent(scrollRect.content.transform, true);
                text.transform.localScale = Vector3.one;
            }
            else
            {
                // The first child is the oldest line, and moving it to the last sibling makes it
                // the newest, so the count stays at textCapacity.
                text = _textParentTransform.GetChild(0).GetComponent<TextMeshProUGUI>();
                text.transform.SetAsLastSibling();
            }

            text.text = message;

            switch (logLevel)
            {
                case LogLevel.Info:
                    text.color = Color.black;
                    break;
                case LogLevel.Debug:
                    text.color = Color.blue;
                    break;
                case LogLevel.Warning:
                    text.color = Color.magenta;
                    break;
                case LogLevel.Error:
                    text.color = Color.red;
                    break;
            }

            // Layout is rebuilt first so the content height includes the new line, and position 0
            // then scrolls to the bottom.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 0f;
        }

        protected void ClearLogs()
        {
            // Destroy is deferred to the end of the frame, so Log's childCount check still counts
            // these lines until then.
            foreach (Transform t in scrollRect.content.transform)
            {
                Destroy(t.gameObject);
            }
        }

        public void SetPermaPanelItem(string txt, int index = -1)
        {
            permanentPanel.gameObject.SetActive(true);

            // A negative index appends a copy of permaPanelLabel, and an index in range rewrites
            // that label. A larger index also appends, so with two items, index 5 becomes item 2.
            if (index < 0)
            {
                TextMeshProUGUI t = Instantiate(permaPanelLabel);
                t.transform.SetParent(permanentPanel, false);
                t.transform.SetAsLastSibling();
                t.gameObject.SetActive(true);
                t.text = txt;
                permaPanelItems.Add(t);
                return;
            }

            if (index < permaPanelItems.Count)
            {
                permaPanelItems[index].text = txt;
                return;
            }

            SetPermaPanelItem(txt);
        }
    }
}

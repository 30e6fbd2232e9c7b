/*
 * Lays out the loose-brick panel with tablet or phone anchors and fades it out once the linked
 * BrickBag starts exploding. The bag is resolved from brickBagLink on first enable. Each enable
 * subscribes to ExplodeBagStartedEvent and restores full opacity, and each disable unsubscribes,
 * so the fade can run again after re-enabling.
 */
using System.Collections;
using LEGO.DBIX;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class LooseBrickPanelController : MonoBehaviour
    {
        [SerializeField] private AnimationCurve fadeAnimationCurve;
        [SerializeField] private float fadeAnimationTime = 0.7f;

        [Header("Tablet settings")]
        [SerializeField] private Vector2 looseBrickAreaTabletMin = Vector2.zero;
        [SerializeField] private Vector2 looseBrickAreaTabletMax = Vector2.zero;

        [Header("Phone settings")]
        [SerializeField] private Vector2 looseBrickAreaPhoneMin = Vector2.zero;
        [SerializeField] private Vector2 looseBrickAreaPhoneMax = Vector2.zero;
        [SerializeField] private GameObjectLink brickBagLink;

        private BrickBag _brickBag;

        private CanvasGroup _canvasGroup;
        private RectTransform _rectTransform;


        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _rectTransform = GetComponent<RectTransform>();

            // Anchors are fractions of the parent rectangle; each device type gets its own min/max
            // pair set in the inspector.
            if (Utils.IsTablet())
            {
                _rectTransform.anchorMin = looseBrickAreaTabletMin;
                _rectTransform.anchorMax = looseBrickAreaTabletMax;
            }
            else
            {
                _rectTransform.anchorMin = looseBrickAreaPhoneMin;
                _rectTransform.anchorMax = looseBrickAreaPhoneMax;
            }
        }

        private void OnEnable()
        {
            // Resolved lazily on enable rather than in Awake; the linked object must carry a
            // BrickBag by the first enable.
            if (!_brickBag)
            {
                _brickBag = brickBagLink.gameObject.GetComponent<BrickBag>();
            }

            _brickBag.ExplodeBagStartedEvent += OnExplodeBagStartedEvent;
            _canvasGroup.alpha = 1;
        }

        private void OnDisable()
        {
            if (_brickBag)
            {
                _brickBag.ExplodeBagStartedEvent -= OnExplodeBagStartedEvent;
            }
        }

        private void OnExplodeBagStartedEvent()
        {
            StartCoroutine(FadePanel());
        }

        private IEnumerator FadePanel()
        {
            // Alpha follows fadeAnimationCurve over fadeAnimationTime seconds, 0.7 by default; the
            // curve alone decides how transparent the panel ends up.
            for (float timer = 0f; timer < fadeAnimationTime; timer += Time.deltaTime)
            {
                var currentAnimationTime = Utils.Remap(timer, 0, fadeAnimationTime, 0, 1f);
                _canvasGroup.alpha = fadeAnimationCurve.Evaluate(currentAnimationTime);
                yield return null;
            }
        }
    }
}

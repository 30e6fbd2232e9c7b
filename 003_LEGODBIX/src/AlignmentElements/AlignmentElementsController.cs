using System.Collections.Generic;
using LEGO.DBILib;
using UnityEngine;

namespace LEGO.DBIX.AlignmentElements
{
    /// <summary>
    /// Keeps the alignment markers of the EOP view, the unit the rulers measure in, and the
    /// measuring panel a marker opens.
    /// </summary>
    public class AlignmentElementsController : MonoBehaviour
    {
        public static AlignmentElementsController Instance { get; private set; }

        [SerializeField] private AlignmentLayoutElement layoutElement = null;
        [SerializeField] private AlignmentIndicatorsAnimationController indicatorsAnimationController = null;

        public AlignmentLayoutElement.MetricUnits CurrentMetricUnits { get; set; } = AlignmentLayoutElement.MetricUnits.Centimeters;

        private readonly List<AlignmentElementsButton> _alignmentIndicators = new List<AlignmentElementsButton>();

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// True when the parts list names other parts of the same kind as this one.
        /// </summary>
        public bool HasAlignmentConflictingBricks(Brick brick)
        {
            var model = DbixApplication.Instance.AlignmentElements;
            var bricks = model?.GetAlignmentConflictingBricks(DbixApplication.Instance.SkuDraft.SkuId, brick);
            return bricks != null && bricks.Count > 0;
        }

        public void Register(AlignmentElementsButton button)
        {
            // The EOP manager exists once a marker does, so the first marker hooks the close event.
            if (_alignmentIndicators.Count == 0)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += EopSmallCallback;
            }

            _alignmentIndicators.Add(button);
            button.RemoveAllListeners();
            button.AddListener(() => Open(button));
            if (indicatorsAnimationController != null)
            {
                indicatorsAnimationController.UpdateIndicatorsList(_alignmentIndicators);
            }
        }

        public void Unregister(AlignmentElementsButton button)
        {
            _alignmentIndicators.Remove(button);
            button.RemoveAllListeners();
            if (_alignmentIndicators.Count == 0 && DbixApplication.Instance.DbixUI && DbixApplication.Instance.DbixUI.EopManager)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EopSmallCallback;
            }
        }

        private void Open(AlignmentElementsButton button)
        {
            var alignmentBrick = DbixApplication.Instance.AlignmentElements.GetAlignmentConflictBrick(button.EopBrick.SceneBrick.Brick);
            layoutElement.gameObject.SetActive(true);
            layoutElement.SetLegoLength(alignmentBrick.LegoBrickLength.ToString());
            layoutElement.SetupRuler(alignmentBrick.LegoBrickLength);
            StartCoroutine(layoutElement.ShowAlignmentElements());
        }

        /// <summary>
        /// Closing the fullscreen EOP closes the panel and tells the player that the markers are
        /// closing.
        /// </summary>
        private void EopSmallCallback()
        {
            StopAllCoroutines();
            if (layoutElement != null)
            {
                layoutElement.gameObject.SetActive(false);
            }
            DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP);
        }
    }
}

/*
 * Makes a GridLayoutGroup fill the canvas width with a fixed number of columns. It copies the
 * configured padding and spacing into the grid, then derives each cell's width from the width left
 * over and its height from the height-to-width ratio. It runs in edit mode too and reapplies on
 * Start and on every enable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(GridLayoutGroup))]
    [ExecuteInEditMode]
    public class GridLayoutCellSizeSetter : MonoBehaviour
    {
        public int elementsPerColumn = 3;

        public float elementHeightToWidthRatio = 1f;

        GridLayoutGroup grid;
        Canvas canvas;
        RectTransform canvasRectTransform;

        public RectOffset padding;
        public Vector2 spacing;

        void Awake()
        {
            grid = GetComponent<GridLayoutGroup>();
            canvas = GetComponentInParent<Canvas>();
            canvasRectTransform = canvas.GetComponent<RectTransform>();
        }

        void Start()
        {
            Apply();
        }

        public void Apply()
        {
            grid.spacing = spacing;
            grid.padding = padding;
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = elementsPerColumn;
            // The width left for cells is the canvas width minus the left and right padding and
            // the gaps between columns. For example, canvas 1080, padding 20 + 20, spacing 10 and
            // 3 columns leave 1080 - 60 = 1020, so each cell is 340 wide.
            float offset = grid.padding.left + grid.padding.right + (elementsPerColumn - 1) * grid.spacing.x;
            var totalSpace = (canvasRectTransform.rect.width - offset);
            var size = totalSpace / elementsPerColumn;
            grid.cellSize = new Vector2(size, size * elementHeightToWidthRatio);
        }

        void OnEnable()
        {
            Apply();
        }
    }
}

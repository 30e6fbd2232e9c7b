/*
 * Lays UI children out in a grid. The row and column counts come from the fit type, and the cell
 * size comes from the parent rect minus spacing and padding. Each child is placed by its index in
 * row-major order, starting at the top-left. All of this happens while horizontal layout input is
 * calculated; the vertical and set-layout overrides do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    namespace UI
    {
        public class FlexibleLayoutGroup : LayoutGroup
        {
            [SerializeField] private FitType fitType;
            [SerializeField] private Vector2 spacing;
            [SerializeField] private Vector2 cellSize;

            [SerializeField] private int rows;
            [SerializeField] private int columns;

            /// <summary>
            /// Square-grid fit types set these flags, and nothing here clears them. Cell size
            /// therefore keeps being derived even after the fit type switches to a fixed one.
            /// </summary>
            private bool _fitX;
            private bool _fitY;

            public override void CalculateLayoutInputVertical() { }

            public override void CalculateLayoutInputHorizontal()
            {
                base.CalculateLayoutInputHorizontal();
                // Starts from a square grid. For example, 5 children give a square root of about
                // 2.24, so 3 rows and 3 columns; Width and Height then recompute one side below.
                if (fitType == FitType.Width || fitType == FitType.Height || fitType == FitType.Uniform)
                {
                    _fitX = true;
                    _fitY = true;
                    float sqrt = Mathf.Sqrt(rectChildren.Count);
                    rows = Mathf.CeilToInt(sqrt);
                    columns = Mathf.CeilToInt(sqrt);
                }

                if (fitType == FitType.Width || fitType == FitType.FixedColumns)
                {
                    // For example, 7 children in 3 columns need 3 rows. Columns must be above zero
                    // for this division and for the index math below.
                    rows = Mathf.CeilToInt(rectChildren.Count / (float)columns);
                }

                if (fitType == FitType.Height || fitType == FitType.FixedRows)
                {
                    // Rows must be above zero here, for the same reason as columns above.
                    columns = Mathf.CeilToInt(rectChildren.Count / (float)rows);
                }

                var parentWidth = rectTransform.rect.width;
                var parentHeight = rectTransform.rect.height;

                var padding = base.padding;

                // Spacing is subtracted as (columns-1)×spacing/columns. For example, width 300,
                // 3 columns, spacing 10 and no padding gives 100 - 6.67 ≈ 93.3 per cell.
                var cellWidth = parentWidth / (float)columns - (spacing.x / columns * (columns - 1)) - padding.left / (float)columns - padding.right / (float)columns;
                var cellHeight = parentHeight / (float)rows - (spacing.y / rows * (rows - 1)) - (padding.top / (float)rows) - (padding.bottom / (float)rows);

                cellSize.x = _fitX ? cellWidth : cellSize.x;
                cellSize.y = _fitY ? cellHeight : cellSize.y;

                for (var i = 0; i < rectChildren.Count; i++)
                {
                    // Row-major placement: with 3 columns, index 4 lands in row 1, column 1.
                    var rowCount = i / columns;

                    var columnCount = i % columns;

                    var item = rectChildren[i];

                    // Each offset adds one cell and one spacing for every earlier cell on the
                    // axis, plus the leading padding.
                    var xPos = (cellSize.x * columnCount) + (spacing.x * columnCount) + padding.left;
                    var yPos = (cellSize.y * rowCount) + (spacing.y * rowCount) + padding.top;

                    SetChildAlongAxis(item, 0, xPos, cellSize.x);
                    SetChildAlongAxis(item, 1, yPos, cellSize.y);
                }
            }

            public override void SetLayoutHorizontal()
            {
            }

            public override void SetLayoutVertical()
            {
            }

            public enum FitType
            {
                Uniform,
                Width,
                Height,
                FixedRows,
                FixedColumns
            }
        }
    }
}

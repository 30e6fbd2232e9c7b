/*
 * Lays out several EopBricks as one group and tracks their combined bounds. Initialize first
 * initializes each brick. It then places the bricks side by side or in two-row columns, depending
 * on the first brick's shape as seen at the camera angle. Finally it computes the bounds that
 * enclose all of them. SetPosition moves every brick so that the cached combined centre lands on a
 * given point. It does not refresh that cache.
 */
using System.Collections.Generic;
using UnityEngine;
using Bounds = UnityEngine.Bounds;
using Vector3 = UnityEngine.Vector3;

namespace LEGO.DBIX.UI.EOP
{
    public class EopBrickGroup
    {
        /// <summary>
        /// The same list instance given to the constructor, so the caller's later changes are
        /// visible here.
        /// </summary>
        public List<EopBrick> Bricks { get; }

        public EopBrick Brick => Bricks.Count > 0 ? Bricks[0] : null;

        private Bounds _bounds;
        
        public EopBrickGroup(List<EopBrick> bricks)
        {
            Bricks = bricks;
        }

        public Bounds GetBounds()
        {
            return _bounds;
        }

        /// <summary>
        /// Needs at least one brick, since Bricks[0] is read. Translations are in each brick's own
        /// local axes.
        /// </summary>
        public void Initialize(float cameraAngleSine, float cameraAngleCosine)
        {
            for (var index = 0; index < Bricks.Count; index++)
            {
                EopBrick eopBrick = Bricks[index];
                eopBrick.Initialize();
            }
            
            // Projected depth of the first brick at the camera angle. With x 6, y 1, z 2 at 30
            // degrees: 0.866 + 1 = 1.866, and 6 > 3.73, so the bricks stack vertically.
            float rotatedZSum = Bricks[0].Bounds.size.y * cameraAngleCosine + Bricks[0].Bounds.size.z * cameraAngleSine;
            bool verticalAlignment = Bricks[0].Bounds.size.x > 2 * rotatedZSum;
            float margins = 0.5f;
            
            // For two bricks only the second moves: down and back by the first brick's size, or
            // right by its width, plus the margin.
            if (Bricks.Count == 2)
            {
                //Align them vertically
                if (verticalAlignment)
                {
                    Bricks[1].transform.Translate(0,
                        -(Bricks[0].Bounds.size.y + margins),
                        -(Bricks[0].Bounds.size.z + margins),
                        Space.Self);
                }
                else
                {
                    Bricks[1].transform.Translate(
                        Bricks[0].Bounds.size.x + margins, 0, 0,
                        Space.Self);
                }
            }
            else
            {
                // One or three or more bricks fill columns of two. offsetX picks the row and
                // offsetY the column, so bricks 0 to 3 land at (row 0, col 0), (1, 0), (0, 1), (1,
                // 1). Each brick is offset by its own size.
                var offsetX = 0;
                var offsetY = 0;
                for (int i = 0; i < Bricks.Count; i++)
                {
                    Bricks[i].transform.Translate(
                        ((Bricks[i].Bounds.size.x + margins) * offsetY),
                        -(Bricks[i].Bounds.size.y + margins) * offsetX,
                        -(Bricks[i].Bounds.size.z + margins) * offsetX,
                        Space.Self);

                    offsetX++;

                    if (offsetX == 2)
                    {
                        offsetX = 0;
                        offsetY++;
                    }
                }
            }

            // Collects the bounds after the moves so that the group centre matches the new layout.
            CalculateBounds();
        }

        public void SetColliders(bool enable)
        {
            Bricks.ForEach(eopBrick => eopBrick.EnableCollider(enable));
        }

        public void ResetBricksRotation(float duration)
        {
            Bricks.ForEach(eopBrick => eopBrick.ResetRotation(duration));
        }

        public void CalculateBounds()
        {
            Bricks.ForEach(eopBrick => eopBrick.CalculateBounds());

            // Starts from the first brick and grows to enclose the rest, so an empty list fails
            // here.
            _bounds = Bricks[0].Bounds;
            for (int i = 1; i < Bricks.Count; ++i)
            {
                _bounds.Encapsulate(Bricks[i].Bounds);
            }
        }
        
        public void SetPosition(Vector3 position)
        {
            foreach (EopBrick eopBrick in Bricks)
            {
                Component eopBrickComponent = eopBrick;
                // Each brick keeps its offset from the cached group centre. The cache is not
                // updated afterwards, so call CalculateBounds before moving the group again.
                Vector3 offset = eopBrickComponent.transform.position - _bounds.center;
                eopBrickComponent.transform.position = position + offset;
            }
        }
    }
}

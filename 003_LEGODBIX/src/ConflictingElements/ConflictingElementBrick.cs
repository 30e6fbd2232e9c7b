/*
 * Holds a brick draft, its step index, and a map from conflicting bricks to integers.
 */
namespace LEGO.DBIX.ConflictingElements
{
    using LEGO.DBILib;
    using LEGO.ModelSDK.Model;
    using System.Collections.Generic;

    internal class ConflictingElementBrick
    {
        public int StepIndex;
        public BrickDraft Draft;
        public Dictionary<Brick, int> ConflictingBricks = new Dictionary<Brick, int>();
    }
}

/*
 * Groups an alignment brick with a step index, a brick draft and a map from each conflicting Brick
 * to an integer.
 */
using LEGO.DBILib;
using LEGO.ModelSDK.Model;
using UnityEngine;
using System.Collections.Generic;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentElementBrick
    {
        public int StepIndex;
        public AlignmentBrick AlignmentBrick;
        public BrickDraft Draft;
        public Dictionary<Brick, int> AlignmentConflictingBricks = new Dictionary<Brick, int>();
    }
}

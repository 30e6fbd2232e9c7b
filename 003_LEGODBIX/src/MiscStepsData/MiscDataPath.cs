/*
 * Serializable record that pairs a path id with its list of steps.
 */
using System;
using System.Collections.Generic;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class MiscDataPath
    {
        public string id;
        public List<MiscDataStep> steps;
    }
}

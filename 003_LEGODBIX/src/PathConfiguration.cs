/*
 * Plain data bundle for one path: its draft, brick-to-bag mapping, saved progress, file version
 * and extra step data.
 */
using System;
using System.Collections.Generic;
using LEGO.DBILib;
using LEGO.DBIX.Model;
using LEGO.DBIX.MiscStepsData;

namespace LEGO.DBIX
{
    public class PathConfiguration
    {
        /// <summary>
        /// True when major is at most 5 and minor is below 6: (5,5) gives true and (5,6) gives
        /// false.
        /// </summary>
        public bool IsOldVersion => biLxfmLVersion.Item1 <= 5 && biLxfmLVersion.Item2 < 6;
        public PathDraft pathDraft;
        public Dictionary<Brick, Bag> bagMapping;
        public PathProgress pathProgress;
        public Tuple<int, int> biLxfmLVersion;
        public PayAttentionPath payAttentionPathModel;
        public MiscDataPath miscDataPathModel;
        public List<VisibilityRange> visibilityRange;
        public bool isModular;
    }
}

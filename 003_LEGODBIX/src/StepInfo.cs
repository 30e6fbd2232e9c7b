/*
 * Wraps one model Step in a build path and works out which scene bricks each of its views shows as
 * active, hidden or faded. The constructor copies flags from the Step and, when sub builds are
 * enabled, expands them into SubBuildInfo copies. Setup then resolves the step's own bricks and
 * its sub build and multi build bricks through a PathInfo, and attaches optional misc and
 * pay-attention data by matching the step name. ComputeBrickVisibility must come after Setup and
 * after Index is assigned, because it reads PayAttention, Index and the parent's brick ranges.
 * When pay-attention data exists, it replaces the main view's brick lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using LEGO.DBIX.MiscStepsData;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX
{
    public class StepInfo
    {
        /// <summary>
        /// Stays null for instances made with the parameterless constructor, so every property that
        /// reads the Step or its View fails on such an instance.
        /// </summary>
        private readonly Step _step;

        public MiscStepsData.PayAttentionStep PayAttention { get; set; }
        public MiscStepsData.MiscDataStep MiscData { get; set; }

        public int Index { get; set; }
        public int Bag { get; private set; }

        // View related
        public StepCameraData CameraData => AllViews[_step.View];
        /// <summary>
        /// Built on first read and cached, so bricks added to Bricks or ExtraBricks later are not
        /// reflected in it.
        /// </summary>
        public List<SceneBrick> EopBricks => _eopBricks ?? (_eopBricks = Bricks.Concat(ExtraBricks).ToList());
        /// <summary>
        /// These three read the per-view maps under MainView, so they throw until
        /// ComputeBrickVisibility has filled the maps.
        /// </summary>
        public List<SceneBrick> ActiveBricks => ActiveBricksPerView[MainView];
        public List<SceneBrick> InactiveBricks => InactiveBricksPerView[MainView];
        public List<SceneBrick> GhostableBricks => GhostableBricksPerView[MainView];
        /// <summary>
        /// All scene bricks of the parent sub build, from range 0 to int.MaxValue, cached after the
        /// first read.
        /// </summary>
        public List<SceneBrick> SubBuildBricks => _subBuildBricks ?? (_subBuildBricks = Parent.GetSceneBricks(0, int.MaxValue));

        public List<SceneBrick> Bricks { get; private set; } = new List<SceneBrick>();
        public List<SceneBrick> ExtraBricks { get; private set; } = new List<SceneBrick>();
        public List<SceneBrick> DisabledBricks { get; private set; } = new List<SceneBrick>();

        public List<SceneBrick> BricksInMultiBuilds { get; private set; } = new List<SceneBrick>();
        public List<SceneBrick> BricksInSubBuilds { get; private set; } = new List<SceneBrick>();

        public Dictionary<View, List<SceneBrick>> ActiveBricksPerView { get; private set; } = new Dictionary<View, List<SceneBrick>>();
        public Dictionary<View, List<SceneBrick>> InactiveBricksPerView { get; private set; } = new Dictionary<View, List<SceneBrick>>();
        public Dictionary<View, List<SceneBrick>> GhostableBricksPerView { get; private set; } = new Dictionary<View, List<SceneBrick>>();

        /// <summary>
        /// CameraData looks up the main view here, and GetView and GetCameraData address it by
        /// position in enumeration order.
        /// </summary>
        public Dictionary<View, StepCameraData> AllViews { get; private set; } = new Dictionary<View, StepCameraData>();
        public List<SubBuildInfo> SubBuilds { get; private set; } = new List<SubBuildInfo>();

        public SubBuildInfo Parent { get; private set; }
        public StepAttributes Attributes { get; private set; }

        public View MainView => _step.View;
        public List<ExtraView> ExtraViews => _step.ExtraViews;

        public bool IsMiniBuild { get; private set; }
        /// <summary>
        /// Starts true and holds its real value only after Setup reads it from the Step.
        /// </summary>
        public bool DontShowEop { get; private set; } = true;
        public bool IsFirst => Index == 0;
        public bool IsLast { get; private set; }
        public bool IsNextToLast { get; private set; }

        public bool IsOrthographic => CameraData.orthographic;
        public bool HasAlignmentValidation { get; private set; }
        public bool HasRightVsWrong { get; private set; }
        public bool HasCustomization { get; private set; }
        public bool HasAugmentation => HasAlignmentValidation || HasRightVsWrong;
        public bool HasDontShootInEye { get; private set; }
        public bool HasSticker { get; private set; }
        public bool IsMountingStep => SubBuilds.Count > 0;

        public CameraInfo Camera => _step.View.Camera;
        public Transformation ModelTransformation => _step.View.ModelTransformation;
        
        public List<Explode> Explosions => _step.View.Explosions;
        /// <summary>
        /// The last of the parent's steps in the range 0 to Index - 1; LastOrDefault yields null
        /// when that range is empty.
        /// </summary>
        public StepInfo PreviousSubBuildStep => Parent.GetSteps(0, Index - 1).LastOrDefault();

        public int ChronologicalIndex => _step.ChronologicalIndex;
        public Box InBricksCameraFitting => _step.View.InBricksCameraFitting;
        public Box VisibleElementsCameraFitting => _step.View.VisibleElementsCameraFitting;
        public Box SubBuildElementsCameraFitting => _step.View.SubBuildElementsCameraFitting;
        public Box CameraRangeFitting => _step.View.CameraRangeFitting;

        public string Name { get; set; } = "";

        public List<Part> ExplodedParts => _step.GetExplodedPartsList();

        public bool HasPayAttention => PayAttention != null;
        private List<SceneBrick> _activeBricks;
        private List<SceneBrick> _inactiveBricks;
        private List<SceneBrick> _ghostableBricks;
        private List<SceneBrick> _subBuildBricks;
        private List<SceneBrick> _eopBricks;

        /// <summary>
        /// Index -1 marks a placeholder step, which StepTransition.IsInitial treats as the start of
        /// a path; Parent stays null here.
        /// </summary>
        public StepInfo()
        {
            Index = -1;
        }

        /// <summary>
        /// The attributes decide which parts are derived. Alignment validation also needs the app
        /// config flag, and right-vs-wrong and customization each need at least one extra view.
        /// Index is left at 0 until the caller assigns it.
        /// </summary>
        public StepInfo(SubBuildInfo parent, Step step, StepAttributes attributes = StepAttributes.All)
        {
            _step = step;
            Parent = parent;
            Attributes = attributes;

            HasDontShootInEye = step.DontShootInEye;

            if (HasAttribute(StepAttributes.HasBehaviours))
            {
                HasAlignmentValidation = step.AlignmentValidation && DbixApplication.Instance.DbixAppConfig.EnableElementAlignment;
                HasRightVsWrong = step.RightVsWrong && step.ExtraViews.Count > 0;
				HasCustomization = step.Customization && step.ExtraViews.Count > 0;
			}

            HasSticker = step.StepHasSticker();
            Name = step.Name;

            if (HasAttribute(StepAttributes.HasSubBuilds))
            {
                CreateSubBuilds(step.SubBuilds);
            }
        }

        /// <summary>
        /// Only the Step is shared. Index, bricks and visibility are not copied and must be set up
        /// again for the clone, and its sub builds are created anew when the attributes include
        /// them.
        /// </summary>
        public StepInfo Clone(SubBuildInfo parent, StepAttributes attributes = StepAttributes.All)
        {
            return new StepInfo(parent, _step, attributes);
        }

        /// <summary>
        /// Turns on HasSubBuilds so that Setup later collects the sub build bricks. Each SubBuild
        /// yields one SubBuildInfo per Multiplier copy. For a multiplier of 3 the copies are 0, 1
        /// and 2, and only copy 0 gets HasPreview; a multiplier of 1 gives one copy with no
        /// preview, and 0 gives none.
        /// </summary>
        public void CreateSubBuilds(List<SubBuild> subBuilds)
        {
            if (!HasAttribute(StepAttributes.HasSubBuilds))
            {
                Attributes |= StepAttributes.HasSubBuilds;
            }

            foreach (var subBuild in subBuilds)
            {
                for (var i = 0; i < subBuild.Multiplier; i++)
                {
                    SubBuildInfo sub;
                    if (subBuild.Multiplier > 1 && i == 0)
                    {
                        sub = new SubBuildInfo(this, subBuild, i, SubBuildAttributes.HasPreview);
                    }
                    else
                    {
                        sub = new SubBuildInfo(this, subBuild, i, SubBuildAttributes.None);
                    }

                    SubBuilds.Add(sub);
                }
            }
        }

        /// <summary>
        /// Each brick category is filled only when its attribute is set, so GetSceneBricks returns
        /// empty lists for disabled categories.
        /// </summary>
        public void Setup(PathInfo pathInfo)
        {
            if (HasAttribute(StepAttributes.HasInBricks))
            {
                Bricks = pathInfo.GetSceneBricks(GetBricks(BrickTypeRequest.InBrick));
            }

            if (HasAttribute(StepAttributes.HasSubBuilds))
            {
                BricksInSubBuilds = new List<SceneBrick>();
                foreach (var subBuild in SubBuilds)
                {
                    BricksInSubBuilds.AddRange(subBuild.GetSceneBricks(0, int.MaxValue));
                }
                // A brick gathered from more than one sub build is kept only once.
                BricksInSubBuilds = BricksInSubBuilds.Distinct().ToList();
            }

            if (HasAttribute(StepAttributes.HasMultiBuilds))
            {
                BricksInMultiBuilds = pathInfo.GetSceneBricks(GetBricks(BrickTypeRequest.MultiBuild));
            }

            DontShowEop = _step.DontShowEopStep();
            IsMiniBuild = _step.MinibuildEopStep();
            // Counted against the path's step list. With 10 steps, Index 9 is last and Index 8 is
            // next to last.
            IsLast = Index == pathInfo.Steps.Count - 1;
            IsNextToLast = Index == pathInfo.Steps.Count - 2;
            Bag = pathInfo.GetBagForStep(this);

            if (pathInfo.MiscDataPathModel != null)
            {
                MiscData = pathInfo.MiscDataPathModel.steps.Find(s => s.id.Equals(_step.Name));
                PayAttention = MiscData != null && MiscData.payAttention.info.IsNotAutogeneratedOnDeserialize() ? MiscData.payAttention : null;
            }

            if (PayAttention == null && pathInfo.PayAttentionPathModel != null)
            {
                PayAttention = pathInfo.PayAttentionPathModel.steps.Find(s => s.id.Equals(_step.Name));
            }
        }

        /// <summary>
        /// Appends to DisabledBricks and ExtraBricks without clearing them, so a second call adds
        /// the same bricks again. It then rebuilds the per-view maps.
        /// </summary>
        public void ComputeBrickVisibility(PathInfo pathInfo)
        {
            foreach (var visibilityRange in pathInfo.VisibilityRanges)
            {
                var startStep = visibilityRange.StartStep;
                var endStep = visibilityRange.EndStep;

                if (startStep != null && endStep != null)
                {
                    // Handle bringing in subbuild
                    if (visibilityRange.StartStep.ChronologicalIndex < pathInfo.Steps.First().ChronologicalIndex)
                    {
                        // A range that starts before this path is clamped to the first step of
                        // PathBI.
                        startStep = pathInfo.PathDraft.PathBI.Steps.First();
                    }

                    // Handle hiding/bringing out subbuild
                    if (visibilityRange.EndStep.ChronologicalIndex <= pathInfo.Steps.Last().ChronologicalIndex)
                    {
                        // Each climb moves from a step through its sub build to the step that
                        // mounts it, until the end step sits no deeper than the start step.
                        while (startStep.GetDepth() < endStep.GetDepth())
                        {
                            endStep = endStep.Parent.Parent;
                        }
                    }
                    else
                    {
                        // A range that ends beyond this path's last step is first clamped to the
                        // last step of PathBI and then raised to the start's depth.
                        endStep = pathInfo.PathDraft.PathBI.Steps.Last();
                        while (startStep.GetDepth() < endStep.GetDepth())
                        {
                            endStep = endStep.Parent.Parent;
                        }
                    }

                    // Case: Active only within a range
                    if (visibilityRange.State == VisibilityRange.VisibilityState.Active)
                    {
                        // The range is half-open. With a start of 4 and an end of 7, steps 4, 5
                        // and 6 disable the range's bricks.
                        if (_step.ChronologicalIndex >= startStep.ChronologicalIndex &&
                            _step.ChronologicalIndex < endStep.ChronologicalIndex)
                        {
                            DisabledBricks.AddRange(pathInfo.GetSceneBricks(visibilityRange.Bricks));
                        }
                    }
                    // Case: Visible within a range
                    else if (visibilityRange.State == VisibilityRange.VisibilityState.Visible)
                    {
                        if (_step.ChronologicalIndex >= startStep.ChronologicalIndex &&
                            _step.ChronologicalIndex < endStep.ChronologicalIndex)
                        {
                            DisabledBricks.AddRange(pathInfo.GetSceneBricks(visibilityRange.Bricks));
                        }
                        else if (_step.ChronologicalIndex == endStep.ChronologicalIndex)
                        {
                            // Only Visible ranges do this: at the end step itself, here 7, the
                            // bricks come back as extra bricks.
                            ExtraBricks.AddRange(pathInfo.GetSceneBricks(visibilityRange.Bricks));
                        }
                    }
                }
            }

            // The main view comes first, followed by each extra view in order.
            var views = new List<View> {MainView};
            views.AddRange(ExtraViews.Select(v => v.View));

            foreach (var view in views)
            {
                // Recomputed for each view, because the steps below change these lists for that
                // view only. Active means the parent's bricks up to and including Index, minus
                // disabled bricks, plus extra bricks. Inactive means the bricks after Index.
                var activeBricks = Parent.GetSceneBricks(0, Index).Except(DisabledBricks).Concat(ExtraBricks).ToList();
                var inactiveBricks = Parent.GetSceneBricks(Index + 1, int.MaxValue);
                var ghostableBricks = new List<SceneBrick>();

                // AddedBricks handling
                if (view.AddedBricks != null)
                {
                    foreach (var addedBrick in view.AddedBricks)
                    {
                        var brick = pathInfo.BricksMap[addedBrick.Brick];
                        activeBricks.Add(brick);
                        inactiveBricks.Remove(brick);
                        ghostableBricks.Remove(brick);
                    }
                }

                // RemovedBricks handling
                if (view.RemovedBricks != null)
                {
                    foreach (var removedBrick in view.RemovedBricks)
                    {
                        var brick = pathInfo.BricksMap[removedBrick.Brick];
                        inactiveBricks.Add(brick);
                        activeBricks.Remove(brick);
                        ghostableBricks.Remove(brick);
                    }
                }

                // GhostedBricks handling
                if (view.GhostedBricks != null)
                {
                    foreach (var ghostedBrick in view.GhostedBricks)
                    {
                        var brick = pathInfo.BricksMap[ghostedBrick.Brick];
                        ghostableBricks.Add(brick);
                        inactiveBricks.Remove(brick);
                        activeBricks.Remove(brick);
                    }
                }

                ActiveBricksPerView[view] = activeBricks;
                InactiveBricksPerView[view] = inactiveBricks;
                GhostableBricksPerView[view] = ghostableBricks;
            }

            //If this step has the data to hide/show bricks... override any settings that put this step in the animated way
            if (PayAttention != null)
            {
                GetBricksVisibilityFromPayAttentionModel(true);
            }
        }

        /// <summary>
        /// The position follows the dictionary's enumeration order, which matches GetCameraData for
        /// the same index.
        /// </summary>
        public View GetView(int viewIndex)
        {
            return AllViews.ElementAt(viewIndex).Key;
        }

        public StepCameraData GetCameraData(int viewIndex)
        {
            return AllViews.ElementAt(viewIndex).Value;
        }

        /// <summary>
        /// Reads brick definitions straight from the Step. A brick found in two requested
        /// categories appears twice here, since this method does no de-duplication.
        /// </summary>
        private List<Brick> GetBricks(BrickTypeRequest brickTypeRequest = BrickTypeRequest.All)
        {
            var result = new List<Brick>();

            if ((brickTypeRequest & BrickTypeRequest.InBrick) != 0)
            {
                result.AddRange(_step.GetBricksFromInBricks());
            }

            if ((brickTypeRequest & BrickTypeRequest.SubBuild) != 0)
            {
                result.AddRange(_step.GetBricksFromSubbuilds());
            }

            if ((brickTypeRequest & BrickTypeRequest.MultiBuild) != 0)
            {
                result.AddRange(_step.GetBricksFromMultibuilds());
            }

            return result;
        }

        /// <summary>
        /// Combines the lists Setup filled for the requested flags and removes duplicates, so it
        /// returns nothing useful before Setup.
        /// </summary>
        public List<SceneBrick> GetSceneBricks(BrickTypeRequest brickTypeRequest = BrickTypeRequest.All)
        {
            var sceneBricks = new List<SceneBrick>();

            if ((brickTypeRequest & BrickTypeRequest.InBrick) != 0)
            {
                sceneBricks.AddRange(Bricks);
            }

            if ((brickTypeRequest & BrickTypeRequest.SubBuild) != 0)
            {
                sceneBricks.AddRange(BricksInSubBuilds);
            }

            if ((brickTypeRequest & BrickTypeRequest.MultiBuild) != 0)
            {
                sceneBricks.AddRange(BricksInMultiBuilds);
            }

            return sceneBricks.Distinct().ToList();
        }

        private bool HasAttribute(StepAttributes attribute)
        {
            return (Attributes & attribute) != 0;
        }

        /// <summary>
        /// Builds a visibility for every brick up to Index. The default comes from
        /// mainSubBuildVisibility, the latest sub build's bricks are overridden with
        /// currentSubBuildVisibility, and then each per-brick entry whose id equals a brick name is
        /// applied. Only bricks in the range 0 to Index can match a per-brick entry. isMainView
        /// picks which data block is read, but the lists cleared and refilled are always the
        /// MainView ones.
        /// </summary>
        public void GetBricksVisibilityFromPayAttentionModel(bool isMainView)
        {
            var visibility = new Dictionary<SceneBrick, SceneBrickVisibility>();

            var bricks = Parent.GetSceneBricks(0, Index);
            var visibilityToUse = isMainView ? PayAttention.mainView.mainSubBuildVisibility : PayAttention.widgetView.mainSubBuildVisibility;
            foreach (var brick in bricks)
            {
                visibility.Add(brick, visibilityToUse);
            }

            // The last element of SubBuilds counts as the current sub build.
            var latestSubBuild = SubBuilds.Count > 0 ? SubBuilds.Last() : null;
            var latestSubBuildVisibility = isMainView ? PayAttention.mainView.currentSubBuildVisibility : PayAttention.widgetView.currentSubBuildVisibility;
            if (latestSubBuild != null)
            {
                foreach (var brick in latestSubBuild.GetSceneBricks(0, int.MaxValue))
                {
                    visibility[brick] = latestSubBuildVisibility;
                }
            }

            var bricksVisibilityStep = isMainView ? PayAttention.mainView.bricks : PayAttention.widgetView.bricks;
            foreach (var brickVisibility in bricksVisibilityStep)
            {
                foreach (var brickInVisibilityDictionnary in bricks)
                {
                    if (brickInVisibilityDictionnary.name.Equals(brickVisibility.id))
                    {
                        visibility[brickInVisibilityDictionnary] = brickVisibility.visibility;
                    }
                }
            }

            // Clearing mutates the lists stored in the per-view maps for MainView, so those stored
            // entries change too.
            ActiveBricks.Clear();
            InactiveBricks.Clear();
            GhostableBricks.Clear();

            // Bricks whose visibility is none of Hidden, Faded or Visible are left out of all
            // three lists.
            foreach (var pair in visibility)
            {
                switch (pair.Value)
                {
                    case SceneBrickVisibility.Hidden:
                        InactiveBricks.Add(pair.Key);
                        break;
                    case SceneBrickVisibility.Faded:
                        GhostableBricks.Add(pair.Key);
                        break;
                    case SceneBrickVisibility.Visible:
                        ActiveBricks.Add(pair.Key);
                        break;
                }
            }

            //Add the future bricks always in the FUTURE "category"
            InactiveBricks.AddRange(Parent.GetSceneBricks(Index + 1, int.MaxValue));
        }
    }
}

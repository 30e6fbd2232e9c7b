using LEGO.DBILib;
using LEGO.DBIX.MiscStepsData;
using LEGO.DBIX.Model;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace LEGO.DBIX
{
    public class PathInfo
    {
        public PathDraft PathDraft { get; private set; }

        public ExplosionsDraft ExplosionsDraft { get; private set; }

        /// <summary>
        /// A list of all the steps in the path
        /// </summary>
        public List<StepInfo> Steps { get; private set; }

        /// <summary>
        /// A list of steps for a modular path
        /// </summary>
        public List<StepInfo> ModularSteps { get; private set; }

        /// <summary>
        /// A dictionary mapping SDK Brick to Draft<Brick> (never contains null values)
        /// </summary>
        public Dictionary<Brick, BrickDraft> PathBricksMap { get; private set; }

        /// <summary>
        /// A list of bricks to be added in BricksRoot.
        /// </summary>
        public List<SceneBrick> SceneBricksList { get; set; }

        /// <summary>
        /// A dictionary mapping SDK Brick -> SceneBrick.
        /// </summary>
        public Dictionary<Brick, SceneBrick> BricksMap { get; set; }

        /// <summary>
        /// The game object in which bricks are added.
        /// </summary>
        public GameObject BricksRoot { get; set; }

        /// <summary>
        /// Keeps track of current step/view and tells totals.
        /// </summary>
        public PathProgress PathProgress { get; private set; }

        public Dictionary<Explode, Dictionary<GameObject, GameObject>> ExplosionsVariantMapping { get; private set; } = new Dictionary<Explode, Dictionary<GameObject, GameObject>>();

        public Dictionary<Explode, Transform> ExplosionRoots { get; private set; } = new Dictionary<Explode, Transform>();

        public Dictionary<Part, Transform> Parts { get; private set; } = new Dictionary<Part, Transform>();

        public Dictionary<Brick, Bag> BrickBagMapping { get; private set; }

        public SubBuildInfo PathSubBuild { get; private set; }

        public List<SceneBrick> Bricks { get; private set; }
        public bool IsModular { get; private set; }
        public MiscDataPath MiscDataPathModel { get; private set; }
        public PayAttentionPath PayAttentionPathModel { get; private set; }
        public List<VisibilityRange> VisibilityRanges { get; private set; }

        public StepInfo GetNextModularStep(int currentIndex)
        {
            // Find the next modular step
            var currentStep = Steps[currentIndex];

            for (int i = 0; i < ModularSteps.Count; i++)
            {
                if (currentStep == ModularSteps[i])
                {
                    if (i < ModularSteps.Count - 1)
                    {
                        return ModularSteps[i + 1];
                    }
                }
            }
            // The current step comes back when it is not modular or has no neighbour in that
            // direction; the same applies to the previous-step search.
            return currentStep;
        }

        public StepInfo GetPreviousModularStep(int currentIndex)
        {
            // Find the previous modular step
            var currentStep = Steps[currentIndex];

            for (int i = 0; i < ModularSteps.Count; i++)
            {
                if (currentStep == ModularSteps[i])
                {
                    if (i > 0)
                    {
                        return ModularSteps[i - 1];
                    }
                }
            }
            return currentStep;
        }
        public int GetBagForStep(StepInfo step)
        {
            // Steps are walked back from this one, so a step without bagged bricks uses the bag of
            // the nearest earlier step; -1 means none was found. Needs Steps to be indexed in
            // order by SetupSteps.
            for (int i = step.Index; i >= 0; --i)
            {
                foreach (SceneBrick brick in Steps[i].GetSceneBricks(BrickTypeRequest.InBrick))
                {
                    Bag bag;
                    BrickBagMapping.TryGetValue(brick.Brick, out bag);
                    if (bag != null) return (int)bag.Number;
                }
            }

            return -1;
        }

        public int GetBagForBrick(SceneBrick sceneBrick)
        {
            BrickBagMapping.TryGetValue(sceneBrick.Brick, out Bag bag);
            if (bag != null) return (int)bag.Number;

            return -1;
        }

        private bool simulateRangeFittings = true;
        private bool testVisibility = true;
        private bool fixDistances = true;

        public PathInfo(PathConfiguration pathConfiguration)
        {
            this.PathProgress = pathConfiguration.pathProgress;
            PathDraft = pathConfiguration.pathDraft;
            MiscDataPathModel = pathConfiguration.miscDataPathModel;
            PayAttentionPathModel = pathConfiguration.payAttentionPathModel;
            IsModular = pathConfiguration.isModular;
            BrickBagMapping = pathConfiguration.bagMapping;
            VisibilityRanges = pathConfiguration.visibilityRange;
            Initialize();
        }

        public void Cleanup()
        {
            Steps.Clear();
            ModularSteps.Clear();

            if (SceneBricksList != null)
            {
                foreach (SceneBrick sb in SceneBricksList)
                {
                    sb.RestoreMaterials();
                }
                SceneBricksList.Clear();
            }
            PathBricksMap?.Clear();
            BricksMap?.Clear();
            PathDraft = null;
            MaterialFactory.Instance.commonCombinedMeshes.Clear();

            GameObjectExtensions.LEGODestroy(BricksRoot);

            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Creates the sub build and populates the Bricks list.
        /// </summary>
        private void Initialize()
        {
            // The modular path takes its own build; otherwise the grandparent build holds the
            // path's steps.
            SubBuildInfo removeSubBuild = new SubBuildInfo(IsModular ? PathDraft.PathBI : PathDraft.PathBI.Parent.Parent);
            PathSubBuild = new SubBuildInfo(removeSubBuild.Steps[0],
                PathDraft.PathBI, 0, IsModular ? SubBuildAttributes.HasFakeFinalStep | SubBuildAttributes.IsModular : SubBuildAttributes.HasFakeFinalStep);
            removeSubBuild.Steps[0].SubBuilds.Add(PathSubBuild);
            ModularSteps = PathSubBuild.Steps;
            Steps = GetAllSteps(PathSubBuild);
            // The holding step is indexed past the last real step, so it never clashes with any
            // step's index.
            removeSubBuild.Steps[0].Index = Steps.Count + 1;
            PathBricksMap = PathDraft.PathBricksMap;
            ExplosionsDraft = PathDraft.ExplosionDraft;
            // TotalSteps is the last zero-based index, so 5 steps give 4.
            PathProgress.TotalSteps = Steps.Count - 1;
        }

        private List<StepInfo> GetAllSteps(SubBuildInfo subBuildInfo)
        {
            List<StepInfo> retSteps = new List<StepInfo>();

            foreach (var step in subBuildInfo.Steps)
            {
                foreach (var subBuild in step.SubBuilds)
                {
                    // Depth-first order: a step's sub-build steps come before the step itself,
                    // giving assembly order.
                    retSteps.AddRange(GetAllSteps(subBuild));
                }
                // Add actual step
                retSteps.Add(step);
            }

            return retSteps;
        }

        /// <summary>
        /// Assigns each step its index and Initializes all cameraProcessData
        /// </summary>
        public void SetupSteps()
        {
            int counter = 0;
            foreach (StepInfo stepInfo in Steps)
            {
                stepInfo.Index = counter;
                stepInfo.Setup(this);
                counter += 1;
            }

            Bricks = PathSubBuild.GetSceneBricks(0, int.MaxValue);
        }

        /// <summary>
        /// Goes through all steps and computes each step's BrickVisibility data
        /// </summary>
        public void ComputeBrickVisibility()
        {
            foreach (StepInfo step in Steps)
            {
                step.ComputeBrickVisibility(this);
            }
        }

        /// <summary>
        /// Goes through the steps and each of their views, exploding the view, computing its camera data and reverting the explosion
        /// </summary>
        /// <param name="camera"></param>
        public void ComputeCameraData(Camera camera, ExplosionsManager explosionManager, bool oldVersion)
        {
            StepCameraProcessor processor = new StepCameraProcessor(camera, oldVersion);

            float time = Time.realtimeSinceStartup;

            int maxExtraViewsCount = 0;
            // First compute the data for the main view, then
            // compute the data for the other views
            foreach (StepInfo stepInfo in Steps)
            {
                // Explode main view
                explosionManager.ApplyStepExplosions(stepInfo.MainView);

                // Compute main view data
                StepCameraData stepCameraData = processor.Compute(stepInfo, stepInfo.MainView);

                // Hide main view
                explosionManager.RevertStepExplosions(stepInfo.MainView);

                stepInfo.AllViews[stepInfo.MainView] = stepCameraData;

                // Compute extra views data
                foreach (ExtraView view in stepInfo.ExtraViews)
                {
                    // Explode the view that we are about to compute
                    explosionManager.ApplyStepExplosions(view.View);

                    StepCameraData cameraData = processor.Compute(stepInfo, view.View);
                    cameraData.isExtraView = true;

                    //Hide the view that we just computed
                    explosionManager.RevertStepExplosions(view.View);

                    // A view's extra-view count comes from its position, so 3 extra views at most
                    // give a count of 3.
                    int extraViewIndex = stepInfo.ExtraViews.IndexOf(view);
                    if (extraViewIndex >= maxExtraViewsCount)
                        maxExtraViewsCount = extraViewIndex + 1;

                    stepInfo.AllViews[view.View] = cameraData;
                }
            }

            if (fixDistances)
            {
                processor.FixDistances(Steps);
            }

            if (simulateRangeFittings)
            {
                // Apply range fitting to the extra views
                for (int extraViewIndex = 0; extraViewIndex < maxExtraViewsCount; ++extraViewIndex)
                {
                    processor.AdjustDataForRangeFitting(Steps, testVisibility, extraViewIndex);
                }
                // Apply range fitting on the main view too
                processor.AdjustDataForRangeFitting(Steps, testVisibility, -1);
            }

            processor.Cleanup();

            LEGOLogger.LogInfo($@"[{processor.GetType().Name}]: Process Time " + (Time.realtimeSinceStartup - time));
        }

        public List<SceneBrick> GetSceneBricks(List<Brick> bricks)
        {
            // Distinct drops duplicates when bricks repeat; a brick missing from BricksMap throws.
            return bricks.Select(b => { return BricksMap[b]; }).Distinct().ToList();
        }
    }
}

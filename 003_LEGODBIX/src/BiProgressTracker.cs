/*
 * Keeps build-instruction progress for the SKU that is currently open and stores it in
 * PlayerPrefs. LoadSkuProgress must run first: it loads or creates a SkuProgress, reconciles it
 * with the SkuDraft, fills in each path's total step count from the loaded submodel data, and then
 * saves. Later calls read or change that SkuProgress in place. The calls that change bags, NPS
 * state or steps write it back through SaveSkuProgress, which also stores a whole-number
 * percentage for the SKU and user under a separate key. With local mode on, nothing is read from
 * or written to PlayerPrefs.
 */
using System.Linq;
using LEGO.DBIX.Model;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class BiProgressTracker
    {
        public const string DBIX_BIPROGRESS_KEY = "DBIX_BIPROGRESS_SKU";
        /// <summary>
        /// Prefix of the per-SKU, per-user percentage written by SaveSkuProgress; for example, SKU
        /// 123 and user abc give DBIX_LL_SKU_PROGRESS_123_abc.
        /// </summary>
        private const string LL_PROGRESS_KEY   = "DBIX_LL_SKU_PROGRESS";
        
        private SkuProgress _currentSku;
        private SkuDraft _skuDraft;
        private string _legoUserGuid;
        private string _skuSaveKey;
        /// <summary>
        /// When true, progress starts fresh on every load and is kept only in memory.
        /// </summary>
        private bool _localMode;
        public BiProgressTracker(bool localMode)
        {
            _localMode = localMode;
        }

        /// <summary>
        /// Removes both stored entries for a SKU: the user-specific percentage and the serialized
        /// progress, whose key has no user part. A key that is not present is skipped.
        /// </summary>
        public static void DeleteSkuProgress(string skuId, string guid)
        {
            var llKey = string.Join("_", LL_PROGRESS_KEY, skuId, guid);
            var biKey = string.Join("_", DBIX_BIPROGRESS_KEY, skuId);
            if (PlayerPrefs.HasKey(llKey))
            {
                PlayerPrefs.DeleteKey(llKey);
            }
            if (PlayerPrefs.HasKey(biKey))
            {
                PlayerPrefs.DeleteKey(biKey);
            }
        }

        public void LoadSkuProgress(SkuDraft skuDraft)
        {
            _skuDraft = skuDraft;
            _legoUserGuid = DbixApplication.Instance.LegoUserGuid;
            _skuSaveKey = string.Join("_", DBIX_BIPROGRESS_KEY, _skuDraft.SkuId);

            // Local mode ignores any saved data and starts from a blank SkuProgress built from the
            // draft.
            if (_localMode)
            {
                _currentSku = new SkuProgress(skuDraft);
            }
            else
            {
                _currentSku = PlayerPrefsSerializer.Load<SkuProgress>(GetLoadProgressKey());
                if ( _currentSku == null )
                {
                    _currentSku = new SkuProgress(skuDraft);
                }
                else
                {
                    // Saved data may name submodels or paths the draft no longer has, or lack new
                    // ones; ValidateData adds and drops entries so that the lookups below find a
                    // match.
                    _currentSku.ValidateData(skuDraft);
                }
            }

            for(int i = 0; i < _skuDraft.Submodels.Count; i++)
            {
                // Submodels whose data cannot be loaded, or whose root build has no steps, keep
                // their previous TotalSteps values.
                var submodelData = DbixApplication.Instance.LoadSubModelNoTracking(_skuDraft.Submodels[i]);
                if(submodelData is null)
                {
                    continue;
                }
                var submodelProgress = _currentSku.GetSubmodel(_skuDraft.Submodels[i]);
                if (submodelData.RootSubBuild.Steps.Count == 0)
                {
                    continue;
                }
                // The sub-builds of the first root step are treated as the paths; the j-th
                // sub-build is paired by position with the j-th draft path, which is then looked
                // up by its name.
                var paths = submodelData.RootSubBuild.Steps[0].SubBuilds;
                for(int j = 0; j < paths.Count; j++)
                {

                    // Example: a path of 3 steps whose second step holds a 2-step sub-build with
                    // multiplier 2 counts 3 + 2*2 = 7 in NavigateStepsDepth, and a path multiplier
                    // of 2 makes that 14.
                    int totalSteps = NavigateStepsDepth(paths[j].Steps) * paths[j].Multiplier;
                    LEGOLogger.LogInfo("Build " + _skuDraft.Submodels[i].Paths[j].PathName + " has total steps: " + totalSteps);
                    submodelProgress.GetPath(_skuDraft.Submodels[i].Paths[j]).TotalSteps = totalSteps;
                }
                // The modular path counts one step per path rather than one per building step.
                submodelProgress.GetModularPath().TotalSteps = paths.Count; 
            }

            // Saving here persists the recalculated totals and, outside local mode, the newly
            // built or reconciled progress.
            SaveSkuProgress();
        }

        /// <summary>
        /// Counts every step once, then adds the steps of each non-empty nested sub-build
        /// multiplied by that sub-build's Multiplier, recursing to any depth.
        /// </summary>
        private int NavigateStepsDepth(System.Collections.Generic.List<LEGO.DBILib.Step> steps)
        {
            int result = 0;
            for ( int i = 0; i < steps.Count; ++i )
            {
                result += 1;
                for ( int si = 0; si < steps[i].SubBuilds.Count; ++si )
                {
                    if ( steps[i].SubBuilds[si].Steps.Count > 0 )
                    {
                        result += NavigateStepsDepth( steps[i].SubBuilds[si].Steps) * steps[i].SubBuilds[si].Multiplier;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both candidate keys are built from DBIX_BIPROGRESS_KEY and the SKU id; the alternative
        /// is returned only when the save key is absent from PlayerPrefs and the alternative is
        /// present.
        /// </summary>
        private string GetLoadProgressKey()
        {
            var oldKey = string.Join("_", DBIX_BIPROGRESS_KEY, _skuDraft.SkuId);
            if(!PlayerPrefs.HasKey(_skuSaveKey) && PlayerPrefs.HasKey(oldKey))
            {
                return oldKey;
            }
            return _skuSaveKey;
        }

        /// <summary>
        /// Passing no name sets recentSubmodel to an empty string, so every parameterless call in
        /// this class clears the recent submodel before saving.
        /// </summary>
        public void SaveSkuProgress(string submodelName = "")
        {
            if (_localMode)
            {
                _currentSku.recentSubmodel = submodelName;
                return;
            }
            if (_skuDraft  != null)
            {
                // Averages Progress over every path of every submodel; the modular path is not in
                // pathsProgressList, so it is left out.
                int pathsCount = 0;
                float averageProgress = 0;
                for (int i = 0; i < _skuDraft.Submodels.Count; ++i)
                {
                    SubmodelProgress submodelProg = GetSubmodelProgress(_skuDraft.Submodels[i]);
                    pathsCount += submodelProg.pathsProgressList.Count;
                    for (int j = 0; j < submodelProg.pathsProgressList.Count; ++j)
                    {
                        averageProgress += submodelProg.pathsProgressList[j].Progress;
                    }
                }
                var key = string.Join("_", LL_PROGRESS_KEY, _skuDraft.SkuId, _legoUserGuid);
                float prog = averageProgress / pathsCount;
                // Stored as a truncated whole percentage: paths at 0.5 and 1.0 average 0.75 and
                // store 75, while 0.999 stores 99.
                PlayerPrefs.SetInt(key, (int)(prog * 100.0f));
            }

            // Only LoadSkuProgress sets _skuSaveKey, so nothing is serialized before it has run.
            if (!string.IsNullOrEmpty(_skuSaveKey))
            {
                _currentSku.recentSubmodel = submodelName;
                PlayerPrefsSerializer.Save(_skuSaveKey, _currentSku);
            }
        }

        /// <summary>
        /// Returns the best single submodel's fraction of completed paths, from 0 to 1, rather than
        /// an average.
        /// </summary>
        public float GetCompletionPercentage()
        {
            return _currentSku.GetMaxSubmodelCompletionPercentage();
        }

        public SubmodelProgress GetSubmodelProgress(Submodel submodel)
        {
            return _currentSku.GetSubmodel(submodel);
        }

        public PathProgress GetPathProgress(Submodel submodel, Submodel.Path path)
        {
            return _currentSku.GetSubmodel(submodel).GetPath(path);
        }
    
        public PathProgress GetModularPathProgress(Submodel submodel)
        {
            return _currentSku.GetSubmodel(submodel).GetModularPath();
        }

        public bool IsBagOpened(int bagNo)
        {
            return _currentSku.IsBagOpened(bagNo);
        }

        /// <summary>
        /// Opening a bag is persisted at once, unlike ClearBagsProgress, which changes only memory
        /// until the next save.
        /// </summary>
        public void BagOpened(int bagId)
        {
            _currentSku.BagOpened(bagId);
            SaveSkuProgress();
        }

        public void ClearBagsProgress()
        {
            _currentSku.ClearBags();
        }

        public void NpsCompleted()
        {
            _currentSku.NpsCompleted();
            SaveSkuProgress();
        }

        public bool IsNpsCompleted()
        {
            return _currentSku.IsNpsCompleted();
        }
        
        /// <summary>
        /// These setters do not save; their values reach PlayerPrefs with the next SaveSkuProgress.
        /// </summary>
        public void LastEnteredSubmodel(string submodel)
        {
            _currentSku.lastSubmodelEntered = submodel;
        }

        public void LastEnteredPath(string path)
        {
            _currentSku.lastPathEntered = path;
        }

        /// <summary>
        /// Clears the last-entered names first, so they stay empty unless both the submodel and the
        /// path are found.
        /// </summary>
        public void SetResumeParameters(string submodel, string path, int step)
        {
            _currentSku.lastSubmodelEntered = string.Empty;
            _currentSku.lastPathEntered = string.Empty;

            foreach (SubmodelProgress submodelProgress in _currentSku.submodelsProgressList)
            {
                LEGOLogger.LogDebug("Submodel name: " + submodelProgress.submodelName);
                foreach (PathProgress pathProgress in submodelProgress.pathsProgressList)
                {
                    LEGOLogger.LogDebug("    Path name: " + pathProgress.pathName);
                }
            }

            // Only the first submodel with a matching name is used, and within it only the first
            // matching path; SaveCurrentStep marks that path started and triggers a save.
            var submodelProgressFound = _currentSku.submodelsProgressList.Where(submodelProgress => submodelProgress.submodelName.Equals(submodel));
            foreach (SubmodelProgress submodelProgress in submodelProgressFound)
            {
                var pathProgressFound = submodelProgress.pathsProgressList.Where(pathProgress => pathProgress.pathName.Equals(path));
                foreach (PathProgress pathProgress in pathProgressFound)
                {
                    _currentSku.lastSubmodelEntered = submodel;
                    _currentSku.lastPathEntered = path;
                    pathProgress.SaveCurrentStep(step);
                    return;
                }
                return;
            }
        }
        /// <summary>
        /// Returns the stored names unchanged, which are empty after a SetResumeParameters call
        /// that found no match.
        /// </summary>
        public void GetLastEnteredSubmodelAndPath(out string submodel, out string path)
        {
            submodel = _currentSku.lastSubmodelEntered;
            path = _currentSku.lastPathEntered;
        }
    }
}

/*
 * Serializable record of one SKU's build progress: a SubmodelProgress per submodel, the opened
 * bags, the NPS flag, and the last submodel and path entered. It is either created from a SkuDraft
 * or loaded from storage and then reconciled with the draft through ValidateData, which passes on
 * to each SubmodelProgress. The percentage methods aggregate over submodels and paths. Bag lookups
 * consult the application's current submodel through BiProgressTracker.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBIX.Model;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    [System.Serializable]
    public class SkuProgress
    {
        /// <summary>
        /// A value of -1 means no bag has been opened since creation or since the last ClearBags.
        /// </summary>
        public int lastBagOpened = -1;

        public string skuId;

        public List<SubmodelProgress> submodelsProgressList;
        /// <summary>
        /// Not created by the constructor; BagOpened creates it on first use, and readers allow it
        /// to be null.
        /// </summary>
        public List<int> openedBagsList;

        public string recentSubmodel;
        public bool npsCompleted;

        public string lastSubmodelEntered;
        public string lastPathEntered;

        public SkuProgress(SkuDraft skuDraft)
        {
            skuId = skuDraft.SkuId;
            submodelsProgressList = new List<SubmodelProgress>();
            for (int i = 0; i < skuDraft.Submodels.Count; i++)
            {
                submodelsProgressList.Add(new SubmodelProgress( skuDraft.Submodels[i] ));
            }
        }

        /// <summary>
        /// Matches by name and returns the first hit, or null when the submodel has no entry.
        /// </summary>
        public SubmodelProgress GetSubmodel(Submodel submodel)
        {
            for (int i = 0; i < submodelsProgressList.Count; i++)
            {
                if (submodelsProgressList[i].submodelName.Equals(submodel.Name))
                {
                    return submodelsProgressList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds entries for draft submodels that have none here, passes each matching entry to
        /// SubmodelProgress.ValidateData, and drops entries whose name the draft no longer has, so
        /// matching entries keep their saved progress.
        /// </summary>
        public void ValidateData(SkuDraft skuDraft)
        {
            for (int i = 0; i < skuDraft.Submodels.Count; i++)
            {
                if(GetSubmodel(skuDraft.Submodels[i]) == null)
                {
                    var newSubmodelProgress = new SubmodelProgress(skuDraft.Submodels[i]);
                    submodelsProgressList.Add(newSubmodelProgress);
                }
            }
           
            // Removals are collected first and applied after the index loop, so removing cannot
            // shift the indices being walked.
            var submodelsToDelete = new List<SubmodelProgress>();
            for(int i = 0; i < submodelsProgressList.Count; i++)
            {
                bool foundInSubmodelDraft = false;
                for (int j = 0; j < skuDraft.Submodels.Count; j++)
                {
                    if (skuDraft.Submodels[j].Name.Equals(submodelsProgressList[i].submodelName))
                    {
                        submodelsProgressList[i].ValidateData(skuDraft.Submodels[j]);
                        foundInSubmodelDraft = true;
                        break;
                    }
                }

                if (!foundInSubmodelDraft)
                {
                    submodelsToDelete.Add(submodelsProgressList[i]);
                }
            }

            foreach(var submodel in submodelsToDelete)
            {
                submodelsProgressList.Remove(submodel);
            }
            submodelsToDelete.Clear();
        }

        /// <summary>
        /// Example: a submodel with 2 of 4 paths completed and another with 1 of 1 give max(0.5,
        /// 1.0) = 1.0. A submodel with no paths yields 0/0 = NaN, which never compares greater and
        /// so is ignored; with no submodels the result is 0.
        /// </summary>
        public float GetMaxSubmodelCompletionPercentage()
        {
            float maxPercentageSubmodelCompleted = 0;

            foreach(var submodelProgress in submodelsProgressList)
            {
                float percentageCompleted = 0.0f;
                int numberOfPathsCompleted = 0;
                int totalSubmodelsProgress = submodelProgress.pathsProgressList.Count;
                
                foreach (var pathProgress in submodelProgress.pathsProgressList)
                {
                    numberOfPathsCompleted += (pathProgress.completed ? 1 : 0);
                }

                percentageCompleted = (float)numberOfPathsCompleted / totalSubmodelsProgress;

                if(percentageCompleted > maxPercentageSubmodelCompleted)
                {
                    maxPercentageSubmodelCompleted = percentageCompleted;
                }
            }
            return maxPercentageSubmodelCompleted;
        }
        /// <summary>
        /// Completed paths over all paths of all submodels; with no paths at all, the float
        /// division 0/0 gives NaN.
        /// </summary>
        public float GetPathCompletionPercentage()
        {
            int totalPaths = 0;
            int completedCount = 0;
            foreach(var submodelProgress in submodelsProgressList)
            {
                totalPaths += submodelProgress.pathsProgressList.Count;
                foreach (var pathProgress in submodelProgress.pathsProgressList)
                {
                    completedCount += (pathProgress.completed ? 1 : 0);
                }
            }
            return (float)completedCount / (float)totalPaths;
        }

        /// <summary>
        /// Sums savedStep and TotalSteps over every path, so 5 of 10 and 0 of 20 give 5/30. A
        /// completed path still adds only its savedStep.
        /// </summary>
        public float GetStepCompletionPercentage()
        {
            int totalSteps = 0;
            int completedSteps = 0;
            foreach (var submodelProgress in submodelsProgressList)
            {
                foreach(var path in submodelProgress.pathsProgressList)
                {
                    totalSteps += path.TotalSteps;
                    completedSteps += path.SavedStep;
                }
            }
            return (float)completedSteps / (float)totalSteps;
        }
        /// <summary>
        /// A bag counts as opened only if it is in openedBagsList and one more condition holds: the
        /// app's current submodel is complete or was seen complete earlier, it is the most recently
        /// opened bag, or simple bag logic is switched on. Calling IsSubmodelCompleted here also
        /// sets that submodel's completedBefore flag whenever it returns true.
        /// </summary>
        public bool IsBagOpened(int bagId)
        {
            bool useSimpleBagLogic = DbixApplication.Instance.DbixAppConfig.UseSimpleBagLogic;
            bool submodelCompleted = DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).IsSubmodelCompleted();
            bool isSubmodelCompletedBefore = DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).IsSubmodelCompletedBefore();
            bool lastOpenedBag = lastBagOpened == bagId;
            bool alreadyOpened = openedBagsList is not null && openedBagsList.Contains(bagId);
            if (( submodelCompleted || isSubmodelCompletedBefore || lastOpenedBag || useSimpleBagLogic) && alreadyOpened)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// A duplicate bag is not added twice, but the bag always becomes lastBagOpened.
        /// </summary>
        public void BagOpened(int bagId)
        {
            if (openedBagsList == null)
            {
                openedBagsList = new List<int>();
            }
            if (!openedBagsList.Contains(bagId))
            {
                openedBagsList.Add(bagId);
            }
            lastBagOpened = bagId;
        }

        /// <summary>
        /// Leaves the list untouched when it was never created, and resets lastBagOpened in every
        /// case.
        /// </summary>
        public void ClearBags()
        {
            openedBagsList?.Clear();
            lastBagOpened = -1;
        }

        public void NpsCompleted()
        {
            npsCompleted = true;
        }

        public bool IsNpsCompleted()
        {
            return npsCompleted;
        }
    }
}

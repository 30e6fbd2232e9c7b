/*
 * Serializable per-path progress that records steps and bookmarks and pushes each step or bookmark
 * change straight to storage through the application's BiProgressTracker.
 */
using LEGO.ModelSDK;
using LEGO.DBIX.Model;

namespace LEGO.DBIX
{
    /// <summary>
    /// Describes progress in the current path for all steps/views.
    /// </summary>
    [System.Serializable]
    public class PathProgress
    {
        public int CurrentStep { get; set; }
        public int CurrentView { get; set; }
        public int CurrentSubstep { get; set; }
        public int CurrentViewSubstep { get; set; }
        public string pathName;
        public int savedStep;
        public bool completed;
        public bool started;
        /// <summary>
        /// Returns -1 both when no bookmark exists and once the path is completed.
        /// </summary>
        public int BookmarkStep { get { return completed ? -1 : _bookmarkStep; } }
        /// <summary>
        /// Completed paths report 1; otherwise the value is savedStep over totalSteps, so 3 of 12
        /// gives 0.25. totalSteps defaults to 1 until LoadSkuProgress sets it.
        /// </summary>
        public float Progress { get { return completed ? 1.0f : (float)savedStep / (float)totalSteps; } }
        public int SavedStep { get { return savedStep; }}
        public int TotalSteps { get { return totalSteps; } set { totalSteps = value; } }
        public int totalSteps = 1;

        [UnityEngine.SerializeField]
        private int _bookmarkStep = -1;

        /// <summary>
        /// Kept out of serialization, so it is not saved with the progress.
        /// </summary>
        [System.NonSerialized]
        public bool playedCompletedAnimation;

        public PathProgress()
        {
            playedCompletedAnimation = false;
        }

        public PathProgress( Submodel.Path path)
        {
            pathName = path.PathName;
            playedCompletedAnimation = false;
        }

        public void SaveCurrentStep(int step)
        {
            started = true;
            savedStep = step;
            // Records the current submodel as the recent one, or null when none is open.
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress(DbixApplication.Instance.Submodel?.Name);
        }

        public void SaveBookmark(int step)
        {
            _bookmarkStep = step;
            DbixApplication.Instance.BiProgressTracker.SaveSkuProgress();
        }

        /// <summary>
        /// Not saved here; the change is persisted with the next SaveSkuProgress call.
        /// </summary>
        public void ForceComplete()
        {
            started = true;
            completed = true;

        }

        /// <summary>
        /// Leaves totalSteps alone, because LoadSkuProgress computes it from the model data.
        /// </summary>
        public void ResetProgress()
        {
            playedCompletedAnimation = false;
            savedStep = 0;
            completed = false;
            started = false;
            _bookmarkStep = -1;
        }
    }
}

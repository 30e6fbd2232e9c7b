/*
 * Serializable progress for one submodel: a PathProgress per draft path plus a separate modular
 * path. The modular path stays outside pathsProgressList, so averages and completion checks never
 * include it. ValidateData reconciles loaded data with the current submodel definition.
 * IsSubmodelCompleted records a sticky completedBefore flag, which IsSubmodelCompletedBefore
 * reports.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.Model;

namespace LEGO.DBIX
{
    [System.Serializable]
    public class SubmodelProgress
    { 
        public string submodelName;
        public bool playedCompletedAnimation;
        public List<PathProgress> pathsProgressList;
        /// <summary>
        /// Set by IsSubmodelCompleted and never cleared in this class, so it still reports that all
        /// paths were completed once, even after a path is reset.
        /// </summary>
        private bool completedBefore;
        public PathProgress modularPathProgress; 


        public SubmodelProgress( Submodel submodel )
        {
            submodelName = submodel.Name;
            playedCompletedAnimation = false;
            pathsProgressList = new List<PathProgress>();
            for (int i = 0; i < submodel.Paths.Count; i++)
            {
                pathsProgressList.Add( new PathProgress( submodel.Paths[i] ) );
            }
            // The modular path gets a fixed name and has no draft path behind it.
            modularPathProgress = new PathProgress
            {
                pathName = "modularPath"
            };
        }

        /// <summary>
        /// Matches by name and returns the first hit, or null.
        /// </summary>
        public PathProgress GetPath(Submodel.Path path)
        {
            for (int i = 0; i < pathsProgressList.Count; i++)
            {
                if (pathsProgressList[i].pathName.Equals(path.PathName))
                {
                    return pathsProgressList[i];
                }
            }
            return null;
        }

        public PathProgress GetModularPath()
        {
            return modularPathProgress;
        }

        /// <summary>
        /// Appends new draft paths, recreates the modular path if the data has none, and after the
        /// scan removes entries whose name is gone from the draft; surviving paths keep their
        /// progress.
        /// </summary>
        public void ValidateData(Submodel submodel)
        {
            for (int j = 0; j < submodel.Paths.Count; j++)
            {
                if(GetPath(submodel.Paths[j]) == null)
                {
                    var newPath = new PathProgress(submodel.Paths[j]);
                    pathsProgressList.Add(newPath);
                }
            }

            if(modularPathProgress == null)
            {
                modularPathProgress = new PathProgress
                {
                    pathName = "modularPath"
                };
            }
            var pathsToDelete = new List<PathProgress>();
            for (int i = 0; i < pathsProgressList.Count; i++)
            {
               
                bool foundInPathDraft = false;
                for(int j = 0; j < submodel.Paths.Count; j++)
                {
                    if(submodel.Paths[j].PathName.Equals(pathsProgressList[i].pathName))
                    {
                        foundInPathDraft = true;
                        break;
                    }
                }

                if (!foundInPathDraft)
                {
                    pathsToDelete.Add(pathsProgressList[i]);
                }
            }

            foreach (var path in pathsToDelete)
            {
                pathsProgressList.Remove(path);
            }

            pathsToDelete.Clear();
        }

        /// <summary>
        /// An empty path list counts as completed, and any true result sets completedBefore.
        /// </summary>
        public bool IsSubmodelCompleted()
        {
            for(int i = 0; i < pathsProgressList.Count; i++)
            {
                if(pathsProgressList[i].completed == false)
                {
                    return false;
                }
            }
            
            completedBefore = true;
            return true;
        }

        public bool IsSubmodelCompletedBefore()
        {
            return completedBefore;
        }

        /// <summary>
        /// Only clears the animation flag; the paths keep their progress.
        /// </summary>
        public void ResetProgress()
        {
            playedCompletedAnimation = false;
        }
    }
}

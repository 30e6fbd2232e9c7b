/*
 * Builds the pooled EopBrick previews shown for a step and hands them back to the pool afterward.
 * Initialize supplies the camera, and CreateEopRoot must run before Create or RecycleEopBricks
 * because it creates the brick pool under a new root at the world origin; CleanUp releases that
 * pool. Create takes a minibuild path that merges all bricks into one compound preview, or a
 * standard path with one group per unique brick. It then initializes each group with the camera
 * angle and asks the EopManager to clear its dirty state. RecycleEopBricks cleans each brick,
 * unlocks it back to the pool and empties the lists.
 */
using System;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.UI.EOP {
    public class EopCreator : MonoBehaviour {
        [SerializeField]
        private EopBrick eopBrickPrefab;

        private EopCamera _eopCamera;

        private ObjectPool<EopBrick> _eopBricksPool;

        public void Initialize(EopCamera eopCamera) {
            _eopCamera = eopCamera;
        }

        public GameObject CreateEopRoot() {
            var eop = new GameObject("EopRoot");
            eop.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity); //eopCamera does not work in other positions
            _eopBricksPool = new ObjectPool<EopBrick>(eopBrickPrefab, 6, eop.transform);

            return eop;
        }

        public void CleanUp() {
            _eopBricksPool.ReleasePool();
            _eopBricksPool = null;
        }

        /// <summary>
        /// A null list is ignored; otherwise each inner list and the outer list are cleared, so the
        /// caller's list is empty afterward.
        /// </summary>
        public void RecycleEopBricks(List<EopBrickGroup> bricks) {
            if(bricks != null) {
                for (int i = 0; i < bricks.Count; i++) {
                    foreach (EopBrick eopBrick in bricks[i].Bricks) {
                        eopBrick.CleanUp();
                        _eopBricksPool.UnlockObject(eopBrick);
                    }
                    bricks[i].Bricks.Clear();
                }
                bricks.Clear();
            }
        }

        /// <summary>
        /// The camera angle's sine and cosine reach every group through EopBrickGroup.Initialize.
        /// </summary>
        public List<EopBrickGroup> Create(StepInfo stepInfo, float cameraAngleSine, float cameraAngleCosine) {
            List<EopBrickGroup> eopBricks = stepInfo.IsMiniBuild
                ? CreateMinibuildEop(stepInfo.EopBricks)
                : CreateStandardEop(stepInfo.EopBricks);

            foreach (var eopBrickGroup in eopBricks) {
                eopBrickGroup.Initialize(cameraAngleSine, cameraAngleCosine);
            }

            DbixApplication.Instance.DbixUI.EopManager.StartClearDirtyCoroutine();

            return eopBricks;
        }

        private List<EopBrickGroup> CreateStandardEop(List<SceneBrick> bricksList) {
            List<EopBrickGroup> eopBricks = new List<EopBrickGroup>();
            // Identical bricks are counted together: outside 4+, three identical bricks give one
            // preview showing 3, while on 4+ they give three previews, each with count 0.
            foreach (var (sceneBrick, quantity) in SceneBrick.CountUniqueBricks(bricksList).Values) {
                List<EopBrick> group = new List<EopBrick>();
                for (int i = 0; i < quantity; i++) {
                    var sceneBrickForEop = CreateEOPBrick(sceneBrick);
                    // Each new scene brick is registered with the tracker before a pooled EopBrick
                    // is set up with it.
                    CompoundEntityTracker.Instance.Register(sceneBrickForEop.gameObject, sceneBrickForEop.Draft);

                    EopBrick eopBrick = _eopBricksPool.GetFirstAvailable();
                    eopBrick.Setup(sceneBrickForEop, _eopCamera, DbixApplication.Instance.IsFourPlusSku() ? 0 : quantity);
                    group.Add(eopBrick);

                    if (!DbixApplication.Instance.IsFourPlusSku()) {
                        //Outside 4+ a single preview shows the quantity, so we can move on to the next brick
                        break;
                    }
                }
                eopBricks.Add(new EopBrickGroup(group));
            }
            return eopBricks;
        }

        private List<EopBrickGroup> CreateMinibuildEop(List<SceneBrick> bricksList) {
            // A minibuild takes one pooled brick however many scene bricks it has, and shows a
            // count of 1 outside 4+.
            EopBrick eopBrick = _eopBricksPool.GetFirstAvailable();

            SceneBrick rootSceneBrick = null;

            foreach (SceneBrick parentBrick in bricksList) {
                var sceneBrickForEop = CreateEOPBrick(parentBrick, true);
                CompoundEntityTracker.Instance.Register(sceneBrickForEop.gameObject, sceneBrickForEop.Draft);

                // we add all the minibuild bricks in one single compound scene brick
                if (rootSceneBrick == null) {
                    rootSceneBrick = sceneBrickForEop;
                } else {
                    // The first brick becomes the root; each later brick's part transforms move
                    // under it keeping world positions, its renderers are appended, and its
                    // now-empty GameObject is destroyed.
                    foreach (Transform brickPartTransform in sceneBrickForEop.BrickParts.Values) {
                        brickPartTransform.SetParent(rootSceneBrick.transform, true);
                    }
                    rootSceneBrick.AddParts(sceneBrickForEop.PartsRenderers);
                    rootSceneBrick.TransparentRendererList.AddRange(sceneBrickForEop.TransparentRendererList);
                    sceneBrickForEop.gameObject.LEGODestroy();
                }
            }

            eopBrick.Setup(rootSceneBrick, _eopCamera, DbixApplication.Instance.IsFourPlusSku() ? 0 : 1);

            List<EopBrickGroup> eopBrickGroups = new List<EopBrickGroup>();
            eopBrickGroups.Add(new EopBrickGroup(new List<EopBrick> { eopBrick }));
            return eopBrickGroups;
        }


        /// <summary>
        /// The GameObject is named after the brick's design id, and keepTransformations is passed
        /// to Setup, where the minibuild path sets it to true.
        /// </summary>
        private SceneBrick CreateEOPBrick(SceneBrick sceneBrick, bool keepTransformations = false) {
            SceneBrick newBrick = new GameObject(sceneBrick.Brick.Design.Id.ToString()).AddComponent<SceneBrick>();
            newBrick.Setup(sceneBrick.Draft as BrickDraft, sceneBrick.Brick, DbixApplication.Instance.DbixAppConfig.UseBrickFirstPartTransformation, keepTransformations);
            return newBrick;
        }
    }
}

/*
 * Attaches peel animations to sticker bricks and plays them one brick at a time. The add method
 * gives each sticker brick a controller on its child mesh named "Shell" and subscribes it to the
 * finished event. Toggling on hides sticker bricks, queues them and starts the first, and each
 * finished animation starts the next in queue order. Toggling off shows the bricks, stops their
 * animations and empties the queue. Both public methods return at once when the debug switch
 * disables sticker animation.
 */
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX
{
    public class StickerManager
    {
        /// <summary>
        /// Bricks waiting for their turn. Only AnimateNextSticker removes entries.
        /// </summary>
        private Queue<SceneBrick> _stickerBricksToAnimate = new Queue<SceneBrick>();

        /// <summary>
        /// A brick that already has a controller only gets its progress reset. Otherwise a new
        /// controller goes on the first MeshFilter named "Shell", inactive ones included, and a
        /// brick without one gets no controller.
        /// </summary>
        public void AddStickerAnimationControllerToStickerBricks(List<SceneBrick> bricks, Vector3 cameraPosition)
        {
            if (DebugConfiguration.DisableStickerAnimation)
                return;
            foreach (SceneBrick b in bricks) {
                if (b.Brick.IsStickerBrick()) {
                    var anim = b.GetComponentInChildren<StickerAnimationController>();
                    if (anim == null) {
                        MeshFilter[] filters = b.GetComponentsInChildren<MeshFilter>(true);
                        foreach (var m in filters) {
                            if (m.name == "Shell") {
                                anim = m.gameObject.AddComponent<StickerAnimationController>();
                                anim.OnStickerAnimationFinished += AnimateNextSticker;
                                break;
                            }
                        }
                    }
                    else {
                        anim.progress = 0;
                    }
                }
            }
        }

        public void ToggleStickerAnimations(List<SceneBrick> bricks, bool animate) 
        {
            if (DebugConfiguration.DisableStickerAnimation)
                return;
            foreach (SceneBrick b in bricks) {
                if (b.Brick.IsStickerBrick()) {
                    if (animate)
                    {
                        // The brick stays hidden until AnimateSticker shows it when its turn
                        // comes.
                        b.GetComponentInChildren<MeshRenderer>(true).enabled = false;
                        _stickerBricksToAnimate.Enqueue(b);                        
                    }
                    else
                    {
                        b.GetComponentInChildren<MeshRenderer>(true).enabled = true;
                        AnimateSticker(b, false);
                    }
                }
            }
            // Starts the chain, and each finished event dequeues the next brick.
            if(animate)
                AnimateNextSticker();
            else
                _stickerBricksToAnimate.Clear();
        }

        private void AnimateNextSticker()
        {
            if (_stickerBricksToAnimate.Count > 0)
                AnimateSticker(_stickerBricksToAnimate.Dequeue(), true);
        }

        /// <summary>
        /// Finds the controller even on inactive objects, shows the brick's first renderer, then
        /// starts or stops the controller. A brick without a controller is skipped, and when it is
        /// dequeued the chain stops there.
        /// </summary>
        private void AnimateSticker(SceneBrick stickerBrick, bool animate)
        {
            var anim = stickerBrick.GetComponentInChildren<StickerAnimationController>(true);
            if (anim) {

                if (animate)
                {
                    stickerBrick.GetComponentInChildren<MeshRenderer>(true).enabled = true;
                    anim.StartAnimation();
                }
                else 
                    anim.StopAnimation();
            }            
        }

    }
}

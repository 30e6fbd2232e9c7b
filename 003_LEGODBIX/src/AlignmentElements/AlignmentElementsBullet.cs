/*
 * Bullet marker that swaps between an on and an off sprite; its button click runs a
 * caller-supplied reset, lights this bullet, then runs the caller's handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentElementsBullet : MonoBehaviour
    {
        [SerializeField]
        private Sprite onStateSprite;
        
        [SerializeField]
        private Sprite offStateSprite;
        
        [SerializeField]
        private Image bulletImage;
        
        public void AddButtonCallback(Action buttonHandler, Action resetBullets)
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                // The reset runs first so that this bullet's on sprite, set next, is not undone by
                // it before the handler runs.
                resetBullets();
                SetBulletActive();
                buttonHandler();
            });
        }
        
        public void SetBulletActive()
        {
            bulletImage.sprite = onStateSprite;
        }
        
        public void SetBulletInactive()
        {
            bulletImage.sprite = offStateSprite;
        }
    }
}

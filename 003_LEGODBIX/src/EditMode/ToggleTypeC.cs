/*
 * Toggle feedback types numbered from 1: Sprite 1, Color 2, Animation 3.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public enum ToggleTypeC
    {
        Sprite = 1,
        Color,
        Animation,
    };
}

/*
 * Keeps the full Game_Fx lifecycle unchanged, holding a serialized tk2dSprite and overriding
 * onInit with an empty body.
 */
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_Fx_BloodRemain : Game_Fx
    {
        [SerializeField] tk2dSprite _spr;

        //--------------------------------------------------
        protected override void onInit()
        {
        }
    }
}

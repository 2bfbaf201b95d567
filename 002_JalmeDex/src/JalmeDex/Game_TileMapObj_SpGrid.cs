/*
 * Applies a set of buffs to roles standing on this tile, at most once per interval and only to
 * roles whose layer is in a mask. The first stay check after the interval has passed stamps the
 * current frame. Every qualifying role that reports a stay during that same frame gets the buffs,
 * so several roles on the tile are served together. The buff caster is the level's buff caster
 * when one exists, otherwise the role itself.
 */
namespace JalmeDex {
    using System.Runtime.CompilerServices;
    using CommonCode;
    using UnityEngine;

    public class Game_TileMapObj_SpGrid : Game_TileMapObj {
        [SerializeField]
        private eCheckLayer _affectTarget;
        [SerializeField]
        private float _activeInv = 0.2f;
        [SerializeField]
        private RefGameObject[] _addBuffs;
        [SerializeField]
        private ParticleSystem _parFx;
        private float _lastActiveTime;
        private int _activeFrame;

        private void Awake() {
            if (this._parFx != null) {
                this._parFx.Stop();
                // Starts each tile's effect after a random 0–3 s delay; the null check inside is
                // needed because the effect may be gone by the time the delayed call fires.
                Ex.delayCallLite(Ex.rand(0f, 3f), () => {
                    if (this._parFx != null) {
                        this._parFx.Play(true);
                    }
                });
            }
        }

        public override void onRoleStay(Game_Role role) {
            // Opens a new activation window. Example: with _activeInv 0.2, last 1.00 and now 1.25,
            // the elapsed time 0.25 > 0.2, so this frame becomes the active frame.
            if ((Time.realtimeSinceStartup - this._lastActiveTime) > this._activeInv) {
                this._lastActiveTime = Time.realtimeSinceStartup;
                this._activeFrame = Time.frameCount;
            }
            Game_Role buffCaster = role;
            if (Game_Level.rwInst && Game_Level.rwInst.rLevelBuffCaster) {
                buffCaster = Game_Level.rwInst.rLevelBuffCaster;
            }
            // Buffs go out only on the stamped frame, and only if the role's layer bit is set in
            // the mask; a role on layer 8 needs bit 256 set in _affectTarget.
            if ((this._activeFrame == Time.frameCount) && ((((int) this._affectTarget) & (1 << role.gameObject.layer)) != 0)) {
                foreach (RefGameObject buffRef in this._addBuffs) {
                    role.addBuff(buffRef.loaded, buffCaster, null, 0, 0f, true, false, 0, false, null, new object[0]);
                }
            }
        }
    }
}

/*
 * Spawns footprint copies behind a role at an interval scaled by its move speed. Init binds the
 * role and enables the timer; Update adds frame time and, once it reaches 0.3 seconds times the
 * scale, calls CreateOne, which instantiates mFootProto at the role's position facing rwDir.
 * Without Init or a prototype nothing is created.
 */
namespace JalmeDex
{
    using UnityEngine;

    public class RoleSkinFootPrint : MonoBehaviour
    {
        private float mTimeScale = 1f;
        private float mInterval = 0.3f;
        public bool mEnable;
        public GameObject mFootProto;
        private Game_Role mGameRole;
        private float mCountTime;

        private void Start()
        {
        }

        public void SetFootProto(GameObject _footp)
        {
            this.mFootProto = _footp;
        }

        public void Init(Game_Role _role)
        {
            this.mGameRole = _role;
            this.SetTimeSacle();
            this.mCountTime = 0f;
            this.mEnable = true;
        }

        private void SetTimeSacle()
        {
            if (this.mGameRole != null)
            {
                float normalMoveSpd = this.mGameRole.rAniComp._defScaleMove;
                float spd = this.mGameRole.getMoveSpd(false);
                // The scale is current speed over the animation's default move scale, clamped to
                // 0.6–1.4; for example speed 12 over 6 gives 2, clamped to 1.4, so prints appear
                // every 0.42 seconds.
                this.mTimeScale = spd / normalMoveSpd;
                this.mTimeScale = Mathf.Clamp(this.mTimeScale, 0.6f, 1.4f);
            }
        }

        private void CreateOne()
        {
            if ((this.mGameRole != null) && (this.mFootProto != null))
            {
                this.SetTimeSacle();
                // Spawned copies are not kept or destroyed by this component.
                GameObject go = Instantiate<GameObject>(this.mFootProto);
                go.transform.position = this.mGameRole.transform.position;
                go.transform.forward = this.mGameRole.rwDir;
            }
        }

        private void Update()
        {
            if (this.mEnable)
            {
                this.mCountTime += Time.deltaTime;
                if (this.mCountTime >= (this.mInterval * this.mTimeScale))
                {
                    // The counter resets to zero, so any time past the interval is dropped.
                    this.mCountTime = 0f;
                    this.CreateOne();
                }
            }
        }
    }
}

using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    //炸弹类技能
    public class Game_RoleSkill_AttachBomb : Game_RoleSkill
    {
        //-------------------------------

        [SerializeField] private float _bombFxInv;
        [SerializeField] private RefGameObject _bombFxPfb = null;
        [SerializeField] private string _key;

        private float _nextTriggerTime;

        //以下命令强制技能立即执行 
        public override object onMsg(params object[] rawData)
        {
            //1.导弹已经到了地方
            var msg = CommonCode.Ex.getVal<string>(rawData, 0, "msg_generic");

            // Both messages route to the same forced use; the bomb fires on arrival or on an
            // attack.
            if (msg == "msg_on_flyEnd")
            {
                use(true, rawData);
            }
            else if (msg == "msg_on_atk") //强制马上执行
            {
                use(true, rawData);
            }

            return null;
        }

        //此技能能否使用
        public override bool canUse()
        {
            // Always usable, since it is driven by messages rather than player input.
            return true;
        }

        //判断此技能是否为主动技能
        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// At most once per _bombFxInv seconds: the bomb effect appears where the projectile ended
        /// (or at the attacked target) and the _key events fire there. Message data is (name,
        /// caster, target, skill, projectile or direction).
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (Time.time < _nextTriggerTime)
                return false;
            _nextTriggerTime = Time.time + _bombFxInv;

            Game_Role target = CommonCode.Ex.getVal<Game_Role>(msgData, 2, null);
            Game_CastObj fly = CommonCode.Ex.getVal<Game_CastObj>(msgData, 4, null);
            Vector3 pos = fly != null ? fly.transform.position : (target != null ? target.rHitPos : _role.rHitPos);
            if (_bombFxPfb.loaded != null)
                Game_ExFunc.instFx(getRepFx(_bombFxPfb), pos);
            fireEvts(_key, _role, target, this, pos);
            return true;
        }

    }
}

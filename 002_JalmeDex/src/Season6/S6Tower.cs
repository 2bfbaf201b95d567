/*
 * Drives a tower role on the season's battle map and parses per-level tower data. In Start,
 * S6Tower hooks its Game_Role's death and body-sink callbacks, then sets up the role once: it
 * skins the skeleton by the battle's ore type, shows an entry effect and starts the idle loop. On
 * death it plays the death visuals, raises onDieEvent and removes the role from GameRolesManager.
 * On body sink it does the same cleanup, then moves the role under the map or destroys it.
 */
using CommonCode;
using FMODUnity;
using Season2;
using JalmeDex;
using Spine.Unity;
using System;
using UnityEngine;
using DG.Tweening;

namespace Season6
{
    [System.Serializable]
    public class S6TowerLvData
    {
        public int[] upNeedOres ;
        public float speed = 1;
        public int hp = 10000;
    }
    
    [System.Serializable]
    public class S6JsonTowerLvData
    {
        public string upNeedOres;
        public float speed = 1;
        public int hp = 10000;

        public S6TowerLvData Parse()
        {
            var data= new S6TowerLvData();
            data.speed = speed;
            data.hp = hp;
            // upNeedOres stays null when the string is empty; otherwise "5,10" gives a two-entry
            // cost array.
            if (!string.IsNullOrEmpty(upNeedOres))
            {
                var strs = upNeedOres.Split(',');
                data.upNeedOres = new int[strs.Length];
                for (int i = 0; i < strs.Length; i++)
                {
                    data.upNeedOres[i] = int.Parse(strs[i]);
                }
            }

            return data;
        }
    }
    
    public class S6Tower : MonoBehaviour
    {
        public string[] oreSkins = new string[4];

        public Transform diePoint;
        public Sprite icon;
        public SkeletonAnimation skAni;
        public Game_Role role;
        public GameObject bgEffect;
        public GameObject enterEffectPre;

        public GameObject dieEffectPre;

        [System.NonSerialized]
        public int depth;
        public event Action<S6Tower> onDieEvent;

        bool _hasInitRole;
        
        GameObject _enterEffect;
        bool _isDead;
        
        Game_TileMap _map;

        void Start()
        {
            role.rEvtManager._onDead += OnDie;
            role.bodySinkProxy = OnBodySink;
            InitRole();
        }
        
        public void Init(Vector2Int pos, S6OreType oreType, Game_TileMap map)
        {
            _map = map;
            // Depth is the 1-based row: a pos.y of 0 gives depth 1.
            depth = pos.y + 1;
        }

        public bool IsAlive()
        {
            return !_isDead;
        }

        /// <summary>
        /// The parameter shadows the role field, so removal and reparenting act on the role passed
        /// by the body-sink callback. Without a map, that role's object is destroyed instead of
        /// being kept in the scene.
        /// </summary>
        void OnBodySink(Game_Role role)
        {
            StopAllCoroutines();
            skAni.PlayAnimation("si");
            if(bgEffect != null)
            {
                bgEffect.SetActive(false);
            }
            if (_enterEffect != null)
            {
                Destroy(_enterEffect);
            }

            GameRolesManager.remove(role);
            if (role != null)
            {
                if (_map != null)
                {
                    role.transform.SetParent(_map.transform);
                }
                else
                {
                    Destroy(role.gameObject);
                }
            }
        }

        void OnDie(Game_Role caster, Game_RoleSkill skill)
        {
            _isDead = true;
            S6TowerDieEffectPool.instance.PlayEffectAtPos(transform.position);
            StopAllCoroutines();
            skAni.PlayAnimation("si");
            if(bgEffect != null)
            {
                bgEffect.SetActive(false);
            }
            if (_enterEffect != null)
            {
                Destroy(_enterEffect);
            }
            
            // Listeners run after the visuals are reset but before the role is removed from
            // GameRolesManager.
            onDieEvent?.Invoke(this);

            if (dieEffectPre != null)
            {
                var effect = Instantiate(dieEffectPre);
                effect.transform.position = diePoint != null ? diePoint.position : transform.position;
                effect.gameObject.SetActive(true);
                // The spawned clone removes itself when the 4f delayCall on its EmptyEffect fires.
                effect.AddComponent<EmptyEffect>().delayCall(4f, ()=> {
                    Destroy(effect);
                });
            }
            GameRolesManager.remove(role);
        }

        void InitRole()
        {
            // Guards against repeated setup, so the skin and entry effect are applied only once
            // per tower.
            if(_hasInitRole)
            {
                return;
            }
            _hasInitRole = true;
            _isDead = false;

            skAni.transform.SetParent(role.transform);
            role.gameObject.SetActive(true);

            // The ore type's integer value indexes oreSkins, which holds four entries by default.
            var oreType = (int)S6BattleManager.instance.data.oreType;
            skAni.skeleton.SetSkin(oreSkins[oreType]);


            _enterEffect = Instantiate(enterEffectPre);
            _enterEffect.transform.position = transform.position;

            ActiveRole();
        }

        void ActiveRole()
        {
            if(role==null)
            {
                return;
            }
            skAni.PlayAnimation("huxi", true);

            // The entry effect is destroyed through a delayCall of 1 after the idle loop starts;
            // OnDie and OnBodySink also destroy it if it still exists.
            this.delayCall(1, () => {
                Destroy(_enterEffect);
                _enterEffect = null;
            });
        }

        void OnDestroy()
        {
            // The role object is destroyed along with the tower, and the field is cleared.
            if (role != null)
            {
                Destroy(role.gameObject);
                role = null;
            }
        }
    }
}

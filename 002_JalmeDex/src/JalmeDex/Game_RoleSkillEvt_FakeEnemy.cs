/*
 * Spawns a ring of short-lived decoy roles when fired, centred on the caster, the target, or a
 * portal position passed in exData, and places them on the layer the caster reports as opposite.
 * fire first destroys the decoys from the previous firing, then creates one decoy per "summon"
 * point of the skill, spaced evenly by angle at the skill radius. Each decoy gets a child
 * animation object and an init hook that hides it and plays the enter clip. When that clip
 * completes, the hook turns the decoy's AI, damage and visibility back on and starts killSelf's
 * countdown, which plays the death clip and deletes it. _enemyList holds the current batch so that
 * the next fire or this component's destruction can remove it.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex;

/// <summary>
/// 产生假分身
/// </summary>
public class Game_RoleSkillEvt_FakeEnemy : Game_RoleSkillEvt
{
    /// 逗留时间
    [SerializeField] private float _timeExisting = 5f;

    [SerializeField] private eChooseTarget _choosePos;
    [SerializeField] private RefGameObject _pfbFakeEnemy;
    [SerializeField] private RefGameObject _unityAniFakeEnemy;
    [SerializeField] private string _clipEnter;
    [SerializeField] private string _clipDead;
    [SerializeField] private RefGameObject _fxPfbEnter;
    [SerializeField] private RefGameObject _fxPfbAoe;

    private List<Game_Role> _enemyList = new(3);

    private void Awake()
    {
        // Adds a space-separated portal entry to the inherited _onKey; fire recognises that key
        // through _key_portal and then takes the centre from exData.
        _onKey += " portal";
    }

    public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
        params object[] exData)
    {
        if (caster == null || !caster.rIsAlive)
        {
            return;
        }

        // Reads the first extra argument as a Vector3, or Vector3.zero when it is absent.
        var pos = exData.getVal<Vector3>(0, Vector3.zero);
        // With pick_caster, the portal key uses the passed position and any other key uses the
        // caster; every other choice uses the target's position.
        var composePos = _choosePos == eChooseTarget.pick_caster
            ? key == _key_portal ? pos : caster.rTrans.position
            : target.rTrans.position;

        // One radius sizes both the AOE effect and the distance of each decoy from the centre.
        var radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
        if (_fxPfbAoe.loaded != null)
        {
            Game_ExFunc.instFxAOE(_fxPfbAoe.loaded, radius, Game_ExFunc.fitOnTerrain(composePos, float.MinValue));
        }

        var num = skill.rRunData.getPropInt(eRoleSkillPropType.summon);
        var initDir = Vector3.forward;
        // Gives an even angular step: with num 3 the step is 120, so the decoys sit at 120, 240
        // and 360 degrees from forward. With num 0 the step is infinite, but the loop then runs no
        // times.
        var offAngleRange = 360 / (float)num;
        var formLayer = (int)caster.getOppositeLayerE();
        // Destroys the previous batch while _enemyList still references it; clearing the list
        // first would leave those decoys alive and untracked.
        OnDestroy();
        _enemyList.Clear();
        for (var i = 0; i < num; i++)
        {
            initDir = initDir.rotateY(offAngleRange);
            var enemy = createFakeEnemy(caster, skill, getPos(composePos, initDir, radius), formLayer);
            fakeEnemyEnter(enemy);
            _enemyList.Add(enemy);
        }
    }

    /// <summary>
    /// Projects the point onto the terrain. If the game does not accept it as a standing spot,
    /// findLineBlockedPos takes the position where the line from the centre gets blocked, and that
    /// position is projected again.
    /// </summary>
    private Vector3 getPos(Vector3 pos, Vector3 dir, float radius)
    {
        var ret = (pos + dir * radius).fitOnTerrain();
        if (!Game_ExFunc.checkStandPosValid(ret))
        {
            ret = Game_ExFunc.findLineBlockedPos(pos, ret, 1f);
            ret = ret.fitOnTerrain();
        }

        return ret;
    }

    private void fakeEnemyEnter(Game_Role role)
    {
        createAniFakeEnemy(role);
        // Setup waits for the role's init event; disappear plus the enter clip keep the decoy
        // hidden while it arrives.
        role._evtInit += () =>
        {
            if (role.rAi != null)
                role.rAi.to(false);
            role.disappear();
            var track = role.changeAni(_clipEnter);
            // The clip's animation event spawns the enter effect on the ground under the decoy,
            // unless the decoy has already died.
            track.Event += (_, _) =>
            {
                if (role == null || !role.rIsAlive)
                {
                    return;
                }

                var pos = role.rTrans.position.fitOnTerrain();
                if (_fxPfbEnter.loaded != null)
                {
                    Object.Instantiate(_fxPfbEnter.loaded, pos, Quaternion.identity);
                }
            };
            // The lifetime countdown starts only after the enter clip completes, so a decoy lasts
            // the clip length plus _timeExisting.
            track.Complete += _ =>
            {
                if (role == null || !role.rIsAlive)
                {
                    return;
                }

                if (role.rAi != null)
                    role.rAi.to();

                role.rwIgnoreDamage = false;
                role.rwStealth = false;
                killSelf(role);
            };
        };
    }

    /// <summary>
    /// The animation object is parented to the role so it moves with it; its yaw is randomised
    /// within ±30 degrees so that decoys do not all face the same way.
    /// </summary>
    private void createAniFakeEnemy(Game_Role role)
    {
        var aniFakeEnemy = Object.Instantiate(_unityAniFakeEnemy.loaded, role.rTrans.position, Quaternion.identity);
        var connectRoleAni = aniFakeEnemy.GetComponent<ConnectRoleAnimation>();
        connectRoleAni.init(role);
        aniFakeEnemy.transform.localEulerAngles = new Vector3(0, Random.Range(-30f, 30f), 0);
        aniFakeEnemy.transform.SetParent(role.rTrans);
    }

    /// <summary>
    /// Level 1 and skill init come first; the level is then overwritten, either from the saved
    /// equipment string at index 1 of the source item data or from the caster's level, quality and
    /// power values. Drops are disabled and the decoy faces the same way as the caster.
    /// </summary>
    private Game_Role createFakeEnemy(Game_Role caster, Game_RoleSkill skill, Vector3 position, int layer)
    {
        var gameObj = Object.Instantiate(_pfbFakeEnemy.loaded, position, Quaternion.identity);
        gameObj.name = gameObj.name;
        gameObj.layer = layer;
        var enemy = gameObj.GetComponent<Game_Role>();
        enemy.setLv(1);
        enemy.initSkills(true);
        enemy.rwDropTpye = eRoleDropType.none;
        enemy.rwDir = caster.rwDir;

        if (skill.rwFromItemData != null)
        {
            var equip = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
            enemy.setLv(equip._lv, (int)equip._quality);
        }
        else
        {
            enemy.setLv(caster.rLv, caster.rQuality, caster.rExPower, caster.rEquipPower);
        }

        return enemy;
    }

    private void killSelf(Game_Role role)
    {
        // delayCall is bound to the role, and the callback checks again whether the decoy still
        // lives before acting.
        CommonCode.Ex.delayCall(role, _timeExisting, () =>
        {
            if (role == null || !role.rIsAlive)
            {
                return;
            }

            role.rwStealth = true;
            if (role.rAi != null)
                role.rAi.to(false);
            role.actionStop();
            role.clearBuffs();
            role.clearFreeze();
            // Setting runtime HP to -10 marks the decoy as dead without going through the normal
            // damage path.
            role.getFData().setProp(eRolePropType.rtHp, -10f);
            var track = role.changeAni(_clipDead);
            track.Complete += _ =>
            {
                // The decoy is deleted only after its death clip has finished.
                if (role != null) role.del();
            };
        });
    }

    /// <summary>
    /// Runs as Unity's destroy message and is also called directly by fire. Entries are walked
    /// backwards and null ones skipped; Unity's == also treats already destroyed objects as null.
    /// The list itself is cleared by fire, not here.
    /// </summary>
    private void OnDestroy()
    {
        if (_enemyList.Count < 1)
        {
            return;
        }

        for (var i = _enemyList.Count - 1; i > -1; i--)
        {
            var userData = _enemyList[i];
            if (userData == null)
                continue;
            userData.gameObject.safeDestory();
        }
    }
}

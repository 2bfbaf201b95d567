/*
 * Flies the caster onto a living target, then stacks a parasite buff on it with a Spine figure
 * pinned to a bone. A DOTween over _flyTime moves the caster. On completion it picks a bone by
 * stack count and target type and adds the buff. When the stack grew, it spawns the figure under
 * the buff with a skin named after the stack level mod 3. It then fires _endFire and an end effect
 * at that bone.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;
using Spine.Unity;
using Spine;
using DG.Tweening;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_Parasitism : Game_RoleSkillEvt
	{
		[Serializable]
		class BoneAndOffset
		{
			public string _bone;

			public Vector3 _offset;
		}

		[SerializeField]
		BoneAndOffset[] _parasitismPlayerBones = null;

		[SerializeField]
		BoneAndOffset[] _parasitismAllyBones = null;

		[SerializeField]
		RefGameObject _parasitismSpine = null;

		[SerializeField]
		RefGameObject _buffPfb = null;

		[SerializeField]
		RefGameObject _endFxPfb = null;

		[SerializeField]
		string _flyClip;

		[SerializeField]
		float _flyTime;

		[SerializeField]
		AnimationCurve _flyHeight;

		[SerializeField]
		string _endFire;

		public	override void		fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[ ] exData )
		{
			if(target == null || !target.rIsAlive)
				return;

			if (_flyClip.isNotNull() && role.hasAni(_flyClip))
				role.changeAni(_flyClip);

			var resPos = role.rTrans.position;
			DOTween.To(()=> 0f, (val) => {
				if (target)
				{
					// The lerp starts each tick from the already moved position, so most of the
					// approach happens early. Height is the target's hit height scaled by the
					// curve, not interpolated.
					resPos = Vector3.Lerp(resPos, target.rHitPos, val);
					resPos.y = target.rHitPos.y * _flyHeight.Evaluate(val);
					role.rTrans.position = resPos;
				}
			}, 1f, _flyTime).OnComplete(()=> {
				if (target == null || !target.rIsAlive)
					return;
				//获得寄生虫应该显示的层数
				var buff = target.hasBuff(_buffPfb.rResName);
				int overlapCnt = 0;
				if(buff)
					overlapCnt = buff.rOverlapLv % 3;
				
				//得到骨骼节点
				string parasitismBone = "hit";
				Vector3 parasitismOffset = Vector3.zero;
				if (target.rMisc._roleType == eRoleType.player)
				{
					parasitismBone = _parasitismPlayerBones[overlapCnt % _parasitismPlayerBones.Length]._bone;
					parasitismOffset = _parasitismPlayerBones[overlapCnt % _parasitismPlayerBones.Length]._offset;
				}
				else
				{
					parasitismBone = _parasitismAllyBones[overlapCnt % _parasitismAllyBones.Length]._bone;
					parasitismOffset = _parasitismAllyBones[overlapCnt % _parasitismAllyBones.Length]._offset;
				}


				// At the stack cap the buff is still added, but no new figure is made.
				if (buff == null || buff.rOverlapLv < buff.rCurOverlapMax)
				{
					buff = target.addBuff(_buffPfb.loaded, role, skill);
					var parasitism = GameObject.Instantiate<GameObject>(_parasitismSpine.loaded);
					parasitism.transform.parent = buff.rTrans;
					parasitism.transform.localRotation = Quaternion.identity;

					var boneFollower = parasitism.AddComponent<BoneFollower>();
					boneFollower.SkeletonRenderer = target.rAni;
					boneFollower.followBoneRotation = false;
					boneFollower.followSkeletonFlip = false;
					boneFollower.SetBone(parasitismBone);

					//增加从小到大的表现
					var parAni = parasitism.GetComponentInChildren<SkeletonAnimation>();
					parAni.PlayAnimation("huxi", true, null);
					// The skin uses the level after adding the buff, so it can differ from the
					// overlapCnt used to pick the bone.
					parAni.Skeleton.SetSkin((buff.rOverlapLv % 3).ToString());
					parAni.transform.localPosition = parasitismOffset;
				}
				else
				{
					target.addBuff(_buffPfb.loaded, role, skill);
				}

				//技能
				if (_endFire.isNotNull())
					skill.fireEvts(_endFire, role, target, skill, exData);

				if (_endFxPfb.loaded)
					_endFxPfb.loaded.instFx(target.getBonePos(parasitismBone));
			});
		}
	}
}

/*
 * A ScriptableObject holding tuning data for a season boss: death clip names, its monster config,
 * skill and effect prefab references, an HP rate, three entrance camera-shake configs with a
 * curve, sounds, and reward drop settings. Inst loads the asset from the Vals_SeasonBoss resource
 * on first access and caches it in a static field.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// @Summary: 赛季BossAI
	/// className: Vals_SeasonBoss
	/// </summary>
	[CreateAssetMenu(menuName = "Data/Vals_SeasonBoss")]
	public class Vals_SeasonBoss : ScriptableObject
	{
		private static Vals_SeasonBoss _inst;
		public static Vals_SeasonBoss Inst
		{
			get
			{
				if (_inst == null)
				{
					_inst = ResLoader.Load<Vals_SeasonBoss>("Vals_SeasonBoss");
				}
				return _inst;
			}
		}
		public string _deadClip;
		public string _deadLoopClip;
		public string _finalDeadLoopClip;
		public Data_Level_MonCfg _seasonBossCfg;
		public RefGameObject _finalTestSkill;
		public RefGameObject _startSmokeFxPfb;
		public RefGameObject _angryFxPfb;
		public float _HPRate;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake2;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake3;
		public AnimationCurve _enterShakeCurve;
		[Header("——音效——")]
		public Game_RoleAudio _sndOpenEye;
		public Game_RoleAudio _sndHalfHP;
		public Game_RoleAudio _sndDead;

		[Header("——奖励配置——")]
		public RandIntPack _bossItemNum = new RandIntPack();
		public Data_Level_DropItemCfg[] _bossItemCfgs = new Data_Level_DropItemCfg[] { };
		public string _bossLoot;
		public string _bossLootEx;
	}
}

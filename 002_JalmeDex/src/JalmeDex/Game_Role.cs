/*
 * Drives one battle role on a Spine skeleton. In Awake it sets up its animation component and, for
 * player roles, its element-charge and spell-dust helpers. In Start it binds the AI, registers
 * with GameRolesManager and starts its looping sound, and OnDestroy undoes these steps. The role's
 * facing comes from the rwDir setter: it flips the skeleton and tilts the body relative to the
 * camera. changeAni picks and restarts animations, and Spine animation events toggle stepping,
 * shake the camera or play footsteps. Special-status values, per-role damage immunity and counted
 * rune-tag skill immunity are stored here and read by other code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using System;
using Spine;
using Spine.Unity;

namespace JalmeDex{
	public partial class Game_Role : Game_Cell
	{
		#region 事件相关
		public System.Action<Game_Role> onBossDropItemEvent;
		public System.Action<Game_Role> bodySinkProxy;
		public System.Func<GameObject> dieEffectProxy;
		public System.Action<Game_Role> onBeforeKilled;
		public System.Action onDead;
		#endregion

		#region 字段
		public Sprite uiIcon;
		[Header("-Base Comps-")]
		[SerializeField] Game_RoleComp_Spine _ani;
		IGame_RoleAi _ai;
		[SerializeField] public Game_RoleComp_Misc _misc;
		[SerializeField] Vals_Audio_Cfg[] _audioCfg;
		[SerializeField] bool _isFriendly;
		[Header("-Game Props-")]
		[SerializeField] Game_Role_Property[] _initData;
		[SerializeField] Game_Role_PropertyRand[] _randData;
		[System.NonSerialized] public Season2.S2EffectAddData s2AddData;
		[System.NonSerialized] public SeasonProperty.SPSaveData[] _spSaveData;
		[SerializeField] Game_Role_SpStatusProperty[] _initSpStatus;
		Game_Role_SpStatusProperty[] _baseSpStatus;
		Game_Role_Property[] _baseData;
		Game_Role_Property[] _runData;
		Game_Role_Property[] _fData;
		[SerializeField] public CommonCode.RefGameObject[] _skills;
		[SerializeField] public CommonCode.RefGameObject[] _passiveSkills;
		[SerializeField] public CommonCode.RefGameObject[] _spSkills;
		Transform _trans;
		List<Game_RoleSkill> _rtSkills;
		Dictionary<string, Game_RoleSkill> _rtPassvieSkills;
		Dictionary<string, Game_RoleSkill> _rtSpSkills;
		Hashtable _rtLegends;
		Hashtable _rtPerks;
		int _lv;
		int _quality;
		float _exPower;
		float _equipPower;
		Vector3 _initScale;
		Game_RoleSkill _mainAttackSkill;
		string _mainAttackSkillName;
		Game_RoleEventManager _evtManager;
		public Vector3 killPos;
		float _originalAtkSpd;
		float _orignialCastSpd;
		Game_Role_ElemChargesMgr _roleElemChargesMgr;
		Game_Role_SpellDustManager _roleSpellDustMgr;
		/// <summary>
		/// Maps a direction's angle from the camera's right axis to a curve input, so 45° gives 0.5
		/// and 90° gives 1.0.
		/// </summary>
		const float _rotDivFactor = 0.5f / 45f;
		float _oldScreenDirX;
		float _targetBodyAngle;
		bool isMonSkillsAdded;
		string[] _equips;
		public const int mSkinLength = 4;
		string[] _skins;
		Hashtable _ehtBones;
		int _changeRtSkinCount;
		public static Game_Role_Property[] _playerBaseData;
		public static Game_Role_Property[] _playerRunData;
		public static Game_Role_Property[] _playerFData;
		public static Game_Role_Property[] _playerTempData;
		public System.Action onProcessSkillData;
		float _outBattleTime;
		public bool rwImmuneDamageAll;
		Game_RoleSkill _tempRepBaseSkill;
		Game_RoleSkill _repBaseSkill;
		float _runeCacheCleanTimer;
		bool _needRefresh;
		float _angryLostLock;
		float _keepHp;
		float _shieldRestoreLock;
		Game_Cell _uiStatus;
		bool onNoActiveDead;
		int _uiRefreshCounter;
		Tweener _fadeTween;
		List<stColorInfo> _colorList;
		Tweener _flashTween;
		float _flash_color_finish_time;
		Queue<GameObject> _arrowInStack;
		float _stackTimeStamp;
		Vector3 resPos;
		static int _taskEventKillCount;
		IEnumerator coBodySink;
		Game_RoleSkill _actionSkill;
		IEnumerator _coAction;
		IEnumerator _coFreeze;
		eRoleFreezeType _curFreezeStatus;
		eRoleFreezeBuffType _freezeBuffType;
		float _startTime;
		public System.Action<Game_RoleSkill> onFinishHitFly;
		public System.Action<Game_RoleSkill> onFinishHitFlySlip;
		object _forceAffector;
		Tweener _tweenFly;
		bool _isNoFight;
		public System.Action _onHitOnce;
		public System.Action _onKill;
		float _lastHitTimeStamp;
		int _seasonAchvScore;
		[SerializeField] string seasonDrop;
		bool needCheckMsg;
		float _lastMissTime;
		[SerializeField] int _exMon_SpBossLv;
		bool _isNatureMonster;
		Hashtable _skillExDatas;
		#endregion

		#region 基础
		/// <summary>
		/// These static members only forward to GameRolesManager and keep no state of their own.
		/// </summary>
		[System.Obsolete("请使用GameRolesManager.rRootTrans")]
		public static Transform rRootTrans{get=>GameRolesManager.rRootTrans;}
		[System.Obsolete("请使用GameRolesManager.rTeam_0")]
		public static HashSet<Game_Role> rTeam_0{get=>GameRolesManager.rTeam_0;}
		[System.Obsolete("请使用GameRolesManager.rTeam_1")]
		public static HashSet<Game_Role> rTeam_1{get=>GameRolesManager.rTeam_1;}
		public static HashSet<Game_Role> rTeam_0_temp{get=>GameRolesManager.rTeam_0_temp;}
		public static HashSet<Game_Role> rTeam_1_temp{get=>GameRolesManager.rTeam_1_temp;}
		
		private static void reg(Game_Role role) => GameRolesManager.reg(role);
		public static bool rIsPlayerTeam(Game_Role role) => GameRolesManager.rIsPlayerTeam(role);
		private static void remove(Game_Role role) => GameRolesManager.remove(role);
		private static void addGc(Game_Role role) => GameRolesManager.addGc(role);
		public static void clearAll(bool isSkipPlayer = true, bool bInstDel = false) => GameRolesManager.clearAll(isSkipPlayer, bInstDel);
		[System.Obsolete("请使用GameRolesManager.killAllMon()")] 
		public static void killAllMon() => GameRolesManager.killAllMon(); 
		#endregion

		#region 外界交互相关
		/// <summary>
		/// Built lazily on first read as one entry per eRoleSpStatusPropType index (46 slots). Each
		/// slot starts with an empty value and sortOrder -1, and then _initSpStatus entries
		/// overwrite their slots. If _initSpStatus has two entries of the same type, the later one
		/// wins.
		/// </summary>
		Game_Role_SpStatusProperty[] rBaseSpStatus{
			get{
				if(_baseSpStatus == null){
					_baseSpStatus = new Game_Role_SpStatusProperty[46];
					for(var i = 0; i < _baseSpStatus.Length; ++i){
						_baseSpStatus[i] = new Game_Role_SpStatusProperty{
							_type = (eRoleSpStatusPropType)i, _val="", _sortOrder=-1};
					}
					foreach(var ss in _initSpStatus){
						_baseSpStatus[(int)ss._type]._val = ss._val;
						_baseSpStatus[(int)ss._type]._sortOrder = ss._sortOrder;
					}
				}
				return _baseSpStatus;			 
			}
		}
		/// <summary>
		/// Rebuilt on every read from the base array, then overlaid with each rChangeSpStatus
		/// source. A change replaces a slot only when its sortOrder is strictly greater than the
		/// slot's current one. For example, a slot at order 2 ignores a change at order 1 or 2 but
		/// takes one at order 3. A default slot at -1 is replaced by any change at order 0 or
		/// above.
		/// </summary>
		public Game_Role_SpStatusProperty[] rFinalSpStatus{
			get{
				if(_finalSpStatus.Length != rBaseSpStatus.Length){
					_finalSpStatus = rBaseSpStatus.Clone() as Game_Role_SpStatusProperty[];
				}else{
					for(var i = 0; i < _finalSpStatus.Length; ++i){
						_finalSpStatus[i] = rBaseSpStatus[i];
					}
				} 

				if(rChangeSpStatus != null && rChangeSpStatus.Count>0){
					foreach(var item in rChangeSpStatus){
						var status = item.getSetSpStatus();
						if(status==null || status.Length < 1)continue;
						foreach(var ss in status){
							if(ss._sortOrder > _finalSpStatus[(int)ss._type]._sortOrder){
								_finalSpStatus[(int)ss._type]._val = ss._val;
								_finalSpStatus[(int)ss._type]._sortOrder = ss._sortOrder;
							}
						}
					}
				} 				
				return _finalSpStatus; 
			}
		}
		public bool isLockLvData;
		private Game_Role_Property[] _lvData = null;
		
		public Game_RoleSkill rMainAttckSkill{
			get{return _mainAttackSkill;}
		}
		public Game_RoleEventManager rEvtManager{
			get{ return _evtManager; }
		}

		/// <summary>
		/// A stored value below 0.001 counts as unset, so each read then falls back to the
		/// base-data atkSpd without caching it.
		/// </summary>
		public float rwOriginalAtkSpd{
			get{ 
				if(_originalAtkSpd<0.001f){
					return Ex.getProp(rBaseData, eRolePropType.atkSpd, this);
				}
				return _originalAtkSpd;
			}
			set{ _originalAtkSpd = value; }
		}

		/// <summary>
		/// Same rule as rwOriginalAtkSpd: a stored value under 0.001 falls back to the base castSpd
		/// on every read.
		/// </summary>
		public float rwOirginalCastSpd{
			get{
				if(_orignialCastSpd<0.001f){
					return Ex.getProp(rBaseData, eRolePropType.castSpd, this);
				}
				return _orignialCastSpd;
			}
			set{ _orignialCastSpd = value; }
		}
		public float rwBufferDamage{ get; set; }
		public bool rIsFriendly{get{return _isFriendly;}} 

		#endregion


		#region 初始化及参数相关
		/// <summary>
		/// The Guid, the parent under the shared role root and the initial scale are set before the
		/// sim-mode early return. A simulated role therefore has no event manager, animation setup
		/// or level-change hook.
		/// </summary>
		protected void Awake(){			 		
			_misc.Guid = Shimmer.GlobalClientID.GetID();

			_trans = transform;
			_trans.parent = GameRolesManager.rRootTrans;
			
			_initScale = _trans.localScale;			
			if(rwSimMode){
				//do nothin...
				return;
			}

			_evtManager = new Game_RoleEventManager();

			initAniComps();					 		

			rInitIgnoreDamage = rwIgnoreDamage;
			rInitStealth = rwStealth;
			if(_misc._uiHintDir != null){ Ex_GameObject.to(_misc._uiHintDir.gameObject, false); } 
			foreach(var ani in _ani._dead){ _deadAniList.Add(ani); }
			//--player specified vars..--
			if(_misc._roleType == eRoleType.player){
				initElemCharges();
				initSpellDusts();
				_rtLegends = new Hashtable();
				_rtPerks = new Hashtable();
			}

			// OnDestroy unsubscribes under the same _endOnLevelChange test, so the flag must not
			// change during the role's lifetime.
			if(_misc._endOnLevelChange){
				Game_Level.onChangeLevelEvent += OnChangeLevelEvent;
			}
		}

		private void OnChangeLevelEvent(){del();}


		public Game_Role_ElemChargesMgr rRoleElemChargesMgr{ get=>_roleElemChargesMgr; }
		Game_Role_SkillMgr _roleSkillMgr;
		public Game_Role_SkillMgr rRoleSkillMgr{ get{ return _roleSkillMgr ?? (_roleSkillMgr = new Game_Role_SkillMgr(this)); } }
		/// <summary>
		/// Runs only once a prefab is loaded and no manager exists yet. The manager is parented to
		/// this role, so Unity destroys it together with the role.
		/// </summary>
		void initElemCharges(){
			if(Vals.Inst._roleElemChargesMgr.loaded != null && _roleElemChargesMgr == null){
				var prefab = Vals.Inst._roleElemChargesMgr.loaded;
				_roleElemChargesMgr = Instantiate(prefab, this.transform)
					.GetComponent<Game_Role_ElemChargesMgr>();
				_roleElemChargesMgr.transform.position = getBonePos("root"); //默认头顶在root骨骼的位置...不会动画
				_roleElemChargesMgr.initElemCharges(this);
			}
		}

		public Game_Role_SpellDustManager rRoleSpellDustMgr{ get=>_roleSpellDustMgr; }
		/// <summary>
		/// The spell-dust manager is parented to the role's parent rather than the role, so it
		/// outlives the role unless OnDestroy destroys it explicitly. The role name is appended to
		/// tell siblings apart.
		/// </summary>
		void initSpellDusts(){
			if(Vals.Inst._roleSpellDustMgr.loaded != null && _roleSpellDustMgr == null){
				var prefab = Vals.Inst._roleSpellDustMgr.loaded;
				_roleSpellDustMgr = Instantiate(prefab, this.transform.parent)
					.GetComponent<Game_Role_SpellDustManager>();
				_roleSpellDustMgr.name += this.name;
				_roleSpellDustMgr.transform.position = getBonePos("root"); //默认头顶在root骨骼的位置...不会动画
				_roleSpellDustMgr.initSpellDust(this);
			}	
		}
		public event System.Action _evtInit; 
		
		/// <summary>
		/// The order matters: the AI is bound first, then the role is registered, and only then are
		/// _evtInit listeners told the role is ready.
		/// </summary>
		void Start(){
			_onDestroy = false;
			if(rwSimMode){return;}
			initBaseComps();
			GameRolesManager.reg(this);
			_evtInit?.Invoke(); 
			_isNatureMonster = Check.isNatureMonster(this); 
			
			// init audio...
			Ex.fmod_play_loop(this, "loop");
			
		}

		bool _onDestroy;
		public bool rOnDestory{ get=>_onDestroy; }

		void OnDestroy(){
			Ex.fmod_stop_loop(this, "loop");
			// The stand grid is released only while it still points at this role, so a grid
			// already taken by another role is left alone.
			if(
				rwStandGrid != null 
				&& rwStandGrid.rwObj == this
			){
				rwStandGrid.rwObj = null;
				rwStandGrid = null;
			}
			
			_onDestroy = true; 
			
			// 卸载多余的组件...
			if(_roleSpellDustMgr){
				_roleSpellDustMgr.gameObject.safeDestory();
			}	
			
			if(_misc._endOnLevelChange){
				Game_Level.onChangeLevelEvent -= OnChangeLevelEvent;
			}
			
			//删除ui状态
			if(_uiStatus != null){
				_uiStatus.gameObject.safeDestory();
				_uiStatus = null;
			}
			if(rwSimMode){return;}
			
			#region 卸载通信相关...
			// Team membership is read from the layer: any layer other than team_0 is treated as
			// team_1 here.
			if(gameObject.layer == Ex.toInt(eLayer.team_0)){
				GameRolesManager.rTeam_0_temp.Remove(this);				
			}else{
				GameRolesManager.rTeam_1_temp.Remove(this);
			}

			if(rwSummoner != null){
				rwSummoner.removeCell(this);
			}
			_trans.DOKill();
			GameRolesManager.remove(this);
			#endregion
		}

		public string rGameName{
			get{ return _gameName;}
		}

		public string rGameDesc{
			get{ return _gameDesc;}
			set{ _gameDesc = value;}
		}


		/// <summary>
		/// Falls back to the first SkeletonAnimation in the children when none is assigned. It then
		/// caches the renderer, a property block read from it, the direction helper and the
		/// skeleton's local position. The Spine event hook is added here, so it exists only for
		/// non-sim roles.
		/// </summary>
		void initAniComps(){
			if(_ani._comp == null) {
				_ani._comp = GetComponentInChildren<SkeletonAnimation>();
			}
			
			
			_ani.Init();
			_ani.SetCompOriFlip(_ani._comp.skeleton.FlipX);
			_ani._render = _ani._comp.GetComponent<MeshRenderer>();
			
			_ani._mpb = new MaterialPropertyBlock();
			_ani._render.GetPropertyBlock(_ani._mpb);
			_ani._bodyDir = _ani._comp.GetComponent<Ex_Dir2View>();
			_ani._skTrans =  _ani._render.transform;
			_ani._oriSkPos = _ani._skTrans.localPosition ;

			_ani._render.receiveShadows = false;
			_ani._render.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
			
			//curAniEvtProcess
			_ani._comp.state.Event += ani_baseEvt;
		    
			wBaseColor = _ani._baseColor;
		}

		/// <summary>
		/// The `this == null` test uses Unity's destroyed-object check. A role without an
		/// IGame_RoleAi component gets no AI. If final rtHp is below 0.01 at bind time, the AI is
		/// switched off at once.
		/// </summary>
		void initBaseComps(){
			if(this == null)return;
			
			_ai = GetComponent<IGame_RoleAi>();
			if(_ai == null)return;
			_ai.init(this);
			
			//do init data
			if(Ex.getProp(getFData(true), eRolePropType.rtHp, this) < 0.01f){
				_ai.to(false);
			}
		}

		/// <summary>
		/// "go" and "stop" gate _canStep. "zhendong" shakes the camera only when a shake time is
		/// configured. "step" plays a footstep unless the final data has moveStop set.
		/// </summary>
		void ani_baseEvt(TrackEntry trackEntry, Spine.Event e){
			var evtName = e.Data.Name;
			if(evtName == "go"){
				_canStep = true;
			}else if(evtName == "stop"){
				_canStep = false;
			}else if(evtName == "zhendong"){
				if(_ani._moveShakeTime>0f){
					Glb<Game_CamMgr>.Inst.hitShake(_ani._moveShakeTime, _ani._moveShakePower, _ani._moveShakeRate);
					return;
				}				
			}else if(evtName == "step"){
				if(Ex.getPropBool( getFData(false), eRolePropType.moveStop))return;
				Ex.fmod_play(this, "step");
			}
		}

		private List<Game_Role> _immuneRoleList;
		/// <summary>
		/// The list is created on first use, and adding the same role twice keeps a single entry.
		/// </summary>
		public void addImmuneRole(Game_Role role){
			if(_immuneRoleList == null){
				_immuneRoleList = new List<Game_Role>();
			}
			if(_immuneRoleList.Contains(role)){ return ; }
			_immuneRoleList.Add(role);
		}
		
		/// <summary>
		/// 移除指定角色的免疫状态
		/// </summary>
		/// <param name="role"></param>
		public void removeImmuneRole(Game_Role role){
			if(_immuneRoleList == null){ return; }
			_immuneRoleList.removeNull();
			if(role == null){ return; }
			if(!_immuneRoleList.Contains(role)){ return; }
			_immuneRoleList.Remove(role);
		}
		
		/// <summary>
		/// 清除角色免疫状态
		/// </summary>
		public void clearImmuneRole(){
			// Returns false when no role was ever added, because the list is still null.
			if(_immuneRoleList == null){ return; }
			_immuneRoleList.removeNull();
			_immuneRoleList.Clear();
		}
		
		/// <summary>
		/// 角色是否免疫指定角色
		/// </summary>
		/// <param name="role"></param>
		/// <returns></returns>
		public bool isImmuneRole(Game_Role role){
			if(_immuneRoleList == null){ return false; }
			if(!_immuneRoleList.Contains(role)){ return false; }
			return true;
		}
		
		//由秘文注入的肉鸽秘文...对特定类型的技能免伤...
		private Dictionary<string, int> _skillImmuneByRuneTagDic;
		/// <summary>
		/// 在免疫组中查找特定tag的秘文...
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public int GetTagInSkillImmuneDic(string tag)
		{
			// Gives 0 both when the dictionary was never created and when the tag is absent.
			int result = 0;
			_skillImmuneByRuneTagDic?.TryGetValue(tag, out result);
			return result;
		}
		
		/// <summary>
		/// 往免疫组添加一个tag
		/// </summary>
		/// <param name="tags"></param>
		public void addTagInSkillImmuneDic(string tags){
			// Each space-separated tag is reference-counted. "fire ice" gives fire=1 and ice=1,
			// and a second "fire" raises fire to 2.
			if(_skillImmuneByRuneTagDic == null){ _skillImmuneByRuneTagDic = new Dictionary<string, int>(); }
			foreach(string tag in tags.Split(' ')){
				int val=0;
				if(_skillImmuneByRuneTagDic.TryGetValue(tag, out val)){
					_skillImmuneByRuneTagDic[tag]=val+1;
				}else{
					_skillImmuneByRuneTagDic.Add(tag, 1);
				}
			}
		}
		
		/// <summary>
		/// 从免疫组移除tag
		/// </summary>
		/// <param name="tags"></param>
		public void removeTagInSkillImmuneDic(string tags){
			// Decrements each tag without removing its key. With fire=2, one removal leaves 1, so
			// the role stays immune to fire until the count drops to 0 or below.
			if(_skillImmuneByRuneTagDic == null){ return; }
			foreach(string tag in tags.Split(' ')){
				int val=0;
				if(_skillImmuneByRuneTagDic.TryGetValue(tag, out val)){
					_skillImmuneByRuneTagDic[tag]=val-1;
				}
			}
		}
		
		/// <summary>
		/// 检测技能是否被当前角色免疫，主要对应秘文中的技能类型免疫内容...
		/// </summary>
		/// <param name="skill"></param>
		/// <returns></returns>
		public bool isSkillImmue(Game_RoleSkill skill){
			// The "all" tag blocks every skill while its count is positive. Otherwise the skill is
			// blocked if any tag in its rRuneTypeAllowed list has a positive count.
			if(_skillImmuneByRuneTagDic == null){ return false; }
			int val=0;
			if(_skillImmuneByRuneTagDic.TryGetValue("all", out val) && val > 0){ return true; }
			foreach(string tag in skill.rRuneTypeAllowed.Split(' ')){
				if(_skillImmuneByRuneTagDic.TryGetValue(tag, out val) && val > 0){ return true; }
			}
			return false;
		}

		public bool rCanStep => _canStep;
		public string rCurAniName => _ani._comp.AnimationName;
		public string[] rCurMove{
			get{
				// Replacement configs are matched by the name of the currently loaded skeleton
				// data asset. With no configs, or no match, the default move clips are used.
				if(_ani._repAniCfg.Length < 1){
					return _ani._move;
				}else{
					var cfg = _ani._repAniCfg.find((val)=>val._skName == _ani._comp.skeletonDataAsset.name);
					if(cfg == null){
						return _ani._move;
					}else{
						return cfg._move;
					}
				}
			}
		}
		public float rCurMoveSpd {
			get{
				// Uses the same lookup as rCurMove, so the move clips and their base speed always
				// come from the same config.
				if(_ani._repAniCfg.Length < 1){
					return _ani._defScaleMove;
				}else{
					var cfg = _ani._repAniCfg.find((val)=>val._skName == _ani._comp.skeletonDataAsset.name);
					if(cfg == null){
						return _ani._defScaleMove;
					}else{
						return cfg._defScaleMove;
					}
				}
			}
		}
		
		public string getBaseAni(eAniTypeBase type = eAniTypeBase.stand){
			switch(type){
			case eAniTypeBase.move: return rCurMove.randGet(); 
			case eAniTypeBase.attack: return _ani._attack.randGet("da"); 
			case eAniTypeBase.hitFly:return _ani._hitFly;
			case eAniTypeBase.rise:return _ani._rise;
			default: return _ani._stand.randGet();
			}
		}

		/// <summary>
		/// Returns 0 when the clip is not found, so callers cannot tell a missing clip from a
		/// zero-length one.
		/// </summary>
		public float getAniDuration(string clipName=""){
			if(_ani==null){return 0f;}
			if(_ani._comp.skeleton.Data.FindAnimation(clipName) == null){
				return 0f;
			}else{
				return _ani._comp.skeleton.Data.FindAnimation(clipName).Duration;
			}
			
		} 

		public void doJumpToLevel(int _state){
			_ani.doJumpToLevel(_state);
		}

		public bool hasAni(string clipName){
			return _ani._comp.skeleton.Data.FindAnimation(clipName) != null;
		}

		public TrackEntry changeAni(string clipName = "", bool isLoop = true, bool endToStand = true){
			// While a death clip is playing, every change is refused and null is returned, so a
			// dying role keeps its death animation.
			if(_deadAniList.Contains(_ani._comp.AnimationName)){
				return null;
			}
			if(clipName.isNotNull() && !hasAni(clipName)){
				Ex.log(name, Color.red, "clipName,就是是不存在...");
				return null;
			}

			

			TrackEntry a;
			if(isLoop){
				a = null;
				// An empty clip name means "stand". If any stand clip is already playing, the
				// current track is returned without restarting it.
				if(clipName.isNull()){
					if(_ani._stand.contains(_ani._comp.AnimationName)){
						//如果是在站立指令，则不切换
						return _ani._comp.state.GetCurrent(0);
					}else{
						clipName = _ani._stand.randGet();
						a = _ani._comp.state.SetAnimation(0, clipName, isLoop);
						_ani.PlayAnimation(clipName, isLoop);
						if(!_canStep){_canStep = true;}
						return a;
					}
				}else{
					//如果有清理
					if(rCurMove.contains(clipName)){
						// Switching between move clips does not restart the animation. Only
						// entering a move from a non-move clip sets a new track.
						if(rCurMove.contains(_ani._comp.AnimationName)){
							//如果是在站立指令，则不切换
							return _ani._comp.state.GetCurrent(0);
						}else{
							a = _ani._comp.state.SetAnimation(0, clipName, isLoop);
							_ani.PlayAnimation(clipName, isLoop);
							if(!_canStep){_canStep = true;}
							
							// Playback speed follows actual movement: move speed divided by the
							// config's base speed, with the divisor passed through max with 0.1f.
							// For example, a move speed of 3 against a base of 1.5 plays the clip
							// at twice its speed.
							var moveSpd = getMoveSpd(false);
							var baseSpd = rCurMoveSpd.max(0.1f);
							var multipleSpd = moveSpd/baseSpd;
							a.TimeScale=multipleSpd;
							return a;
						}
					}else{
						if(clipName == _ani._comp.AnimationName){
							//如果是在站立指令，则不切换
							return _ani._comp.state.GetCurrent(0);
						}else{
							a = _ani._comp.state.SetAnimation(0, clipName, isLoop);
							_ani.PlayAnimation(clipName, isLoop);
							if(!_canStep){_canStep = true;}
							return a;
						}
					}
				}
			}
			
			
			//非循环的情况下
			if(clipName.isNull()){
				clipName = _ani._stand.randGet();
			}
			// Replaying the same one-shot clip clears the tracks first, so it starts again from
			// the beginning.
			if(clipName == _ani._comp.AnimationName){
				_ani._comp.state.ClearTracks();
			}
			a = _ani._comp.state.SetAnimation(0, clipName, isLoop);
			_ani.PlayAnimation(clipName, isLoop);
			if(!_canStep){_canStep = true;}
			
			// When the one-shot completes, a random stand clip loops, unless a death clip has
			// taken over by then.
			if(endToStand && _ani._stand.Length>0){
				a.Complete += (t)=>{
					if(_ani._dead.contains(_ani._comp.AnimationName)){
						return;
					}
					var defAni = _ani._stand.randGet();
					_ani._comp.state.SetAnimation(0, defAni, true);
					_ani.PlayAnimation(defAni, isLoop);
				};
			}
			return a;
		}

		public TrackEntry rCurAniTrack => _ani._comp.state.GetCurrent(0);
		public Spine.Animation rCurAnim {
			get{
				if(_ani._comp.AnimationName == null){return null;}
				return _ani._comp.skeleton.Data.FindAnimation(_ani._comp.AnimationName);
			}
		}

		public SkeletonAnimation rAni{ get{return _ani._comp;}}
		public Game_RoleComp_Spine rAniComp{get{return _ani;}}

		/// <summary>
		/// Reading the AI lazily binds it when it has not been bound yet, so this can run before
		/// Start.
		/// </summary>
		public IGame_RoleAi rAi{
			get{
				if(_ai == null){
					initBaseComps();
				}
				return _ai;
			}
		}
		public IGame_RoleAi wAi{
			set{_ai = value;}
		}

		public Game_RoleComp_Misc rMisc{get{return _misc;}}
		public Vals_Audio_Cfg[] rAudioCfg{ get=>_audioCfg; } 
		public Vector3 rwDir{
			get=>_dir;
			set{
				// A zero vector is ignored, so the last facing is kept. Without a camera manager
				// the direction is stored but the body does not turn.
				if(value == Vector3.zero)return;
				_dir = value;
				if(!Glb<Game_CamMgr>.hasInst)return;
			    float _rotAngleMaxDiv2 = Vals.Inst._roleRotAngleMax;
				AnimationCurve _rotCurve = Vals.Inst._curves._roleRotCurve;
				// Multiplying by the camera's world-to-local matrix turns the Vector3 into a
				// Vector4 with w of 0, so only the rotation applies and camera position is
				// ignored.
				var screenDir = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix*_dir;
				// Screen x between -0.1 and 0.1 is a dead zone, where both the flip and the target
				// tilt stay as they were.
				if(screenDir.x > 0.1f){
					// Crossing from left to right resets the extra Y rotation so the old side's
					// tilt does not carry over.
					if(_oldScreenDirX < 0){
						_ani._bodyDir.rwExYRot = 0f;
					}
					if(_misc._canFlip){
						_ani.SetAnimationFlip(_ani.comOriFlip);
					}

					// For example, a direction 45° from camera right gives rotFactor 0.5, and the
					// target angle is 0.5 × curve(0.5) × the configured maximum. The sign is
					// negative when the direction points into the screen (z > 0).
					var angleDir = Vector3.Angle(_dir , Glb<Game_CamMgr>.Inst.rTrans.right);						
					var rotFactor = angleDir*_rotDivFactor;
					var resultCurveValue = _rotCurve.Evaluate(rotFactor);
					if(screenDir.z > 0f){
						_targetBodyAngle = -rotFactor*resultCurveValue*_rotAngleMaxDiv2;
					}else{
						_targetBodyAngle = rotFactor*resultCurveValue*_rotAngleMaxDiv2;
					}
					_oldScreenDirX = screenDir.x;
				}else if(screenDir.x < -0.1f){
					if(_oldScreenDirX > 0){
						_ani._bodyDir.rwExYRot = 0f;
					}
					if(_misc._canFlip){
						_ani.SetAnimationFlip(!_ani.comOriFlip);
					}

					// Mirrors the right-facing case against the camera's left axis, with the signs
					// reversed.
					var angleDir = Vector3.Angle(_dir , -Glb<Game_CamMgr>.Inst.rTrans.right);						
					var rotFactor = angleDir*_rotDivFactor;
					var resultCurveValue = _rotCurve.Evaluate(rotFactor);
					if(screenDir.z > 0f){
						_targetBodyAngle = rotFactor*resultCurveValue*_rotAngleMaxDiv2;
					}else{
						_targetBodyAngle = -rotFactor*resultCurveValue*_rotAngleMaxDiv2;
					}
					_oldScreenDirX = screenDir.x;
				}
			}
		}
		public void showHintDir(bool bShow, Vector3 dir = default(Vector3)){
			if(_misc._uiHintDir == null)return;
			_misc._uiHintDir.gameObject.to(bShow);
			// A near-zero direction defaults to world right, so the hint always has a valid axis.
			if(dir.sqrMagnitude < 0.0001f){
				dir = Vector3.right;
			}
			_misc._uiHintDir.right = dir;
		}

		#region 通信相关
		/// <summary>
		/// Squared distance on the horizontal plane only. A difference of (3, 5, 4) gives 9 + 16 =
		/// 25, with the height of 5 ignored.
		/// </summary>
		public float sqrDisTo(Game_Role target)
		{
			Vector3 dif = target.rTrans.position - _trans.position;
			dif.y = 0f;
			return  dif.sqrMagnitude;
		}
		#endregion

		#endregion

		
		#region 数值枚举...
		#region base data
		
		Game_RoleSkill _summonSkill;

		//战斗统计相关
		[System.NonSerialized] public bool notAddKillCount;

		public System.Action onKillCallBack; 
		public System.Action onSkillCallBack;

		[Tooltip("作为boss时的出场相机Tag,没有设置则使用默认的")]
		public CameraStateChangeSet bossEnterCamSet;
		[Tooltip("boss战斗时的相机设定Tag（通用流程用）,没有设置则使用默认的")]
		public CameraStateChangeSet bossFightCamSet;
 
		
		
		#region action impact to other
		Dictionary<string, bool> _roleState;

		/// <summary>
		/// The flag is set before the role-type check, so a non-monster role is also marked as
		/// done.
		/// </summary>
		void addMonSkills(){
			isMonSkillsAdded = true;
			if(_misc._roleType != eRoleType.mon){return;}
			var skillData = Vals.Inst.getMonSkills(rwMonType,false);
			if(skillData == null){return;}//找不到改技能则忽略...
			// The monster-type passive skills from skillData[0] are appended after the role's own
			// passives, keeping the existing order at the front.
			var ntPassiveSkills = new CommonCode.RefGameObject[this._passiveSkills.Length + skillData[0].Count];
			int counterTemp = 0;
			foreach(var rg in this._passiveSkills){
				ntPassiveSkills[counterTemp++] = rg;
			}
			foreach(var rg in skillData[0]){
				ntPassiveSkills[counterTemp++] = rg;
			}
			this._passiveSkills = ntPassiveSkills;

			// Special skills from skillData[1] are appended the same way, but only when there are
			// any.
			if(skillData[1].Count > 0){
				CommonCode.RefGameObject[] ntSpSkills = new CommonCode.RefGameObject[this._spSkills.Length + skillData[1].Count];
				counterTemp = 0;
				foreach(var rg in this._spSkills){
					ntSpSkills[counterTemp++] = rg;
				} 
				foreach(var item in skillData[1]){
					ntSpSkills[counterTemp++] = item;
				}
				this._spSkills = ntSpSkills;
			} 
		}
		
		#endregion
		#endregion

		#region 技能相关
		/// <summary>
		/// Destroys the GameObject of each non-null runtime skill. The _rtSkills list itself is not
		/// cleared here.
		/// </summary>
		public void ClearRtSkills(){
			if(_rtSkills != null){
				foreach(var skill in _rtSkills){
					if(skill != null){
						skill.gameObject.safeDestory();
					}
				}
			} 
		}
		#endregion
		
		#endregion
	} 
}

/*
 * Moves the battle player with an on-screen stick and with WASD. A drag takes control only when
 * joystick mode is on and CanControl passes: the stick fades in, the player's AI switches to
 * manual control, and each Update calls MovePlayer with the stick vector that OnDrag keeps clamped
 * to radius. Ending the drag or losing focus runs ResetState, which fades the stick out and hands
 * control back. WASD runs every frame through the same ControlPlayer, MovePlayer and CancelControl
 * calls, tracked by its own _isDown flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JalmeDex;
using Spine.Unity;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
	public class JoystickHandler : MonoBehaviour, IPointerDownHandler
		, IPointerUpHandler
		, IPointerClickHandler
		, IDragHandler
		, IBeginDragHandler
		, IEndDragHandler
	{
		static JoystickHandler _instance;
		/// <summary>
		/// Creates one copy from the JoystickHandler resource on first access; later reads return
		/// it until that object is destroyed.
		/// </summary>
		public static JoystickHandler instance
        {
			get
            {
				if(_instance == null)
				{
					_instance = Instantiate(ResLoader.Load<JoystickHandler>("JoystickHandler"));
				}
				return _instance;
			}
        }
		public bool fixRoot = true;
		public RectTransform root;
		public RectTransform iconRoot;
		public CanvasGroup cg;
		public float fadeOutA = 0f;

		public bool followDrag = true;

		public float radius = 300;
		Vector2 _dirV;
		bool _inControl;
		float _beginTime;
		private void Start()
		{
			_isDown = false;
			GetComponent<Canvas>().worldCamera = Camera.main;
			cg.alpha = fadeOutA;
			if(Vals.Inst._versionType._curVersion == versionType.enMars)
				root.transform.localScale = Vector3.one * 0.5f;
			else
				root.transform.localScale = Vector3.one;
		}

		private void OnApplicationFocus(bool focus)
		{
			if (!focus)
			{
				// Losing focus ends joystick control, so Update stops moving the player while the
				// app is in the background.
				ResetState();
			}
		}

		public void Show()
        {
			gameObject.SetActive(true);
			_isDown = false;
        }
		public void Hide()
        {
			gameObject.SetActive(false);
        }
		#region unity event

		void IDragHandler.OnDrag(PointerEventData eventData)
		{
			if (!_inControl)
			{
				return;
			}
			RootFollowDrag(eventData);
			SetIconRootPos(eventData);
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{

		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{

		}
		void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
		{

		}
		#endregion
		#region func
		void ResetState()
        {
            if (!_inControl)
            {
				return;
            }
            _inControl = false;
			// DOFade only runs while the group is active in the hierarchy; otherwise alpha drops
			// to 0 at once.
			if (cg.gameObject.activeInHierarchy)
            {
				cg.DOFade(fadeOutA, 0.3f);
            }
            else
            {
				cg.alpha = 0f;
            }			
			ResetRootPos();
			CancelControl();
		}
		void SetRootPos(PointerEventData eventData)
        {
			RectTransform parent = root.parent as RectTransform;
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out pos);
			root.localPosition = pos;
		}
		void ResetRootPos()
        {
		}
		void RootFollowDrag(PointerEventData eventData)
        {
			if (fixRoot || !followDrag)
			{
				return;
			}
			RectTransform parent = root.parent as RectTransform;
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out pos);
			Vector2 rootPos = root.localPosition;
			Vector2 diff = pos - rootPos;
			// When the pointer is more than radius from the stick base, the base is pulled along
			// so the pointer sits exactly radius away: base (0,0), pointer (500,0) and radius 300
			// give a base of (200,0).
			if (diff.sqrMagnitude > radius * radius)
			{
				Vector2 radiusV = diff.normalized * radius;
				Vector2 newPos = pos - radiusV;
				root.localPosition = newPos;
			}
		}
		void SetIconRootPos(PointerEventData eventData)
        {
			RectTransform parent = root;
			Vector2 pos = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, eventData.position, eventData.pressEventCamera, out pos);
			// The pointer is taken in root's local space and clamped to radius: with radius 300,
			// (400,300) has length 500 and becomes (240,180). MovePlayer normalizes _dirV, so only
			// its direction matters.
			if (pos.sqrMagnitude > radius * radius)
			{
				pos = pos.normalized * radius;
			}
			iconRoot.localPosition = pos;
            _dirV = pos;
        }
		/// <summary>
		/// 控制主角
		/// </summary>
		void ControlPlayer()
		{
			Game_Role player = Game_Level.rwInst.rPlayer;
			if (player == null || !player.rIsAlive || player.rAi == null)
			{
				return;
			}
			Game_RoleAi_Player ai = (Game_RoleAi_Player)player.rAi;
			// A selected target other than the current one is dropped when manual control starts,
			// and _beginTime starts the one-second grace period that MovePlayer checks.
			if (ai.rwSelectTarget != null && ai.rwSelectTarget != ai.rwTarget)
            {
				ai.rwSelectTarget = null;
			}
			_beginTime = Time.time;
			ai.Control(true);

			player.rAi.freePosLock();
			// A running base skill is stopped here; MovePlayer does nothing while rActionSkill is
			// set.
			if(player.rActionSkill == player.rBaseSkill)
            {
				player.actionStop(null);
			}
		}
		bool CanControl()
		{
            // Control needs a level, an active Ui_Battle, a living player with an AI, and that AI
            // enabled; if any of these is missing, the result is false.
            if (Game_Level.rwInst == null)
            {
                return false;
            }
			if (Glb<Ui_Battle>.Inst == null || !Glb<Ui_Battle>.Inst.gameObject.activeInHierarchy)
			{
				return false;
			}
			Game_Role player = Game_Level.rwInst.rPlayer;
			if(player == null || !player.rIsAlive || player.rAi == null)
            {
				return false;
			}
			return player.rAi.enabled;
		}
		void CancelControl()
		{
			if (Game_Level.rwInst == null)
			{
				return;
			}
			Game_Role player = Game_Level.rwInst.rPlayer;
			if (player == null || !player.rIsAlive || player.rAi == null)
			{
				return;
			}
			Game_RoleAi_Player ai = (Game_RoleAi_Player)player.rAi;
			ai.Control(false);
			player.showHintDir(false, Vector3.zero);
			if (ai.rwTarget != null && ai.rwTarget == ai.rwSelectTarget)
			{
				ai.rwSelectTarget = ai.rwTarget;
			}
		}
		float getAtkDisToTarget(Game_Role target)
		{
			Game_Role player = Game_Level.rwInst.rPlayer;
			Vector3 diff = target.rTrans.position - player.rTrans.position;
			diff.y = 0;
			var dis = diff.sqrMagnitude;
			float atkDis = Ex.getProp(player.getFData(false), eRolePropType.atkDis, player);
			Game_RoleSkill skill = player.rBaseSkill;
			if (skill != null)
			{
				var skillV = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
				if (skillV > 0)
				{
					atkDis = skillV;
				}
			}
			// Returns the squared horizontal distance minus the squared reach, so a positive
			// result means out of range. Reach is the attack distance (the base skill's value when
			// above 0) plus both collision sizes, at least 1, plus 1: atkDis 2 and sizes 0.5 each
			// give 4, so a target 5 away gives 25 - 16 = 9.
			var disV = atkDis + player.rMisc._colSize + target.rMisc._colSize;
			disV = Mathf.Max(1, disV) + 1;
			return dis - disV * disV;
		}
		/// <summary>
		/// 移动主角
		/// </summary>
		void MovePlayer(Vector2 dirV)
		{
			Game_Role player = Game_Level.rwInst.rPlayer;
			if (player == null || player.rFreezeStatus != eRoleFreezeType.none || !player.rIsAlive || !player.rAi.enabled || player.rActionSkill != null)
			{
				return;
			}
			SkeletonAnimation ani = player.rAni;
			if (ani == null)
			{
				return;
			}
			Game_RoleAi_Player ai = (Game_RoleAi_Player)player.rAi;
            // While the locked target stays out of range for more than one second after
            // _beginTime, the lock is dropped; being in range keeps resetting _beginTime. With no
            // lock, the closest target is picked and marked.
            if (ai.rwSelectTarget != null && ai.rwTarget == ai.rwSelectTarget)
            {
				if (getAtkDisToTarget(ai.rwTarget) > 0)
				{
					var time = Time.time;
					if (_beginTime + 1f < time)
					{
						ai.rwSelectTarget = null;
					}
				}
				else
				{
					_beginTime = Time.time;
				}
			}
			else
            {
				ai.searchTarget_closest();
				Game_ExFunc.showCtrlHint(ai.rwTarget);
			}
			Vector3 oldPos = player.rTrans.position;
			// The stick vector is placed on the animation's local x/z plane and turned into a
			// world point; the horizontal offset from the player gives a unit direction, so
			// movement follows that transform's orientation, not the world axes.
			dirV = dirV.normalized * 10f;
			Vector3 worldPosV = new Vector3(dirV.x, 0f, dirV.y);
			Vector3 flyPos = ani.transform.TransformPoint(worldPosV);
			Vector3 diffPos = flyPos - oldPos;
			diffPos.y = 0;
			Vector3 dir = diffPos.normalized;
			player.rwDir = dir;
			var ms = player.getMoveSpd(true);
			// rwDir is already set, so a near-zero speed still turns the player without moving it.
			if (ms < 0.01f)
			{
				return;
			}
			float moveV = ms * Glb.rGameDTime;
			player.changeAni(player.getBaseAni(eAniTypeBase.move), true, true);
			Vector3 newPos = player.rTrans.position + (dir * moveV);
			{
                newPos = Game_ExFunc.fitOnTerrain(newPos, float.MinValue);
			}
            player.showHintDir(true, dir);
			// For an invalid stand spot, moveWithWall supplies a position and direction along the
			// wall; when it returns null the player stays put this frame.
			if (!Game_ExFunc.checkStandPosValid(newPos))
			{
				var rt = Game_ExFunc.moveWithWall(player.rTrans.position, dir, moveV);
				if (rt == null)
				{

					return;
				}
				newPos = rt.Item1;
				player.rwDir = rt.Item2;
			}
			player.rTrans.position = newPos;
		}

        private void Update()
        {
            // With joystick mode off or control refused, the stick is hidden and any drag control
            // is cancelled; WASD is still checked every frame.
            if (!Game_SaveLoad.isJoystick || !CanControl())
            {
                cg.gameObject.SetActive(false);
				cg.alpha = 0f;
				if (_inControl)
				{
					_inControl = false;
					CancelControl();
				}
			}
            else
            {
                cg.gameObject.SetActive(true);
				if (_inControl)
				{
					MovePlayer(_dirV);
				}
            }
			WASDMove();
		}
		bool _isDown = false;
		Vector2 _moveDir = Vector2.zero;
        void WASDMove()
        {
            if (!CanControl())
            {
                if (_isDown)
                {
					_isDown = false;
					ResetRootPos();
					CancelControl();
				}
                return;
            }
            if (!_isDown)
            {
                // The first press only takes control and returns, so movement starts on the next
                // frame, using the Horizontal and Vertical axes for direction.
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D))
                {
                    _isDown = true;
                    ControlPlayer();
					return;
				}
			}
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D))
            {
				_moveDir.x = Input.GetAxis("Horizontal");
				_moveDir.y = Input.GetAxis("Vertical");
				MovePlayer(_moveDir);
			}
            else
            {
                if (_isDown)
                {
					_isDown = false;
					ResetRootPos();
					CancelControl();
				}
				
			}
        }
        
        #endregion
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
			// A refused start leaves _inControl false, so OnDrag and Update ignore the rest of
			// this drag. With fixRoot false the base jumps to the touch point.
			if (!Game_SaveLoad.isJoystick || !CanControl())
            {
				return;
            }
			if (!fixRoot)
			{
				SetRootPos(eventData);
			}
			SetIconRootPos(eventData);
			cg.DOFade(1f, 0.3f);
			ControlPlayer();			
			_inControl = true;
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData)
		{
			ResetState();
		}
	}
}

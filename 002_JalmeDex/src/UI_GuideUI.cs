/*
 * Runs a one-time, multi-step tutorial overlay for a panel. Depending on its flags, Start or
 * OnEnable first checks the save data and the shared guide state. A coroutine then waits until the
 * level and player are ready, optionally sets the time scale near zero, and shows each configured
 * step through Ui_Guide in order, moving to the next step only when the current step's operation
 * succeeds. After the last step the guide key is saved as complete and the time scale is set back
 * to 1.
 */
using CommonCode;
using JalmeDex;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

public class UI_GuideUI : MonoBehaviour
{
    [SerializeField] string _guideKey;
    [SerializeField] GuideCfg[] cfgs;
    [SerializeField] bool _onEnable;
    [SerializeField] bool _onStart;
    private void Start()
    {
        if (_onStart)
        {
            checkGuide();
        }
    }
    private void OnEnable()
    {
        if (_onEnable)
        {
            checkGuide();
        }
    }
    private void checkGuide()
    {
        if (Game_SaveLoad.isGuideComplete(_guideKey))
        {
            return;
        }
        if (Ui_Guide.isInGuide())
        {
            return;
        }
        // StartCoroutine cannot run on an inactive GameObject, so in that case the guide is
        // skipped.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(coGuide());
        }
    }
    [SerializeField] bool _isOpTimeScale = true;
    IEnumerator coGuide()
    {
        // Polls every frame. It continues only when a level exists, its rMode fails Ex.isNotNull,
        // there is a player with an action skill, no other guide is showing, and the time scale is
        // above 0.01.
        while (!Game_Level.rwInst || (Ex.isNotNull(Game_Level.rwInst.rMode) || !Game_Level.rwInst.rPlayer || !Game_Level.rwInst.rPlayer.rActionSkill || Ui_Guide.isInGuide() || Time.timeScale <= 0.01f))
        {
            yield return null;
        }
        if (_isOpTimeScale)
        {
            // A tiny non-zero scale effectively pauses scaled time, which is why the step loop
            // uses realtime waits.
            Game_ExFunc.timeScaleSet(0.00001f);
        }

        for (int a = 0; a < cfgs.Length; a++)
        {
            GuideCfg cfg = cfgs[a];
            var rt = Ui_Guide_PosList.getRect(cfg._guidePosKey);
            var tarPos = rt != null ? rt.position : Vector3.zero;
            // A zero size means the size comes from the target: half the rect's size, so a 200x80
            // rect gives 100x40. The value is written back into the GuideCfg instance, so later
            // runs reuse it.
            if (cfg._guideSize == Vector3.zero && rt != null)
            {
                cfg._guideSize = rt.rect.size * 0.5f;
            }

            var size = cfg._guideSize;

            bool isReady = false;

            GuideInfos info = new GuideInfos(cfg._guideMsg);
            info.opType = GuideOpType.OpArea;
            info.posType = cfg._guidePos;
            // The operable area is passed as a pair: element 0 is the world position and element 1
            // is the size.
            info.opArea = new Vector3[] { tarPos, size };
            // Only this callback sets isReady, so the loop below waits until the player completes
            // this step's operation.
            info.onOpSucc = (data) => { isReady = true; };
            Ui_Guide.showGuide(info, EInputAction.None);

            while (!isReady)
            {
                yield return null;
            }

            // A realtime wait, because a scaled wait would barely advance while the time scale is
            // 0.00001.
            yield return new WaitForSecondsRealtime(0.05f);
        }
        yield return null;
        // With an empty cfgs array the guide is marked complete without showing anything.
        Game_SaveLoad.setGuideComplete(_guideKey);
        if (_isOpTimeScale)
        {
            Game_ExFunc.timeScaleSet(1f);
        }
    }
}

/// <summary>
/// One guide step: where the hint panel sits, its message, the key used to find the target rect in
/// Ui_Guide_PosList, and the highlight size (zero means it is derived from the rect).
/// </summary>
[System.Serializable]
public class GuideCfg
{
    public GuidePos _guidePos = GuidePos.RightDown;
    public string _guideMsg;
    public string _guidePosKey;
    public Vector3 _guideSize;
}

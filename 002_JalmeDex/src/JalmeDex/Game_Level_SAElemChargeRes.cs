/*
 * Holds inspector-set references for a level's element-charge setup, and on Start switches off the
 * battle sky-light object and the monster birth light effect so both begin inactive; the other
 * fields are only held here.
 */
using UnityEngine;

namespace JalmeDex
{
public class Game_Level_SAElemChargeRes : MonoBehaviour
{
    public float flashTime = 2f;
    public Season2.GlobalSkyColorAni battleLight;
    public GameObject monBirthLightEffect;
    public Vector3 birthLightOffSet;
    public CommonCode.RefGameObject refCrystalTrigger;
    public CommonCode.RefGameObject refHint;
    public CommonCode.RefGameObject refMaxHint;
    public CommonCode.RefGameObject refCrystalHint;
    public CommonCode.RefGameObject refCharging;
    public CommonCode.RefGameObject refElemCharge;

    void Start()
    {
        battleLight.gameObject.SetActive(false);
        monBirthLightEffect.SetActive(false);
    }
}
}

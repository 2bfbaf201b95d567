/*
 * Loads the Vals_GuideTalk resource on first use of Inst. It serves talk configs looked up by id
 * and the GuideManCfg that Vals_GuideMan reads.
 */
using UnityEngine;
using CommonCode;
using JalmeDex;

public class Vals_GuideTalk : MonoBehaviour
{
    private static Vals_GuideTalk _buf;
    public static Vals_GuideTalk Inst
    {
        get
        {
            if (_buf == null)
                _buf = ResLoader.Load<Vals_GuideTalk>("Vals_GuideTalk");
            return _buf;
        }
    }

    [SerializeField] private talkGuideCfg[] _guideCfgs;
    /// <summary>
    /// Matches _id by Equals against the given id.
    /// </summary>
    public talkGuideCfg getGuideCfg(int id)
    {
        return _guideCfgs.find(cfg => cfg._id.Equals(id));
    }

    [SerializeField] private Vals_GuideMan.GuideManCfg _guideManCfg;
    public Vals_GuideMan.GuideManCfg GuideManData
    {
        get
        {
            return _guideManCfg;
        }
    }
}

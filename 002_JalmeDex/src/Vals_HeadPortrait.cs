/*
 * Holds the head-portrait data, loaded as the Vals_HeadPortrait resource on first use of Inst.
 * Each entry has an id, texture, sprite, name and description. There is also a default entry and
 * the portrait box prefab reference. GetData looks entries up by id.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

using CommonCode;
using JalmeDex;
using Spine.Unity;

public class Vals_HeadPortrait : MonoBehaviour
{

    private static Vals_HeadPortrait _instance;
    public static Vals_HeadPortrait Inst
    {
        get
        {
            if (_instance == null)
                _instance = ResLoader.Load<Vals_HeadPortrait>("Vals_HeadPortrait");
            return _instance;
        }
    }

    [System.Serializable]
    public class HeadPortraitData
    {
        public string _headid;
        public Texture2D _icon;
        public Sprite _spriteIcon;
        public string _headName;
        public string _headDesc;
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality on _headid.
    /// </summary>
    public HeadPortraitData GetData(string _headid)
    {
        return _data.find(val => val._headid == _headid);
    }

    [UnityEngine.SerializeField]
    public RefGameObject ui_HeadPortraitBox;
    [SerializeField] private HeadPortraitData[] _data;
    public HeadPortraitData mBaseProtrait; 
}

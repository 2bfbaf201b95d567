using DataNet;
using DG.Tweening;
using JsonFx.Json;
using Rewired;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if UNITY_EDITOR
using UnityEdits;
using UnityEditor.SceneManagement;

#endif
namespace JalmeDex
{
    public class Ui_RechargeDraw_AwardPanelItem : MonoBehaviour
    {
        public Image _icon;
        public Image _iconBg;
        public Text _textName;
        public Text _textNum;
    }
}

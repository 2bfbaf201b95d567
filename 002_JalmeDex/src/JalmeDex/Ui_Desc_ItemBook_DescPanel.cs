using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;


namespace JalmeDex
{
}

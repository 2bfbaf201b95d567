/*
 * Village points use CommonMapNode's map-node behaviour as it is, with nothing added or
 * overridden.
 */
using UnityEngine;
using JsonFx.Json;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Animation = Spine.Animation;
using Sirenix.OdinInspector;
using System.Collections.Concurrent;
using Debug = UnityEngine.Debug;
using DG.Tweening;
using CommonCode;
using Season2;
using FMODUnity;

namespace Season4
{
    public class VillageMapNode: CommonMapNode
    {
        
    }
}

/*
 * Serializable data holder with one string id field and no behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using System.Xml.Serialization;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    [Serializable]
    public class Data_AdvSmelt
    {
        public string _id;
    }
}

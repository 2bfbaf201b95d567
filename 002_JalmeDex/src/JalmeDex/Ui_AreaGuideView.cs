/*
 * Serializable holder pairing a view object with index and area numbers.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Ui_AreaGuideView
    {
        public GameObject view;
        public int index;
        public int area;
    }
}

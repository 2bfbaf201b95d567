/*
 * Data-only recipe prefab: it holds a material list, the item it produces and a cost stored as
 * ObscuredInt, all read through properties. Awake throws, so instancing one raises an exception.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_ItemBook : Game_Item
    {
        [Header( "------" )]
        [SerializeField] private BookItemCfg[]        _matList;
        [SerializeField] private BookItemCfg           _genItem;
        [SerializeField] private ObscuredInt           _cost;

        public BookItemCfg[] rMatList
        {
            get { return _matList; }
        }

        public BookItemCfg rGenItem
        {
            get { return _genItem; }
        }

        public ObscuredInt rCost
        {
            get { return _cost; }
        }


        void Awake()
        {
            throw new UnityException("book should not inst");
        }
    }
}

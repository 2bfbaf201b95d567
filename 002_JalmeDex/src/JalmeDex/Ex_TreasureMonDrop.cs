/*
 * A cell attached to a monster role. When the object is destroyed, it sends a colon-separated
 * record of its drop count through Game_ExFunc.sendGa and saves the game if auto-save is allowed.
 */
using System.Text;
using CommonCode;
using FMODUnity;
using UnityEngine;

namespace JalmeDex
{
    //击杀掉落宝石或者金币，有数量上限
   public class Ex_TreasureMonDrop : Game_Cell
    {
        [SerializeField]
        int _maxDrop = 1000;
        [SerializeField]
        bool _isDropGem;
        [SerializeField]
        ValMinMax _dropNumPerHit;
        [EventRef]
        public string _sndDrop;
        int dropCount;
        bool isSend;


        private Game_Role _role;

        void  Start()
        {
            // Expects a Game_Role on the same object and registers this cell with it.
            _role = GetComponent<Game_Role>();
            _role.addCell(this);
        }

        void OnDestroy()
        {
            // Nothing is sent or saved when no drops were counted.
            if (dropCount < 1)
            {
                return;
            }
            var str = new StringBuilder();
            str.Append("data");
            // For example, a gold drop count of 12 yields "data:goldMonDrop:12:" followed by the
            // role id.
            str.Append(":").Append(_isDropGem ? "gemMonDrop" : "goldMonDrop");
            str.Append(":").Append(dropCount);
            str.Append(":").Append(Game_SaveLoad.rwRoleId);
            Game_ExFunc.sendGa(str.ToString());
            if (SaveLoad._allowAutoSave)
            {
                Game_SaveLoad.save();
            }
        }
    }
}

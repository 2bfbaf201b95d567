/*
 * Holds serialized references and ids for one top dungeon cell, set up by other UI code.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Dungeon_TopCell : MonoBehaviour
    {
        public Image _frame;

        public Text _cellName;

        public Shadow _cellNameShadow;

        public string _dungeonId;

        public Ui_Dungeon_StarLevel _starLevel;

        public int _levelId;

        public Text _text_shardNum;

        
        private void Awake()
        {
            // Applied once, when the object awakes.
            _cellNameShadow.to(false);
        }

    }
}

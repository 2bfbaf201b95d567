/*
 * Lays out one equip and its runes in the buy panel. The equip row comes first. Runes are merged
 * by id into counted rows from a reusable pool, and the group's RectTransform height is set to the
 * total.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_BDRecommendation_Buy_Group : MonoBehaviour
    {
        [SerializeField] private Ui_BDRecommendation_Buy_Item _equipItem;
        [SerializeField] private Ui_BDRecommendation_Buy_Item _runeItem;
        /// <summary>
        /// Vertical gap added before each rune row in the height sum.
        /// </summary>
        [SerializeField] private float _spacing = 24.5f;
        private List<Ui_BDRecommendation_Buy_Item> _runeItemList = new();

        private void Start()
        {
            _runeItem.gameObject.SetActive(false);
        }

        public void Init(Vals_BDRecommendation.BDRecommendationEquipData data)
        {
            // Height sum example: equip row 80 and runes [a,a,b] of height 60 give two rows, so 80
            // + 2 × (24.5 + 60) = 249.
            var totalHeight = 0f;
            
            _equipItem.Init(data._equipId);
            totalHeight += ((RectTransform)_equipItem.transform).sizeDelta.y;

            // Counts repeats so each distinct rune id gets one row showing its count.
            Dictionary<string, int> idNumDic = new Dictionary<string, int>();
            for (int i = 0; i < data._runeId.Length; i++)
            {
                var id = data._runeId[i];
                if (idNumDic.ContainsKey(id))
                    idNumDic[id]++;
                else
                    idNumDic.Add(id, 1);
            }

            int index = 0;
            foreach (var i in _runeItemList)
            {
                i.gameObject.SetActive(false);
            }
            foreach (var i in idNumDic)
            {
                if (_runeItemList.Count <= index)
                {
                    var runeItem = Instantiate(_runeItem, _runeItem.transform.parent);
                    _runeItemList.Add(runeItem);
                }
                    
                _runeItemList[index].Init(i.Key, i.Value);
                totalHeight += _spacing + ((RectTransform)_runeItemList[index].transform).sizeDelta.y;
                index++;
            }

            // Only the height changes; the width stays as laid out.
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, totalHeight);
            gameObject.SetActive(true);
        }
    }
}

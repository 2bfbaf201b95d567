/*
 * Shows one equipped-property slot on the home page, switching its CustomUiState between empty,
 * equipped, max and notMax and showing the localised property name. BtnShow passes the stored slot
 * index back to the home page.
 */
using System;
using CommonCode;
using SeasonProperty;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SeasonProperty_HomePage_Item : MonoBehaviour
    {
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Text _textName;
        [SerializeField]
        private Ui_SeasonProperty_HomePage _root;
        private int _index;

        public void Init(SPSaveData saveData, int index)
        {
            _index = index;
            // Used for both a null save entry and an id that has no config; it applies the two
            // states in this order.
            Action failAction = () =>
            {
                _uiState.Change("empty");
                _uiState.Change("notMax");
            };

            if (saveData == null)
            {
                failAction();
                return;
            }
            var configData = SingletonConfig<SeasonProperty.SPConfig>.instance.GetData(saveData._id);
            if (configData == null)
            {
                failAction();
                return;
            }   

            // Only this path activates the object, so an empty card keeps whatever active state it
            // already had.
            _uiState.Change("equipped");
            gameObject.SetActive(true);
            // The max state depends on config.isMax for the saved value.
            _uiState.Change(configData.isMax(saveData._val) ? "max" : "notMax");

            _textName.textSetLocal(configData._name);
            _textName.MyBestFit();
        }

        public void BtnShow()
        {
            _root.ShowForge(_index);
        }
        
    }
}

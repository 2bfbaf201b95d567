/*
 * Test helper that builds a fake player's equipment from prefabs set in the inspector. Awake
 * publishes the instance through the static _testIns. createItemString turns each assigned prefab
 * into an equipment string with Game_ItemEquip.genNewEquip and places it in a six-slot array
 * indexed by eItemEquipType. useTestData reports the inspector switch.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Ex_TestFakePlayer : MonoBehaviour
    {
        //一定要用_testIns
        public static Ex_TestFakePlayer _testIns;
        void Awake()
        {
            Ex_TestFakePlayer._testIns = this;
        }

        public string[] createItemString()
        {
            // The array has six slots, so every eItemEquipType value used below must be less than
            // 6. Slots without a prefab stay null.
            var items = new string[6];
            string item = "";
            if (_weapon != null)
            {
                item = Game_ItemEquip.genNewEquip(_weapon.name, 1);
                items[(int)eItemEquipType.hand_one] = item;
                // A two-handed weapon fills both hand slots with the same string, and _assist is
                // then skipped even if it is set.
                if (_twoHand)
                {
                    items[(int)eItemEquipType.hand_other] = item;
                }
            }
            if (_assist != null && _twoHand == false)
            {
                item = Game_ItemEquip.genNewEquip(_assist.name, 1);
                items[(int)eItemEquipType.hand_other] = item;
            }
            if (_body != null)
            {
                item = Game_ItemEquip.genNewEquip(_body.name, 1);
                items[(int)eItemEquipType.body] = item;
            }
            if (_head != null)
            {
                item = Game_ItemEquip.genNewEquip(_head.name, 1);
                items[(int)eItemEquipType.head] = item;
            }
            if (_feet != null)
            {
                item = Game_ItemEquip.genNewEquip(_feet.name, 1);
                items[(int)eItemEquipType.feet] = item;
            }
            if (_misc != null)
            {
                item = Game_ItemEquip.genNewEquip(_misc.name, 1);
                items[(int)eItemEquipType.misc] = item;
            }

            return items;

        }

        /// <summary>
        /// Returns the inspector flag as set; nothing here changes it.
        /// </summary>
        public bool useTestData()
        {
            return _useTestData;
        }

        [SerializeField]
        private GameObject _weapon;
        [SerializeField]
        private GameObject _assist;
        [SerializeField]
        private GameObject _body;
        [SerializeField]
        private GameObject _head;
        [SerializeField]
        private GameObject _feet;
        [SerializeField]
        private GameObject _misc;
        [SerializeField]
        private bool _twoHand;
        [SerializeField]
        private bool _useTestData;




    }
}

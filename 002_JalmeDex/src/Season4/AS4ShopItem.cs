/*
 * Abstract base for shop entries; each subclass sets its own selected or unselected look in
 * Select.
 */
using UnityEngine;

namespace Season4
{
    public abstract class AS4ShopItem : MonoBehaviour
    {
        public abstract void Select(bool value);
    }
}

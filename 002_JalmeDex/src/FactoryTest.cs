/*
 * On Awake, creates two products by name through Factory and runs each one.
 */
using UnityEngine;
using CommonCode;

public class FactoryTest : MonoBehaviour
{
    void Awake()
    {
        (Factory.create("ProductCustomA") as IProductCustom).run();
        (Factory.create("ProductCustomB") as IProductCustom).run();
    }
}

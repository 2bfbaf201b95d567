/*
 * Minimal product with a static create method; run just writes a log line.
 */
using CommonCode;
using UnityEngine;

public class ProductCustomA : IProductCustom, IProduct
{
    static IProduct create(object[] msg)
    {
        return new ProductCustomA();
    }

    public void run()
    {
        Debug.Log("ProductCustomA run");
    }
}

/*
 * Minimal product with a static create method; run just writes a log line.
 */
using CommonCode;
using UnityEngine;

public class ProductCustomB : IProductCustom, IProduct
{
    static IProduct create(object[] msg)
    {
        return new ProductCustomB();
    }

    public void run()
    {
        Debug.Log("ProductCustomB run");
    }
}

/*
 * Castle node with no behaviour of its own beyond CommonMapNode.
 */
using UnityEngine;

namespace Season4
{
    public class CastleMapNode : CommonMapNode
    {
    }
}

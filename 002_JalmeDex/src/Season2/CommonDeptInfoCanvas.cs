/*
 * Concrete department info canvas that adds nothing to its base and carries its own Path
 * attribute.
 */
using DG.Tweening;
using JalmeDex;
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
    [Path("Canvas_S2/CommonDeptInfoCanvas", true, true)]
    public class CommonDeptInfoCanvas : AComDeptInfoCanvas<CommonDeptInfoCanvas>
    {

    }


}

/*
 * Concrete bar type for the suit list; all behaviour is inherited.
 */
using UnityEngine;

namespace Season2
{
    public class SuitItemBar : AComPropertyBar<SuitItemBar>
    {
    }
}

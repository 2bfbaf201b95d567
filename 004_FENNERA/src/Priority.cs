/*
 * Interface exposing a module name and an integer priority.
 */
using UnityEngine;

namespace FENNERA
{
    public interface Priority
    {
        string ModuleName { get; }
        int Priority { get; }
    }
}

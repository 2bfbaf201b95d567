using UnityEngine;

namespace JalmeDex
{
}

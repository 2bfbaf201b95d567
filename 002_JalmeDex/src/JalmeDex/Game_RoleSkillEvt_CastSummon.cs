using UnityEngine;
using CommonCode;
using Spine.Unity;

namespace JalmeDex {
}

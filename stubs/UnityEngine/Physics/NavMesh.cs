// Stand-in for Unity's UnityEngine.AI: there is no baked navigation mesh; an agent keeps its destination and speed and moves nowhere.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public Vector3 destination { get; set; }
        public bool SetDestination(Vector3 target) { destination = target; return false; }
    }
}

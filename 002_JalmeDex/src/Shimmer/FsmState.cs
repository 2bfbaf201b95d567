/*
 * Finite state machine that holds one IStateNode instance per node type, keyed by the type's
 * FullName. AddNode registers nodes and calls OnCreate on them, Run chooses and enters the entry
 * node, and ChangeState exits the current node and enters the next, passing its arguments to
 * OnEnter. Tick passes the frame time to the current node unless the machine is paused or
 * IsRecycle reports true. Dispose, also reached through Destroy, calls OnExit on every registered
 * node and empties the table. Init clears the table, so it has to come before AddNode.
 */
using System;
using System.Collections.Generic;

namespace Shimmer
{
    public class FsmState : SHEntity
    {
        /// <summary>
        /// Keyed by type FullName, so only one node per type can exist, and lookups by string, Type
        /// or generic argument all resolve to the same key.
        /// </summary>
        private readonly Dictionary<string, IStateNode> _dicNodes    = new Dictionary<string, IStateNode>();
        private          IStateNode                     _curNode;
        /// <summary>
        /// Equals the entry node after Run and the node just left after each ChangeState.
        /// </summary>
        private          IStateNode                     _preNode;

        private bool _isPause = false;
        
        /// <summary>
        /// 宿主对象
        /// </summary>
        public object Owner { get; private set; }

        /// <summary>
        /// 当前状态节点
        /// </summary>
        public string CurrentNode
        {
            get
            {
                return _curNode != null ? _curNode.GetType().FullName : string.Empty;
            }
        }

        public Type CurrentNodeType
        {
            get
            {
                return _curNode != null ? _curNode.GetType() : null;
            }
        }

        /// <summary>
        /// 前一个状态节点
        /// </summary>
        public string PreviousNode
        {
            get
            {
                return _preNode != null ? _preNode.GetType().FullName : string.Empty;
            }
        }

        public Type PreviousNodeType
        {
            get
            {
                return _preNode != null ? _preNode.GetType() : null;
            }
        }

        /// <summary>
        /// 初始化狀態機
        /// </summary>
        public void Init(object owner)
        {
            Owner   =  owner;
            _isPause = false;
            // Clears the table without calling OnExit on the nodes it held.
            _dicNodes.Clear();
            _curNode = null;
            _preNode = null;
        }

        /// <summary>
        /// 轮询状态机
        /// </summary>
        public void Tick(float deltaTime)
        {
            // With no current node the call does nothing.
            if(IsRecycle() || _isPause)return;
           
            _curNode?.OnTick(deltaTime);
        }
        
        public void Pause(bool isPause)
        {
            if(IsRecycle())return;
            _isPause = isPause;
            _curNode?.Pause(isPause);
        }

        /// <summary>
        /// 运行状态机
        /// </summary>
        public void Run<TNode>(params object[] val) where TNode : IStateNode
        {
            string typeName = typeof(TNode).FullName;
            Run(typeName,val);
        }


        /// <summary>
        /// 运行状态机
        /// </summary>
        public void Run(Type entryNode, params object[] val)
        {
            string typeName = entryNode.FullName;
            Run(typeName,val);
        }

        public void Run(string entryNode, params object[] val)
        {
            _curNode = TryGetNode(entryNode);
            // Right after Run the previous node equals the entry node; an unknown name leaves both
            // null, so later ChangeState calls return at once.
            _preNode = _curNode;
            if (_curNode == null)
            {
                UnityEngine.Debug.LogError("Not found entry node: " + entryNode);
                return;
            }

            _curNode.OnEnter(val);
        }

        /// <summary>
        /// 添加状态节点
        /// </summary>
        public void AddNode<TNode>() where TNode : IStateNode
        {
            // Activator.CreateInstance requires TNode to have a public parameterless constructor.
            IStateNode node = Activator.CreateInstance(typeof(TNode)) as IStateNode;
            AddNode(node);
        }

        public void AddNode(IStateNode stateNode)
        {
            if (stateNode == null)
            {
                UnityEngine.Debug.LogError($"Not found entry node: {stateNode}");
                return;
            }

            var typeName = stateNode.GetType().FullName;
            if (!_dicNodes.ContainsKey(typeName))
            {
                // OnCreate runs before the node is stored and only for a new type name; a
                // duplicate is logged and dropped without OnCreate.
                stateNode.OnCreate(this);
                _dicNodes.Add(typeName, stateNode);
            }
            else
            {
                UnityEngine.Debug.LogError("State node already existed : " + typeName);
            }
        }


        /// <summary>
        /// 切换状态节点
        /// </summary>
        public virtual void ChangeState<TNode>(params object[] val) where TNode : IStateNode
        {
            string typeName = typeof(TNode).FullName;
            ChangeState(typeName,val);
        }

        protected void ChangeState(System.Type nodeType, params object[] val)
        {
            string typeName =  nodeType.FullName;
            ChangeState(typeName,val);
        }

        private void ChangeState(string nodeName, params object[] val)
        {
            // Before a successful Run there is no current node, and the request is ignored without
            // a message.
            if (_curNode == null) return;
            if (string.IsNullOrEmpty(nodeName))
            {
                throw new System.ArgumentNullException();
            }

            var nextNode = TryGetNode(nodeName);
            if (nextNode == null)
            {
                UnityEngine.Debug.LogError("Can not found state node : " + nodeName);
                return;
            }

            // The previous node is recorded, the old node exits, then the new one enters with val;
            // changing to the current type exits and re-enters the same instance.
            _preNode = _curNode;
            _curNode.OnExit();
            _curNode = nextNode;
            _curNode.OnEnter(val);
        }


        /// <summary>
        /// 尝试获取状态节点
        /// </summary>
        public IStateNode TryGetNode(string nodeName)
        {
            _dicNodes.TryGetValue(nodeName, out IStateNode result);
            return result;
        }

        /// <summary>
        /// 是否有状态节点
        /// </summary>
        public bool Contains(string nodeName)
        {
            return _dicNodes.ContainsKey(nodeName);
        }

        /// <summary>
        /// 销毁所有节点和属性
        /// </summary>
        public void Dispose()
        {
            _curNode = null;
            _preNode = null;

            // OnExit runs on every registered node, not only on the current one; the current and
            // previous pointers are already null by this point.
            foreach (var node in _dicNodes.Values)
            {
                node.OnExit();
            }

            _dicNodes.Clear();
        }

        public override void Destroy()
        {
            Dispose();
            base.Destroy();
        }
    }
}

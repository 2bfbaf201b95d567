/*
 * Abstract MonoBehaviour base for observable models: subclasses expose state through view, change
 * it through ctrl, and call notify to pass its arguments to every _onChange subscriber.
 */
using System;

using UnityEngine;

namespace CommonCode {
    public abstract class Model : MonoBehaviour {
        // 观察者响应函数
        public event Action<object[]> _onChange;
        // 通知观察者
        protected void notify(params object[] e) {
            if (_onChange == null) {
                return;
            }
            _onChange(e);
        }
        // 获取观察者视图函数，外部查询详情，会返回所有被操作过的内容
        public abstract object view();
        // 命令更改数据，后续可被带上record思维，实现undo。
        public abstract object ctrl(params object[] e);
    }
}

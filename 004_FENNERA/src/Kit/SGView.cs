/*
 * Forms the view tree: each SGView pairs the layout node it inherits with an SGGraphic that
 * renders it. Visual properties are forwarded to the graphic. Children are kept both in subViews
 * and as graphic children at the same index, while the parent is held weakly. The graphic's update
 * callback solves layout and then calls OnUpdate, and its drawing callback calls DrawRect once for
 * each time IsNeedsRefresh is set. Hit testing descends from parent to child, topmost child first,
 * converting points between coordinate spaces, and touches rise back up through NextResponder with
 * their points converted into each parent's space.
 */
using System;
using System.Collections.Generic;
using FENNERA.Kit.Cassowary;
using FENNERA.Kit.Event;
using FENNERA.Kit.Layout;
using FENNERA.Kit.render;

namespace FENNERA.Kit
{
    /// <summary>
    /// 渲染视图
    /// </summary>
    public class SGView : SGViewLayout, SGResponder
    {
        /// <summary>
        /// Weak, so a child doesn't keep its parent alive; parents own their children through
        /// subViews.
        /// </summary>
        WeakReference<SGView> supViewWeakReference;
        /// <summary>
        /// Index order matches the graphic's children: higher indices are drawn on top and
        /// hit-tested first.
        /// </summary>
        List<SGView> subViews = new List<SGView>();
        SGGraphic graphic;

        public string Tag;

        /// <summary>
        /// 需要主动刷新（drawRect）
        /// </summary>
        protected bool IsNeedsRefresh = true;

        /// <summary>
        /// When false, PointInside fails, so this view and its whole subtree drop out of hit
        /// testing.
        /// </summary>
        private bool userInteractionEnabled = true;
        /// <summary>
        /// Checked only after no child was hit: false lets the touch pass through this view's own
        /// area.
        /// </summary>
        private bool allowHit = true;

        public SGView(SGRect frame = default(SGRect)) : base(frame)
        {
            // The graphic must exist before SyncGraphicFrame reads it.
            graphic = this.LoadGraphic();
            this.SyncGraphicFrame();
        }

        private SGGraphic LoadGraphic()
        {
            // The graphic is named after the runtime type, and its callbacks feed the update and
            // drawing paths below.
            SGGraphic value = new SGGraphic(this.GetType().Name, new SGGraphic.DelegateItem()
            {
                OnGraphicUpdateAction = OnGraphicUpdate,
                OnGraphicDrawingAction = OnGraphicDrawing,
            });
            return value;
        }

        private void SyncGraphicFrame()
        {
            var frame = this.Frame;
            graphic.Size = frame.Size;
            graphic.Position = frame.Origin;
        }


        /// <summary>
        /// 渲染组件
        /// </summary>
        internal SGGraphic Graphic
        {
            get { return graphic; }
        }

        /// <summary>
        /// 是否隐藏（不显示）
        /// </summary>
        public bool Hidden
        {
            get
            {
                return !graphic.IsActive;
            }
            set
            {
                graphic.IsActive = !value;
            }
        }

        /// <summary>
        /// 是否支持手势
        /// </summary>
        public bool UserInteractionEnabled
        {
            get
            {
                return userInteractionEnabled;
            }
            set
            {
                userInteractionEnabled = value;
            }
        }

        /// <summary>
        /// 穿透：{UserInteractionEnabled:true,AllowHit:false} 点击空白处穿透自己
        /// 穿透：{UserInteractionEnabled:false,AllowHit:false} 点击空白处和自己穿透
        /// 不穿透：{UserInteractionEnabled:true,AllowHit:true} 正常点击响应
        /// 不穿透：{UserInteractionEnabled:false,AllowHit:true} 点击空白处和子组件不穿透
        /// </summary>
        public bool AllowHit
        {
            get
            {
                return allowHit;
            }
            set
            {
                allowHit = value;
            }
        }

        /// <summary>
        /// 透明度
        /// </summary>
        public float Alpha
        {
            get
            {
                return graphic.Alpha;
            }
            set
            {
                graphic.Alpha = value;
            }
        }

        /// <summary>
        /// 剪切子组件超出本身的部分
        /// </summary>
        public bool ClipsToBounds
        {
            get
            {
                return graphic.ClipsToBounds;
            }
            set
            {
                graphic.ClipsToBounds = value;
            }
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public SGColor BackgroundColor
        {
            get
            {
                return graphic.BackgroundColor;
            }
            set
            {
                graphic.BackgroundColor = value;
            }
        }

        /// <summary>
        /// 圆角弧度 v1.1.0
        /// </summary>
        public float CornersRadius
        {
            get
            {
                return graphic.CornersRadius;
            }
            set
            {
                graphic.CornersRadius = value;
            }
        }

        /// <summary>
        /// 旋转的锚点
        /// </summary>
        public SGPoint Anchor
        {
            get
            {
                return graphic.Anchor;
            }
            set
            {
                graphic.Anchor = value;
            }
        }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public float Rotate
        {
            get
            {
                return graphic.Rotate;
            }
            set
            {
                graphic.Rotate = value;
            }
        }

        /// <summary>
        /// x轴镜像
        /// </summary>
        public float ScaleX
        {
            get
            {
                return graphic.ScaleX;
            }
            set
            {
                graphic.ScaleX = value;
            }
        }

        /// <summary>
        /// y轴镜像
        /// </summary>
        public float ScaleY
        {
            get
            {
                return graphic.ScaleY;
            }
            set
            {
                graphic.ScaleY = value;
            }
        }

        /// <summary>
        /// 父组件
        /// </summary>
        public SGView SuperView
        {
            get
            {
                SGView superView = null;
                if (supViewWeakReference != null)
                {
                    supViewWeakReference.TryGetTarget(out superView);
                }

                return superView;
            }
            private set
            {
                // Assigning the same parent returns before any hook runs.
                if(SuperView == value)
                {
                    return;
                }
                // The will-change hooks run while the old parent is still set, and the did-change
                // hooks run after the new reference is stored.
                this.SupViewLayoutWillChange();
                this.OnSupviewWillChange(value);

                if (value == null)
                {
                    supViewWeakReference = null;
                }
                else
                {
                    supViewWeakReference = new WeakReference<SGView>(value);
                }

                this.SupViewLayoutDidChange();
                this.OnSupviewDidChange();
            }
        }

        /// <summary>
        /// 子组件
        /// </summary>
        public SGView[] SubViews
        {
            get
            {
                // Returns a copy, so callers can add or remove views while iterating it; Destroy
                // depends on this.
                return subViews.ToArray();
            }
        }

        /// <summary>
        /// 根据tag获取子组件
        /// </summary>
        public SGView ViewForTag(string tag)
        {
            // Searches direct children only and returns the first match in index order.
            for (int i = 0; i < subViews.Count; i++)
            {
                SGView subView = subViews[i];
                if (subView.Tag == tag)
                {
                    return subView;
                }
            }

            return null;
        }

        /// <summary>
        /// 添加子组件
        /// </summary>
        public void AddSubView(SGView subView)
        {
            InsertSubView(subViews.Count, subView);
        }

        /// <summary>
        /// 插入子组件（层级越底下越先渲染，会被其他层级挡住）
        /// </summary>
        public virtual void InsertSubView(int index, SGView subView)
        {
            if(subView == this)
            {
                return;
            }
            // Detaches from any old parent first, so re-adding a child moves it: with [A, B, C],
            // InsertSubView(0, C) gives [C, A, B].
            subView.RemoveFromSuperView();

            // The index is clamped to 0..Count: with 3 children, -5 becomes 0 and 10 becomes 3.
            var insertIndex = Math.Min(Math.Max(index, 0), subViews.Count);
            subViews.Insert(insertIndex, subView);
            subView.SuperView = this;
            graphic.AddChildAt(subView.graphic, insertIndex);
        }

        /// <summary>
        /// 移除子组件
        /// </summary>
        public virtual void RemoveSubView(SGView subView)
        {
            // Only the actual parent can remove a child; any other call does nothing.
            if(subView.SuperView != this)
            {
                return;
            }

            // The parent link is cleared first, so the change hooks run while the child is still
            // in the list.
            subView.SuperView = null;
            subViews.Remove(subView);
            graphic.RemoveChild(subView.graphic);
        }

        /// <summary>
        /// 移除掉本身
        /// </summary>
        public void RemoveFromSuperView()
        {
            if (SuperView == null)
            {
                return;
            }

            SuperView.RemoveSubView(this);
        }

        /// <summary>
        /// 移除掉所有子组件
        /// </summary>
        public void RemoveAllSubView()
        {
            // RemoveFromSuperView calls RemoveSubView, which shrinks subViews during this loop, so
            // it walks from the end; Clear then drops anything left in the list.
            for (int i = subViews.Count - 1; i >= 0; i--)
            {
                subViews[i].RemoveFromSuperView();
            }
            subViews.Clear();
            // Clears the graphic's children as well, so both trees end up empty.
            graphic.RemoveAllChild();
        }

        /// <summary>
        /// 判断是不是某个组件的父组件栈
        /// </summary>
        public bool IsSupViewStack(SGView subView)
        {
            // Starts at subView itself, so IsSupViewStack(this) is true.
            SGView temp = subView;
            while (temp != null)
            {
                if(temp == this)
                {
                    return true;
                }
                temp = temp.SuperView;
            }

            return false;
        }

        protected override SGViewLayout SupViewLayout
        {
            get
            {
                return SuperView;
            }
        }

        protected override SGViewLayout[] SubViewLayouts
        {
            get
            {
                SGViewLayout[] layouts = subViews.ToArray();
                return layouts;
            }
        }

        void OnGraphicUpdate(int deltaTime)
        {
            // Layout is solved before OnUpdate in the same callback.
            if(HadLayoutSolver)
            {
                LayoutIfNeeded();
            }
            OnUpdate(deltaTime);
        }

        void OnGraphicDrawing(Func<SGGraphicAction> action)
        {
            // Runs DrawRect once for each time IsNeedsRefresh is set to true.
            if (!IsNeedsRefresh)
            {
                return;
            }
            IsNeedsRefresh = false;
            DrawRect(action, Bounds);
        }

        protected override void FrameDidChange()
        {
            // Every frame change is pushed on to the graphic's size and position.
            this.SyncGraphicFrame();
        }

        protected virtual void OnSupviewWillChange(SGView newView) { }

        protected virtual void OnSupviewDidChange() { }

        /// <summary>
        /// 每帧回调 ,只有在活跃的时候才会回调
        /// </summary>
        protected virtual void OnUpdate(int deltaTime) { }

        /// <summary>
        /// 刷新渲染,只在border、相关颜色或者相关图片变化的时候回调
        /// </summary>
        protected virtual void DrawRect(Func<SGGraphicAction> action, SGRect rect) { }

        /// <summary>
        /// point is passed down unchanged, while localPoint is converted into each child's space.
        /// If PointInside fails, the whole subtree is skipped, so parts of a child that lie outside
        /// its parent cannot be hit.
        /// </summary>
        public SGView HitText(SGPoint point, SGPoint localPoint)
        {
            if (!PointInside(localPoint))
            {
                return null;
            }

            // Walks from the last child to the first, so the topmost view wins.
            for (int i = subViews.Count - 1; i >= 0; i--)
            {
                SGView subview = subViews[i];

                SGPoint subLocalPoint = subview.SwitchPointFromSupView(this, localPoint);

                SGView hitView = subview.HitText(point, subLocalPoint);
                if (hitView != null)
                {
                    return hitView;
                }
            }

            if (!AllowHit)
            {
                return null;
            }

            return this;
        }

        protected bool PointInside(SGPoint localPoint)
        {
            if (Hidden)
            {
                return false;
            }

            // An alpha of 0.01 or below counts as invisible and can't be hit.
            if (Alpha <= 0.01f)
            {
                return false;
            }

            if (!UserInteractionEnabled)
            {
                return false;
            }

            // The edges count as inside: with a width of 100, X = 100 hits.
            if (localPoint.X < 0 ||
                localPoint .X > this.Width ||
                localPoint.Y < 0 ||
                localPoint.Y > this.Height)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 由父组件坐标转换为本组件坐标
        /// calculateRotation 传入false开启性能优化，跳过旋转计算
        /// </summary>
        public SGPoint SwitchPointFromSupView(SGView supView, SGPoint supViewPoint, bool calculateRotation = true)
        {
            if (this == supView)
            {
                return supViewPoint.Copy();
            }

            // Collects the chain from this view up to supView, not including supView.
            List<SGView> tempArray = CollectionPool<List<SGView>, SGView>.Get();

            SGView tempView = this;
            while (tempView != null && tempView != supView)
            {
                tempArray.Add(tempView);
                tempView = tempView.SuperView;
            }

            // If supView is not an ancestor, a default SGPoint is returned.
            if (tempView != supView)
            {
                return new SGPoint();
            }

            SGPoint localPoint = supViewPoint.Copy();

            // Goes from the outermost view down: it undoes each view's rotation about its anchor
            // in parent coordinates, then subtracts the view's origin. With no rotation, a parent
            // at (10, 20) and this view at (5, 5), the point (30, 40) becomes (20, 20) and then
            // (15, 15).
            for (int i = tempArray.Count - 1; i >= 0; i--)
            {
                SGView view = tempArray[i];

                float tempRotate = view.graphic.Rotate;
                if (calculateRotation && tempRotate != 0)
                {
                    SGPoint tempAnchor = view.graphic.Anchor;
                    float tempAnchorX = view.OriginX + view.Width * tempAnchor.X;
                    float tempAnchorY = view.OriginY + view.Height * tempAnchor.Y;
                    localPoint = SGPoint.PointInRotated(localPoint, new SGPoint(tempAnchorX, tempAnchorY), tempRotate);
                }

                localPoint = new SGPoint(localPoint.X - view.OriginX, localPoint.Y - view.OriginY);
            }

            tempArray.Clear();
            CollectionPool<List<SGView>, SGView>.Release(tempArray);
            return localPoint;
        }

        /// <summary>
        /// 转换为父组件坐标
        /// calculateRotation 传入false开启性能优化，跳过旋转计算
        /// </summary>
        public SGPoint SwitchPointToSupView(SGView supView, SGPoint localPoint, bool calculateRotation = true)
        {
            if (this == supView)
            {
                return localPoint.Copy();
            }

            List<SGView> tempArray = CollectionPool<List<SGView>, SGView>.Get();

            SGView tempView = this;
            while (tempView != null && tempView != supView)
            {
                tempArray.Add(tempView);
                tempView = tempView.SuperView;
            }

            if (tempView != supView)
            {
                return new SGPoint();
            }

            SGPoint tempPoint = localPoint.Copy();

            // The reverse path, from this view upward: add the origin, then rotate by -Rotate
            // about the anchor.
            for (int i = 0; i < tempArray.Count; i++)
            {
                SGView view = tempArray[i];
                tempPoint = new SGPoint(tempPoint.X + view.OriginX, tempPoint.Y + view.OriginY);

                float tempRotate = view.graphic.Rotate;
                if (calculateRotation && tempRotate != 0)
                {
                    SGPoint tempAnchor = view.graphic.Anchor;
                    float tempAnchorX = view.OriginX + view.Width * tempAnchor.X;
                    float tempAnchorY = view.OriginY + view.Height * tempAnchor.Y;
                    tempPoint = SGPoint.PointInRotated(tempPoint, new SGPoint(tempAnchorX, tempAnchorY), -tempRotate);
                }
            }

            tempArray.Clear();
            CollectionPool<List<SGView>, SGView>.Release(tempArray);
            return tempPoint;
        }

        /// <summary>
        /// 计算在当前view下的坐标转换到窗口后，被各级可视区域及屏幕裁切之后的坐标
        /// calculateRotation 传入false开启性能优化，跳过旋转计算
        /// </summary>
        public SGPoint SwitchClipPointToWindow(SGPoint localPoint, bool calculateRotation = true)
        {
            // The chain includes this view and every ancestor up to the root.
            List<SGView> tempArray = CollectionPool<List<SGView>, SGView>.Get();

            SGView tempView = this;
            while (tempView != null)
            {
                tempArray.Add(tempView);
                tempView = tempView.SuperView;
            }

            SGPoint tempPoint = localPoint.Copy();

            for (int i = 0; i < tempArray.Count; i++)
            {
                SGView view = tempArray[i];

                float tempRotate = view.graphic.Rotate;
                tempPoint = new SGPoint(tempPoint.X + view.OriginX, tempPoint.Y + view.OriginY);

                if (calculateRotation && tempRotate != 0)
                {
                    SGPoint tempAnchor = view.graphic.Anchor;
                    float tempAnchorX = view.OriginX + view.Width * tempAnchor.X;
                    float tempAnchorY = view.OriginY + view.Height * tempAnchor.Y;
                    tempPoint = SGPoint.PointInRotated(tempPoint, new SGPoint(tempAnchorX, tempAnchorY), -tempRotate);
                }

                // After each level the point is clamped to that view's frame: with an origin of 0
                // and MaxX 100, an X of 150 becomes 100.
                if (view.ClipsToBounds)
                {
                    tempPoint.X = Math.Max(view.OriginX, Math.Min(view.MaxX, tempPoint.X));
                    tempPoint.Y = Math.Max(view.OriginY, Math.Min(view.MaxY, tempPoint.Y));
                }
            }

            var screenSize = SGScreen.Size;

            // Finally the point is clamped to the screen, treating the root's space as screen
            // space.
            tempPoint.X = Math.Max(0, Math.Min(screenSize.Width, tempPoint.X));
            tempPoint.Y = Math.Max(0, Math.Min(screenSize.Height, tempPoint.Y));

            tempArray.Clear();
            CollectionPool<List<SGView>, SGView>.Release(tempArray);
            return tempPoint;
        }

        /// <summary>
        /// 下个响应者，手势传递
        /// </summary>
        public virtual SGResponder NextResponder
        {
            get
            {
                // Defaults to the parent view, so unhandled touches bubble up the tree.
                return this.SuperView;
            }
        }

        public virtual void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            var obj = NextResponder;
            if(obj == null)
            {
                return;
            }
            // Only localPoint is converted, into the parent's space; point is forwarded unchanged.
            SGPoint newLocalPoint = SwitchPointToSupView(this.SuperView, localPoint);
            obj.TouchesBegan(point, newLocalPoint);
        }

        public virtual void TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            var obj = NextResponder;
            if (obj == null)
            {
                return;
            }
            SGPoint newLocalPoint = SwitchPointToSupView(this.SuperView, localPoint);
            obj.TouchesMoved(point, newLocalPoint);
        }

        public virtual void TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            var obj = NextResponder;
            if (obj == null)
            {
                return;
            }
            SGPoint newLocalPoint = SwitchPointToSupView(this.SuperView, localPoint);
            obj.TouchesEnded(point, newLocalPoint);
        }

        public virtual void Destroy()
        {
            // Detaches itself, destroys its own graphic, then destroys each child from a copied
            // array, because each child's Destroy removes it from subViews.
            RemoveFromSuperView();
            Graphic.Destroy();

            SGView[] subs = this.SubViews;
            foreach(var sub in subs)
            {
                sub.Destroy();
            }
        }
    }
}

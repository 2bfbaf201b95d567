namespace FENNERA.Kit {
	/// <summary>
	/// ScrollView代理的基类,包含所有状态变更,继承后可以响应所关注的事件
	/// </summary>
    public abstract class SGScrollViewDelegateItem {
        /// <summary>
        /// 开始拖拽
        /// </summary>
        /// <param name="scrollView">Scroll view.</param>
        public virtual void ScrollViewWBeginDragging(SGScrollView scrollView) { }

		/// <summary>
		/// 滚动时执行
		/// </summary>
		/// <param name="scrollView">Scroll view.</param>
		public virtual void ScrollViewDidScroll(SGScrollView scrollView) { }

		/// <summary>
		/// 停止拖拽
		/// </summary>
		/// <param name="scrollView">Scroll view.</param>
		public virtual void ScrollViewDidEndDragging(SGScrollView scrollView) { }

        /// <summary>
        /// 开始自动滚动（不是拖拽引起）
        /// </summary>
        /// <param name="scrollView">Scroll view.</param>
        public virtual void ScrollViewWillBeginDecelerating(SGScrollView scrollView) { }


        /// <summary>
        /// 自动滚动完成
        /// </summary>
        /// <param name="scrollView">Scroll view.</param>
        public virtual void ScrollViewDidEndDecelerating(SGScrollView scrollView) { }
    }
}

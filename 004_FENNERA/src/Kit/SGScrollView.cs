/*
 * Scrolls a clipped content view by placing it at the negated content offset, turning touches into
 * drags and then into a decaying or paging motion. TouchesBegan records the start point and offset
 * and cancels any motion. TouchesMoved sets IsDragging and passes the dragged offset through
 * ScrollViewWillDragging, which applies the rubber-band limits. TouchesEnded sets IsDecelerating.
 * OnUpdate runs each frame: while dragging it samples a fling velocity from the offset change, and
 * while decelerating it drives one MovingObject per axis until both stop. State and offset changes
 * are reported through the delegate callbacks.
 */
using FENNERA.Kit.Cassowary;
using FENNERA.Kit.Event;
using FENNERA.Kit.Layout;
using System;
using System.Linq;

namespace FENNERA.Kit
{
	public class SGScrollView : SGView
	{
	
		public bool ScrollEnabled = true;


		public bool Bounces = true;

		private bool isDecelerating = false;

		private bool isDragging = false;

		/// <summary>
		/// Fling velocities sampled on each dragging frame and handed to the motion objects; reset
		/// to 0 when deceleration ends.
		/// </summary>
		private float dragHorDecelerating = 0;
		private float dragVerDecelerating = 0;

		private SGScrollViewDelegate Delegate;

		public bool PagingEnable;

		public bool AlwaysBounceVertical;

		public bool AlwaysBounceHorizontal;

		/// <summary>
		/// The content view's origin is the negated content offset and its size is ContentSize.
		/// </summary>
		SGScrollViewContentView contentView = new SGScrollViewContentView();

		/// <summary>
		/// Touch point and content offset captured at TouchesBegan; every drag position is measured
		/// from them.
		/// </summary>
		SGPoint beginPoint = SGPoint.Zero;

		SGPoint beginContentOffset = SGPoint.Zero;

		public SGScrollView( SGRect frame = default) : base(frame)
		{
			this.ClipsToBounds = true;
			
			this.AddSubView(contentView);
			
		}

		protected float MinInsetX
		{
            get
            {
				return 0;
            }
        }


		protected float MinInsetY
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// The largest offset that still shows content, never negative: content width 350 in a view
		/// 100 wide gives 250.
		/// </summary>
		protected float MaxInsetX
		{
			get
			{
				return Math.Max(0, ContentSizeWidth - Width);
			}
		}

		protected float MaxInsetY
		{
			get
			{
				return Math.Max(0, ContentSizeHeight - Height);
			}
		}

		void ScrollViewWillDragging(float x, float y)
        {
			float minInsetX = this.MinInsetX;
			float minInsetY = this.MinInsetY;
			float maxInsetX = this.MaxInsetX;
			float maxInsetY = this.MaxInsetY;

            // Past a limit the offset either rubber-bands or is clamped when bouncing is off on
            // this axis. While dragging, rubber-banding keeps a third of the overshoot, rounded:
            // maxInsetX 250 and x 280 give 260.
            if (x > maxInsetX)
            {
                if (BounceHorizontal())
                {
                    float dragDst = x - maxInsetX;

                    //非拖动时不应衰减
                    if (isDragging)
                    {
						dragDst = (float)Math.Round(dragDst / 3);
                    }

                    x = maxInsetX + dragDst ;
                }
                else
                {
                    x = maxInsetX;
                }
            }else if(x < minInsetX)
            {
				if (BounceHorizontal())
				{
					float dragDst = minInsetX - x;

                    //非拖动时不应衰减
                    if (isDragging)
                    {
						dragDst = (float)Math.Round(dragDst / 3);
                    }

					x = minInsetX - dragDst;
				}
				else
				{
					x = minInsetX;
				}
			}

			if (y > maxInsetY)
			{
				if (BounceVertical())
				{
					float dragDst = y - maxInsetY;

					//非拖动时不应衰减
					if (isDragging)
					{
						dragDst = (float)Math.Round(dragDst / 3);
					}

					y = maxInsetY + dragDst;
				}
				else
				{
					y = maxInsetY;
				}
			}
			else if (y < minInsetY)
			{
				if (BounceVertical())
				{
					float dragDst = minInsetY - y;

					//非拖动时不应衰减
					if (isDragging)
					{
						dragDst = (float)Math.Round(dragDst / 3);
					}

					y = minInsetY - dragDst;
				}
				else
				{
					y = minInsetY;
				}
			}

			this.SetContentOffset(x, y);
        }

		protected void SetContentOffset(float x, float y)
        {
			// An unchanged offset returns early, so no scroll callback fires.
			if(x == this.ContentOffsetX && y == this.ContentOffsetY)
            {
				return;
            }

			// Only the origin moves; the content size is kept.
			this.contentView.SetFrame(-x, -y, this.contentView.Width, this.contentView.Height);


			this.ScrollViewDidScroll();
        }

		public SGView ContentView
        {
            get
            {
				return contentView;
            }
        }

		

		public SGSize ContentSize
        {
            
            set
            {
				// The content view's origin is kept, so the current offset survives a size change;
				// an identical size is ignored.
				if(contentView.Width == value.Width && contentView.Height == value.Height)
                {
					return;
                }

				contentView.SetFrame(contentView.OriginX, contentView.OriginY, value.Width, value.Height);
            }

            get 
			{
				return contentView.Bounds.Size;
			}
        }

		public float ContentSizeWidth
        {
            get
            {
				return contentView.Width;
            }
        }

		public float ContentSizeHeight
		{
			get
			{
				return contentView.Height;
			}
		}

		public SGPoint ContentOffset
        {
            get
            {
				return new SGPoint(ContentOffsetX, ContentOffsetY);
            }
            set
            {
				SetContentOffset(value.X, value.Y);
            }
        }

		public float ContentOffsetX
        {
            get
            {
				return -contentView.OriginX;
			}
        }

		public float ContentOffsetY
		{
			get
			{
				return -contentView.OriginY;
			}
		}

		public bool IsDragging
        {
            get
            {
				return isDragging;
            }

			private set
            {
                // Begin and end callbacks fire only on an actual change.
                if (isDragging == value)
                {
					return;
                }

				isDragging = value;

                if (isDragging)
                {
					this.ScrollViewWBeginDragging();
                }
                else
                {
					this.ScrollViewDidEndDragging();
                }
            }
        }

		protected virtual bool BounceVertical()
        {
			// AlwaysBounceVertical forces bouncing; otherwise bouncing needs Bounces and content
			// taller than the view.
			return AlwaysBounceVertical || (Bounces && ContentSizeHeight > Height);
        }

		protected virtual bool BounceHorizontal()
        {
			return AlwaysBounceHorizontal || (Bounces && ContentSizeWidth > Width);
		}

		protected virtual float GetDragHorDecelerating()
        {
            // With bouncing off on this axis, no fling velocity is passed on for it.
            if (BounceHorizontal() == false)
            {
				return 0;
            }

			return this.dragHorDecelerating;
        }

		protected virtual float GetDragVerDecelerating()
		{
			if (BounceVertical() == false)
			{
				return 0;
			}

			return this.dragVerDecelerating;
		}
		


		//滚动视图开始拖动时激发
		protected virtual void ScrollViewWBeginDragging()
        {
			Delegate?.ScrollViewWBeginDragging(this);
        }

		//滚动视图正在滚动时激发
		protected virtual void ScrollViewDidScroll()
		{
			Delegate?.ScrollViewDidScroll(this);
		}


		//滚动视图停止拖动时激发
		protected virtual void ScrollViewDidEndDragging()
        {
			Delegate?.ScrollViewDidEndDragging(this);
		}

		//滚动视图开始减速时激发
		protected virtual void ScrollViewWillBeginDecelerating()
		{
			Delegate?.ScrollViewWillBeginDecelerating(this);
		}

		//滚动视图结束减速时激发
		protected virtual void ScrollViewDidEndDecelerating()
		{
			Delegate?.ScrollViewDidEndDecelerating(this);
		}
        


        protected override void OnUpdate(int deltaTime)
        {
            if (isDragging)
            {
                // Velocity is the offset moved since the previous frame: 10 units in 16 ms gives
                // 10 / 16 * 300 = 187.5. Its magnitude is then capped at 6000 with its sign kept.
                dragHorDecelerating = (this.ContentOffsetX - lastDragPositionX) / deltaTime * 300.0f;
                dragVerDecelerating = (this.ContentOffsetY - lastDragPositionY) / deltaTime * 300.0f;


                //限制最大Decelerating
                {
					float maxDecelerating = 6000f;
                    dragHorDecelerating = Math.Sign(dragHorDecelerating) * Math.Min(Math.Abs(dragHorDecelerating), maxDecelerating);
					dragVerDecelerating = Math.Sign(dragVerDecelerating) * Math.Min(Math.Abs(dragVerDecelerating), maxDecelerating);
                }
                

                // Keeps this frame's offset for the next sample; TouchesBegan seeds these values.
                lastDragPositionX = this.ContentOffsetX;
                lastDragPositionY = this.ContentOffsetY;
            }


            if (isDecelerating == false)
            {
                return;
            }

            
            float newPositionX = ContentOffsetX;
            float newPositionY = ContentOffsetY;


            // The motion objects are built on the first decelerating frame and are dropped when
            // IsDecelerating turns false.
            if (movingX == null && movingY == null)
            {
                float velocityX = this.GetDragHorDecelerating();
                float velocityY = this.GetDragVerDecelerating();

                if (PagingEnable == false)
                {
                    // Free scrolling starts at the current offset with the sampled velocity,
                    // limited to the inset range.
                    this.movingX = new MovingObject(velocityX, ContentOffsetX, this.MinInsetX, this.MaxInsetX, 2f, 50f, 60f);
                    this.movingY = new MovingObject(velocityY, ContentOffsetY, this.MinInsetY, this.MaxInsetY, 2f, 50f, 60f);
                }
                else
                {
                    float boundsWidth = this.Width;
                    float boundsHeight = this.Height;

                    // Index of the last page: content width 350 in a view 100 wide gives ceil(3.5)
                    // - 1 = 3. The v-prefixed values belong to X and the h-prefixed ones to Y.
                    int vMaxPage = (int)Math.Ceiling(ContentSizeWidth / boundsWidth) - 1;
                    int hMaxPage = (int)Math.Ceiling(ContentSizeHeight / boundsHeight) - 1;

                    int floorVPage = Math.Min(vMaxPage, Math.Max(0, (int)Math.Floor(ContentOffsetX / boundsWidth)));
                    int floorHPage = Math.Min(hMaxPage, Math.Max(0, (int)Math.Floor(ContentOffsetY / boundsHeight)));

                    int ceilVPage = Math.Min(vMaxPage, Math.Max(0, (int)Math.Ceiling(ContentOffsetX / boundsWidth)));
                    int ceilHPage = Math.Min(hMaxPage, Math.Max(0, (int)Math.Ceiling(ContentOffsetY / boundsHeight)));

                    // The ceiling page is chosen when the distance past the floor page plus a
                    // quarter of the velocity exceeds half a page. With width 100, offset 130 and
                    // floor page 1 this is 130 - 50 + v/4 = 80 + v/4, so page 2 needs v above 80.
                    float percentX = ContentOffsetX - (floorVPage - 0.5f) * boundsWidth + velocityX/4;
                         
                    float percentY = ContentOffsetY - (floorHPage - 0.5f) * boundsHeight + velocityY/4;

                    float pageX = floorVPage;
                    float pageY = floorHPage;

                    //根据速度和比例确定
                    if (percentX > boundsWidth)
                    {
                        pageX = ceilVPage;
                    }

                    if (percentY > boundsHeight)
                    {
                        pageY = ceilHPage;
                    }

                    pageX = Math.Max(0, Math.Min(pageX, vMaxPage));
                    pageY = Math.Max(0, Math.Min(pageY, hMaxPage));

                    float pagePosX = pageX * boundsWidth;
                    float pagePosY = pageY * boundsHeight;

                    // Each axis gets a zero-width range at the page position and no initial
                    // velocity. Stage 0 stops at once, and if the offset is off the page, the pull
                    // and bounce stages carry it there.
                    this.movingX = new MovingObject(0, ContentOffsetX, pagePosX, pagePosX, 2f, 50f, 60f);
                    this.movingY = new MovingObject(0, ContentOffsetY, pagePosY, pagePosY, 2f, 50f, 60f);
                }

            }


            // Both axes advance by the same frame time, and the combined position is applied in
            // one SetContentOffset.
            movingX.UpdatePosition(deltaTime);
            movingY.UpdatePosition(deltaTime);

            newPositionX = movingX.Position;
            newPositionY = movingY.Position;


            this.SetContentOffset(newPositionX, newPositionY);


            // Deceleration ends only once both axes have stopped.
            if (movingX.IsStop && movingY.IsStop)
            {
                this.IsDecelerating = false;
            }
        }

        public bool IsDecelerating
        {
            get
            {
				return isDecelerating;
            }

            private set
            {
                if (isDecelerating == value)
                {
					return;
                }

				isDecelerating = value;

                if (value)
                {
					this.ScrollViewWillBeginDecelerating();
                }
                else
                {
					// Clearing the motion objects and velocities lets the next deceleration start
					// fresh.
					this.movingX = null;
					this.movingY = null;
					this.dragHorDecelerating = 0;
					this.dragVerDecelerating = 0;
					this.ScrollViewDidEndDecelerating();
				}
            }
        }


		public override void TouchesBegan(SGPoint point,SGPoint localPoint)
        {
			this.beginPoint = localPoint;
			this.beginContentOffset = this.ContentOffset;
			this.lastDragPositionX = beginContentOffset.X;
			this.lastDragPositionY = beginContentOffset.Y;

			// A new touch halts any ongoing deceleration.
			this.IsDecelerating = false;
        }


		public override void TouchesMoved(SGPoint point,SGPoint localPoint)
        {
            if (ScrollEnabled)
            {
				this.IsDragging = true;

				// Moving the finger left or up raises the offset: a finger 30 units left of its
				// start with a start offset of 100 gives 130.
				float dragX = beginContentOffset.X + beginPoint.X - localPoint.X;
				float dragY = beginContentOffset.Y + beginPoint.Y - localPoint.Y;
				this.ScrollViewWillDragging(dragX, dragY);
			}
        }

		public override void TouchesEnded(SGPoint point,SGPoint localPoint)
        {
			this.IsDragging = false;
			// Ending a touch always starts deceleration. With zero velocity inside the range, both
			// axes stop on the first update.
			this.IsDecelerating = true;
		}

		/// <summary>
		/// Per-axis motion, non-null only while decelerating.
		/// </summary>
		MovingObject movingX;
        MovingObject movingY;

		float lastDragPositionX = 0;
		float lastDragPositionY = 0;

	}
}

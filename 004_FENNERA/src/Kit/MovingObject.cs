/*
 * Simulates one coordinate moving under drag that scales with velocity. Once it leaves
 * [MinPosition, MaxPosition], it is pulled back, bounces, and settles exactly on the bound it
 * crossed. The owner calls UpdatePosition each frame with the elapsed milliseconds and reads
 * Position until IsStop turns true. A private stage counter moves from free motion to pull back,
 * to a bounce toward a midpoint, to the return. Every stage integrates through motionConvert,
 * which also reports when the motion counts as stopped.
 */
using System;

namespace FENNERA.Kit
{
    public class MovingObject
    {
        float MotionCoefficient;
        float DragCoefficient;
        float BoundsCoefficient;

        /// <summary>
        /// 0 free motion, 1 pull back, 2 bounce toward boundsPoint, 3 return to the bound; the
        /// stage only moves forward.
        /// </summary>
        int currentStage;

        float boundsPoint = 0;

        public float Position { get; private set; }
        public float Velocity { get; private set; }

        public float MinPosition { get; private set; }
        public float MaxPosition { get; private set; }

        public bool IsStop { get; private set; }


        public MovingObject(float initialVelocity, float position, float minPosition, float maxPosition, float motionCoefficient, float dragCoefficient, float boundsCoefficient)
        {
            Velocity = initialVelocity;
            this.Position = position;
            this.MinPosition = minPosition;
            this.MaxPosition = maxPosition;
            this.MotionCoefficient = motionCoefficient;
            this.DragCoefficient = dragCoefficient;
            this.BoundsCoefficient = boundsCoefficient;
        }

        float MotionResistance()
        {
            return -MotionCoefficient * Velocity;
        }

        //向中间的拉力
        float PullAcceleration()
        {
			// The pull grows with the overshoot and points back inside: MaxPosition 100, Position
			// 110 and coefficient 50 give -500. Inside the range there is no pull.
			if (Position > this.MaxPosition)
            {
				return (MaxPosition - Position) * DragCoefficient; ;
            }


            if (Position < this.MinPosition)
            {
				return (MinPosition - Position) * DragCoefficient; ;
			}

			return 0;
		}

		float BounceAcceleration()
        {
			float accel = (boundsPoint - Position) * BoundsCoefficient;
			// The magnitude is raised to at least 40 so the approach does not stall near
			// boundsPoint: distance -2 with coefficient 60 gives -120, while distance -0.5 gives
			// -30, which becomes -40. Exactly at boundsPoint, Math.Sign yields 0.
			accel = Math.Sign(accel) * Math.Max(Math.Abs(accel), 40);

			return accel;
        }

        
        //根据加速度转换速度，位置
        bool motionConvert(float acceleration, float time)
        {
            // Constant acceleration over time seconds updates Velocity, then moves Position by the
            // average of old and new velocity: v 1000, a -2000, t 0.016 give v 968 and a move of
            // 15.744. Returns true when the velocity hits 0, falls below 0.1 without changing
            // sign, or changes sign.
            float originVelocity = Velocity;


            // vt = v0 + at
            float deletaVelocity = acceleration * time;

            Velocity = Velocity + deletaVelocity;

            // deltaS = (v0 + vt)/2*t 
            this.Position = Position + ((originVelocity + Velocity) / 2 * time);


            if (Velocity == 0)
            {
                return true;
            }

            // A start from zero velocity has sign 0, so any nonzero result counts as a sign change
            // and reports a stop.
            var originStage = Math.Sign(originVelocity);
            var newStage = Math.Sign(Velocity);


            //符号相同时，速度绝对值到0.1视为0
            if (originStage == newStage)
            {
                if (Math.Abs(Velocity) < 0.1)
                {
                    return true;
                }
            }
            else //符号变化视为0
            {
                return true;
            }


            return false;
        }

        public void UpdatePosition(int timeStep,bool isLog= false)
        {
            if (IsStop)
            {
                return;
            }


            float deltaTime = timeStep / (float)1000.0;

            switch (currentStage)
            {
                default:
                    break;


                case 0: //正常阻力
                        {
                            bool isStop = motionConvert(MotionResistance(), deltaTime);


                            // Leaving the range is checked before the stop flag, so an
                            // out-of-range object goes to stage 1 even if its velocity died; the
                            // new stage runs on the next call.
                            if (Position < MinPosition || Position > MaxPosition)
                            {

                                currentStage = 1;
                                break;
                            }

                            if (isStop)
                            {
                                IsStop = true;
                                this.Velocity = 0;
                                Position = Math.Max(this.MinPosition, Math.Min(this.Position, MaxPosition));
                                break;
                            }


                        }
                        break;


                case 1: //归位形式
                        {
                            // Drag and overshoot pull act together. When the velocity dies or
                            // reverses, boundsPoint becomes the midpoint between the position and
                            // the crossed bound: Position 120 past MaxPosition 100 gives 110.
                            if(motionConvert(MotionResistance() + PullAcceleration(),deltaTime))
                            {
                                currentStage = 2;

                                boundsPoint = (Position + (Position > MaxPosition? MaxPosition : MinPosition))/2;

                            }

                        }
                    break;

                case 2://反弹
                        {
                            motionConvert(BounceAcceleration(), deltaTime);

                            if (((Velocity < 0) && (Position < boundsPoint)) || ((Velocity > 0) && (Position > boundsPoint)))
                            {
                                currentStage = 3;
                                break;
                            }


                        }
                    break;
                case 3://回位

                        var originPosition = Position;

                        // Stops on a reported stop, or as soon as a step crosses back over the
                        // bound it started beyond, then snaps to that bound; that is MinPosition
                        // whenever the step did not start above MaxPosition.
                        if(motionConvert(BounceAcceleration(), deltaTime)||(originPosition >MaxPosition && Position <= MaxPosition)|| (originPosition < MinPosition && Position >= MinPosition))
                        {
                            IsStop = true;
                            Velocity = 0;
                            Position = originPosition > MaxPosition ? MaxPosition : MinPosition;
                        }

                        break;

            }

        }
    }
}

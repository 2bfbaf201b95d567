/*
 * Base for time-driven tweens. Update first counts up the delay and then advances a time stamp
 * according to the tween type. It then calls the subclass's onUpdate, which reads curvePercent,
 * the curve evaluated at time divided by duration. Awake computes the inverse of the duration
 * before calling onAwake.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CommonCode
{
public abstract class Tween : MonoBehaviour
{
	public enum eTweenType
	{
		Once,
		Loop,
		PingPong,
	}

	[SerializeField]
	protected float _delay;
	[SerializeField]
	protected float _duration = 1f;
	[SerializeField]
	protected AnimationCurve _curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	[SerializeField]
	protected eTweenType _tweenType;
	[SerializeField]
	protected bool	_randStartTime;
	[SerializeField]
	protected bool _replayOnEnable;
	[SerializeField]
	protected bool _useTimeScale = true;
	[SerializeField]
	UnityEvent _onEnd;

	//delay between call and start
	float _delayStamp;
	//real time
	float _timeStamp;
	//avoid devide
	float _mulFactor;
	//set once Update has run, so subclass Start has already run
	bool _hasUpdated;

	protected abstract void onAwake(); 
	protected abstract void onUpdate();

	void Awake()
	{
		_mulFactor = 1f / _duration;
		if(_randStartTime)
		{
			// The random start offset applies only from Awake; replay resets the time to 0.
			_timeStamp = UnityEngine.Random.Range(0f,_duration);
		}
		onAwake();
	}

	protected void OnEnable()
	{
		if(_replayOnEnable)
		{
			replay();
		}
	}

	/// <summary>
	/// Time advances with deltaTime, or with unscaledDeltaTime when _useTimeScale is false.
	/// </summary>
	void Update()
	{
		_hasUpdated = true;
		if(_delayStamp < _delay)
		{
			//延迟没结束,计算延迟
			if(_useTimeScale)
			{
				_delayStamp += Time.deltaTime;
			}
			else
			{
				_delayStamp += Time.unscaledDeltaTime;
			}
		}
		else
		{
			switch(_tweenType)
			{
			case eTweenType.Once:
			{
				// Once the time passes the duration, the next frame fires _onEnd and disables the
				// tween without a final onUpdate.
				if(_timeStamp>_duration)
				{
					//单次循环结束
					_onEnd.Invoke();
					this.enabled = false;
					return;
				}
				else
				{
					if(_useTimeScale)
					{
						_timeStamp += Time.deltaTime;
					}
					else
					{
						_timeStamp += Time.unscaledDeltaTime;
					}
					
					_curve.Evaluate(_timeStamp * _mulFactor);
				}
			}
				break;
			case eTweenType.Loop:
			{
				if(_useTimeScale)
				{
					_timeStamp += Time.deltaTime;
				}
				else
				{
					_timeStamp += Time.unscaledDeltaTime;
				}
				// The overshoot is kept: with duration 1, time 1.03 becomes 0.03.
				if(_timeStamp>_duration)
				{
					//单次循环结束
					_timeStamp -= _duration;
					_onEnd.Invoke();
				}
				_curve.Evaluate(_timeStamp * _mulFactor);
			}
				break;
			case eTweenType.PingPong:
			{
				if(_useTimeScale)
				{
					_timeStamp += Time.deltaTime;
				}
				else
				{
					_timeStamp += Time.unscaledDeltaTime;
				}
				// The time wraps to negative, and Abs mirrors it. With duration 1, time 1.02
				// becomes -0.98, which evaluates at 0.98. The curve therefore runs 0→1→0 over
				// 2×duration, and _onEnd fires once per cycle.
				if(_timeStamp>_duration)
				{
					//单次循环结束
					_timeStamp -= _duration*2;
					_onEnd.Invoke();
				}
				_curve.Evaluate(Mathf.Abs(_timeStamp * _mulFactor));
			}
				break;
			}
			onUpdate();
		}

	}

	protected float curvePercent
	{
		get
		{
			switch(_tweenType)
			{
			case eTweenType.Once:
				return _curve.Evaluate(_timeStamp * _mulFactor);
			case eTweenType.Loop:
				return _curve.Evaluate(_timeStamp * _mulFactor);
			case eTweenType.PingPong:
				return _curve.Evaluate(Mathf.Abs(_timeStamp * _mulFactor));
			}
			return 0;
		}
	}

	/// <summary>
	/// Restarts from zero delay and zero time, and applies the start value right away only if
	/// Update has already run.
	/// </summary>
	public virtual void replay()
	{
		this.enabled = true;
		_delayStamp = 0f;
		_timeStamp = 0f;
		if(_hasUpdated)
		{
			onUpdate();
		}
	}

	/// <summary>
	/// Calls Awake again to recompute the factor, which also reruns onAwake and any random start.
	/// </summary>
	public void setDuration( float newDuration )
	{
		_duration = newDuration;
		Awake();
	}
}	
}

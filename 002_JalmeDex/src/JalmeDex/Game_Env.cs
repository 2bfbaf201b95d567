/*
 * Keeps one active weather object at a time. changeWeather ends the current weather and, in the
 * callback given to end, loads and starts the prefab for the new id. _isInTween drops requests
 * made during the switch, and reset deletes the current weather.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public static class Game_Env
	{
		public static IGame_Weather _curWeather;

		private static bool _isInTween = false;
		private static string _lastWeatherName;

		public static void reset()
		{
			if (_curWeather != null)
			{
				_curWeather.del();
				_curWeather = null;
			}

			_isInTween = false;
			_lastWeatherName = "";
		}

		public static void changeWeather(string id)
		{
			if (_isInTween) return;

			if (id == _lastWeatherName) return;

			Action act = () =>
			{
				_curWeather = null;
				_lastWeatherName = id;
				// An empty id or "none" clears the weather. A missing prefab also leaves no
				// weather, but the id is still recorded, so repeating it is ignored.
				if (string.IsNullOrEmpty(id) || id == "none")
				{
					_isInTween = false;
					return;
				}

				var pfb = ResLoader.Load<GameObject>(string.Format("pfb/env/{0}", id));
				if (pfb != null)
				{
					var obj = GameObject.Instantiate(pfb).GetComponent<IGame_Weather>();
					obj.start();
					_curWeather = obj;
				}

				_isInTween = false;
			};

			if (_curWeather == null)
			{
				act();
			}
			else
			{
				_isInTween = true;
				_curWeather.end(act);
			}
		}
	}
}

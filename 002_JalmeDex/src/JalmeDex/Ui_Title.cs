/*
 * Title-screen buttons that each start the same next game state asynchronously, either with no
 * level or with one of three configured test level names. When the state change is refused, they
 * throw an exception naming the state object.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_Title : Ui_Generic
    {
        /// <summary>
        /// Only this object's name is used, as the key of the state to change to.
        /// </summary>
        [SerializeField] private GameObject _nextGameState = null;
        [SerializeField] private string _testLevel;
        [SerializeField] private string _testLevel_1;
        [SerializeField] private string _testLevel_2;
        public void ui_btnStart()
        {
            // changeAsync returns false when the state cannot be started, which is turned into an
            // exception here.
            if (!GameState.changeAsync(_nextGameState.name))
            {
                throw new UnityException("no start state : " + _nextGameState);
            }
        }

        public void ui_btnRooms()
        {
            if (!GameState.changeAsync(_nextGameState.name, _testLevel))
            {
                throw new UnityException("no start state : " + _nextGameState);
            }
        }

        public void ui_btnPath()
        {
            if (!GameState.changeAsync(_nextGameState.name,_testLevel_1))
            {
                throw new UnityException("no start state : " + _nextGameState);
            }
        }
        public void ui_btnPlains()
        {
            if (!GameState.changeAsync(_nextGameState.name, _testLevel_2))
            {
                throw new UnityException("no start state : " + _nextGameState);
            }
        }
    }
}

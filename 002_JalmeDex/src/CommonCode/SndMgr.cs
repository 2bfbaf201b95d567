/*
 * Plays three audio channels from serialized AudioSources: background music, a looping ambient
 * track and one-shot sound effects. Awake groups _bgmList into _bgmDict by key; changeBgm selects
 * a group, and Update starts a random clip from it after music stops and a gap of _bgmBlankTime
 * seconds. Music and ambient changes run through fade coroutines tracked in _coBgmfade and
 * _coAmbfade; a request made while one runs only updates the pending clip, which the coroutine
 * picks up before it ends. Sound effects are queued in _sndPlayBuf and flushed once per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CommonCode {
    public class SndMgr : MonoBehaviour {
        #region outer
        public static SndMgr Inst { 
            get {
                return Glb<SndMgr>.Inst;
            }
        }

        /// <summary>
        /// Inst returns null until this Awake has run; the volumes set on the AudioSources in the
        /// scene become the starting settings.
        /// </summary>
        private void Awake() {
            Glb<SndMgr>.Inst = this;
            _settingBgmVol = _bgm.volume;
            _settingAmbVol = _amb.volume;
            _settingSndVol = _snd.volume;

            _amb.loop = true;

            // BGM分类处理
            for (int i = 0; i < _bgmList.Length; i++) {
                KeyRefAudio keyAud = _bgmList[i];
                List<RefAudioClip> lst = Ex.getVal<string, List<RefAudioClip>>( _bgmDict, keyAud._key, null );
                if ( lst == null ) {
                    lst = new List<RefAudioClip>(8);
                    _bgmDict[ keyAud._key ] = lst;
                }
                lst.Add( keyAud._val );
            }
        }


        #region 外部调用
        // 设定/查询各通道音量(0~1)
        public float BgmVol {
            get {
                return _settingBgmVol;
            }
            set {
                _settingBgmVol = value;
                // The setting is kept either way, but the live volume changes only when no fade
                // runs, because the fade coroutine drives _bgm.volume and restores the setting
                // when it ends.
                if ( _coBgmfade == null ) {
                    _bgm.volume = value;
                }
            }
        }
        public float AmbVol {
            get {
                return _settingAmbVol;
            }
            set {
                _settingAmbVol = value;
                // Same rule as BgmVol, with the ambient fade coroutine.
                if ( _coAmbfade == null ) {
                    _amb.volume = value;
                }
            }
        }
        public float SndVol {
            get {
                return _settingSndVol;
            }
            set {
                // Sound effects have no fade, so the change applies at once.
                _settingSndVol = value;
                _snd.volume = value;
            }
        }
        // 开关音频消音
        // 消音时立即中止背景音乐播放
        public bool BgmMute {
            get {
                return _bgm.mute;
            }
            set {
                _bgm.mute = value;
                // Update never restarts music while muted; after unmuting, the zero gap lets it
                // start a clip on the next frame unless _endStop is set or a fade runs.
                if ( value ) {
                    _bgm.Stop();
                    _blankTimeLeft = 0;
                }
            }
        }
        public bool AmbMute {
            get {
                return _amb.mute;
            }
            set {
                _amb.mute = value;
            }
        }
        public bool SndMute {
            get {
                return _snd.mute;
            }
            set {
                _snd.mute = value;
            }
        }


        void Update() {
            // 同一个AudioClip的不同实例在同一时间调用PlayOneShot会受影响
            // 必须手动管理播放（延迟播放等）
            if ( _sndPlayBuf.Count > 0 ) {
                // Each clip plays once per frame at the last volume asked for it, and clearing
                // afterwards keeps anything from playing twice.
                foreach ( KeyValuePair<AudioClip, float> pair in _sndPlayBuf ) {
                    AudioClip clip = pair.Key;
                    float vol = pair.Value;
                    _snd.PlayOneShot( clip, vol );
                }
                _sndPlayBuf.Clear();
            }

            // Runs only while music is stopped and not muted. The gap timer counts down first;
            // then nothing happens if _endStop is set or a fade runs. A looping track is replayed,
            // otherwise a random clip of the current group starts, and the gap resets. With
            // _bgmBlankTime 10, about 10 seconds of silence follow each non-looping track.
            if ( !_bgm.isPlaying && !_bgm.mute ) {
                if ( _blankTimeLeft > 0 ) {
                    _blankTimeLeft -= Time.smoothDeltaTime;
                    return;
                }
                if ( _endStop ) {
                    return;
                }
                if ( _coBgmfade != null ) {
                    return;
                }

                if ( _loop && _bgm.loop ) {
                    playBgm( _bgm.clip );
                }
                else {
                    randBgm();
                }
                _blankTimeLeft = _bgmBlankTime;
            }
        }

        /// <summary>
        /// 切换到指定的一类BGM音乐
        /// </summary>
        /// <param name="targetBgmGrpKey">指定的BGM键</param>
        /// <param name="changeNow">是否立即切换，默认为否</param>
        /// <param name="sLoop">是否循环，默认为否</param>
        /// <param name="endStop">其次音乐播放完成后是否还自动播后续音乐</param>
        public void changeBgm(string targetBgmGrpKey, bool changeNow = false, bool sLoop = false, bool endStop = false) {
            // An unknown group key is ignored entirely, leaving loop and endStop as they were.
            // Without changeNow the current track keeps playing and the new group is used at the
            // next automatic pick.
            if ( Ex.getVal<string, List<RefAudioClip>>( _bgmDict, targetBgmGrpKey, null ) == null ) {
                return;
            }
            _curBgmGrpKey = targetBgmGrpKey;
            _loop = sLoop;
            _endStop = endStop;
            if (changeNow) {
                _blankTimeLeft = 0;
                randBgm();
            }
        }
        /// <summary>
        /// 切换到指定的BGM音乐
        /// </summary>
        /// <param name="clip">指定的BGM</param>
        /// <param name="sLoop">是否循环，默认为否</param>
        /// <param name="endStop">其次音乐播放完成后是否还自动播后续音乐</param>
        public void changeBgm(AudioClip clip, bool sLoop = false, bool endStop = false) {
            // Adopts the key of the first entry whose loaded clip is this one, so later automatic
            // picks come from that group; a clip found in no entry keeps the old group.
            for (int i = 0; i < _bgmList.Length; ++i) {
                KeyRefAudio pair = _bgmList[ i ];
                if (pair._val.loaded == clip) {
                    _curBgmGrpKey = pair._key;
                    break;
                }
            }
            _loop = sLoop;
            _endStop = endStop;
            playBgm(clip);
        }
        public void stopBgm(bool fadeOut = true, bool fadeIn = true) { //停止当前BGM
            // Cancels any running fade and starts one that fades out, when fadeOut is set and
            // music plays, and then plays nothing; fadeIn has no effect since no clip follows.
            // Update may still start a clip after the gap unless _endStop is set or music is
            // muted.
            _nextBgmClip = _muteClip;
            if ( _coBgmfade != null ) {
                StopCoroutine( _coBgmfade );
            }
            StartCoroutine( _coBgmfade = coBgmFade( fadeOut, fadeIn ) );
        }

        private void randBgm() {
            // An unknown or unset group key does nothing; picking the clip already playing leaves
            // it running.
            List<RefAudioClip> grp = Ex.getVal<string, List<RefAudioClip>>( _bgmDict, _curBgmGrpKey, null );
            if ( grp == null ) {
                return;
            }
            RefAudioClip clip = Ex.randGet(grp);
            playBgm( clip.loaded );
        }

        private void playBgm(AudioClip bgmClip) {
            // A null clip becomes the silence marker. During a fade only the pending clip is
            // replaced and the running coroutine chains to it. Otherwise a fade starts with
            // fade-out and fade-in only when music was playing, so a clip started from silence
            // begins at full volume.
            if ( _bgm.isPlaying && _bgm.clip == bgmClip ) {
                return;
            }
            if (bgmClip == null) {
                _nextBgmClip = _muteClip;
            }
            else {
                _nextBgmClip = bgmClip;
            }
            if ( _coBgmfade != null ) {
                return;
            }
            StartCoroutine( _coBgmfade = coBgmFade( _bgm.isPlaying, _bgm.isPlaying ) );
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="sndClip">播放音效声音</param>
        /// <param name="delay">播放音效延迟，不填表示马上播放</param>
        /// <param name="vol">声音大小（0~1）</param>
        public void playSnd(AudioClip sndClip, float delay = -1, float vol = 1) {
            if ( sndClip == null ) {
                return;
            }
            // A positive delay queues after a coroutine wait; zero or less queues for this frame.
            // Queuing by clip means two requests for one clip in a frame play once at the later
            // volume: 0.5 then 1 gives a single play at 1.
            if (delay > 0) {
                StartCoroutine( delaySnd( sndClip, delay, vol ) );
                return;
            }

            _sndPlayBuf[ sndClip ] = vol;
        }


        /// <summary>
        /// 播放环境音
        /// </summary>
        /// <param name="sndClip">播放环境音的声音</param>
        public void playAmbSnd(AudioClip sndClip) {
            // A null clip fades the ambient channel to silence; during a fade the newest request
            // replaces the pending one.
            if ( sndClip == null ) {
                _nextAmbClip = _muteClip;
            }
            else {
                _nextAmbClip = sndClip;
            }

            if ( _coAmbfade != null ) {
                return;
            }
            StartCoroutine( _coAmbfade = coAmbFade() );
        }
        #endregion

        #region private

        private IEnumerator coBgmFade(bool fadeOut, bool fadeIn) {
            if ( fadeOut && _bgmFadeTime > 0 && _bgm.isPlaying ) {
                // The rate comes from the current volume, so the fade-out takes about _bgmFadeTime
                // seconds: volume 0.6 with 3 seconds drops 0.2 per second. It also ends early if
                // playback stops.
                float fadeFactor = _bgm.volume / _bgmFadeTime; //FadeFactor是淡出的速度
                while ( _bgm.volume > 0 ) {
                    if ( !_bgm.isPlaying ) {
                        break;
                    }
                    _bgm.volume -= fadeFactor * Time.smoothDeltaTime;
                    yield return null;
                }
            }
            
            _bgm.Stop();
            // Restoring the set volume after stopping means the next clip, or the next fade-out,
            // starts from the user's setting.
            _bgm.volume = _settingBgmVol;

            if ( _nextBgmClip != null && _nextBgmClip != _muteClip ) {
                // A clip loops only when looping was asked for without endStop.
                if ( _loop && !_endStop ) {
                    _bgm.loop = true;
                }
                else {
                    _bgm.loop = false;
                }

                _bgm.clip = _nextBgmClip as AudioClip;
                _bgm.Play();
                // Clearing before the fade-in lets the check below detect a request made while
                // fading in.
                _nextBgmClip = null;
                if ( fadeIn && _bgmFadeTime > 0 ) {

                    // The volume rises from 0 to the setting over about _bgmFadeTime seconds, then
                    // the exact setting is applied to remove overshoot.
                    float fadeFactor = _settingBgmVol / _bgmFadeTime;
                    _bgm.volume = 0;
                    while ( _bgm.volume < _settingBgmVol ) {
                        if ( !_bgm.isPlaying ) {
                            break;
                        }
                        _bgm.volume += fadeFactor * Time.smoothDeltaTime; //当前的值加上fadeFacor乘以时间，即为渐变的过程
                        yield return null;
                    }
                    _bgm.volume = _settingBgmVol;
                }

                if ( _nextBgmClip != null ) {
                    // _coBgmfade is set to the new coroutine before this one ends, so it never
                    // reads null in between, and the track just started fades out before the next
                    // one.
                    StartCoroutine( _coBgmfade = coBgmFade( _bgm.isPlaying, _bgm.isPlaying ) );
                    yield break;
                }
            }
            else {
                // Silence marker or no request: nothing plays and the marker is consumed.
                _nextBgmClip = null;
            }
            _coBgmfade = null;
        }

        /// <summary>
        /// Same sequence as coBgmFade, but both fades always run when _ambFadeTime is positive, and
        /// the loop flag set in Awake is left as is.
        /// </summary>
        private IEnumerator coAmbFade() {
            if ( _ambFadeTime > 0 && _amb.isPlaying ) {
                float fadeFactor = _amb.volume / _ambFadeTime; //FadeFactor是淡出的速度
                while ( _amb.volume > 0 ) {
                    if ( !_amb.isPlaying ) {
                        break;
                    }
                    _amb.volume -= fadeFactor * Time.smoothDeltaTime;
                    yield return null;
                }
            }

            _amb.Stop();
            _amb.volume = _settingAmbVol;

            if ( _nextAmbClip != null && _nextAmbClip != _muteClip ) {
                _amb.clip = _nextAmbClip as AudioClip;
                _amb.Play();
                _nextAmbClip = null;
                if ( _ambFadeTime > 0 ) {
                    float fadeFactor = _settingAmbVol / _ambFadeTime;
                    _amb.volume = 0;
                    while ( _amb.volume < _settingAmbVol ) {
                        if ( !_amb.isPlaying ) {
                            break;
                        }
                        _amb.volume += fadeFactor * Time.smoothDeltaTime; //当前的值加上fadeFacor乘以时间，即为渐变的过程
                        yield return null;
                    }
                    _amb.volume = _settingAmbVol;
                }

                if ( _nextAmbClip != null ) {
                    StartCoroutine( _coAmbfade = coAmbFade() );
                    yield break;
                }
            }
            else {
                _nextAmbClip = null;
            }
            _coAmbfade = null;
        }

        private IEnumerator delaySnd(AudioClip sndClip, float delay, float vol = 1) {
            // After the delay the clip joins the per-frame buffer, merging with any other request
            // for it in that frame.
            yield return new WaitForSeconds(delay);
            _sndPlayBuf[sndClip] = vol;
            yield break;
        }
        #endregion
        #endregion

        #region fields
        [SerializeField]
        AudioSource _bgm;
        [SerializeField]
        AudioSource _amb;
        [SerializeField]
        AudioSource _snd;

        [SerializeField]
        KeyRefAudio[] _bgmList;

        [SerializeField]
        string _curBgmGrpKey = "";

        /// <summary>
        /// Seconds Update waits after music stops before starting the next clip.
        /// </summary>
        [SerializeField]
        float _bgmBlankTime = 10;

        /// <summary>
        /// Length in seconds of each BGM fade-out and fade-in; zero or less switches at once.
        /// </summary>
        [SerializeField]
        float _bgmFadeTime = 3;

        [SerializeField]
        float _ambFadeTime = 3;

        Dictionary<AudioClip, float> _sndPlayBuf = new Dictionary<AudioClip, float>(32); // 音频播放缓冲

        // audio clips
        Dictionary<string, List<RefAudioClip>> _bgmDict = new Dictionary<string, List<RefAudioClip>>(32);

        bool _loop;
        bool _endStop;

        /// <summary>
        /// Volumes chosen through the properties; fades end at these values.
        /// </summary>
        float _settingBgmVol;
        float _settingAmbVol;
        float _settingSndVol;
        float _blankTimeLeft = 0;

        // fade coroutines
        IEnumerator _coBgmfade;
        /// <summary>
        /// Pending music request: null means none, _muteClip means silence, anything else is an
        /// AudioClip; typed object so the marker fits.
        /// </summary>
        object _nextBgmClip;
        IEnumerator _coAmbfade;
        object _nextAmbClip;

        /// <summary>
        /// Marker compared by reference, distinct from null and from every clip.
        /// </summary>
        static readonly object _muteClip = new object();
        #endregion
    }
}

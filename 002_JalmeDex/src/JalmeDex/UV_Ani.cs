/*
 * Plays a sprite-sheet flipbook by moving the "_Overlay" texture offset on the sprite's material
 * instance. It loops over width × height frames at _framePerSec, timed by Time.smoothDeltaTime.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class UV_Ani : MonoBehaviour
    {
        [SerializeField] private float _framePerSec = 30;
        [SerializeField] private int _width;
        [SerializeField] private int _height;

        private SpriteRenderer _sprRender;
        private Material _sprMat;
        private float _tilingX;
        private float _tilingY;
        private float _totalFrameTime;      // 全部片段总时间
        private float _playTimeStamp;       // 播放时间戳
        private Vector2 _uvOffset;
        
        private void Start()
        {
            _sprRender = GetComponent<SpriteRenderer>();
            _sprMat = _sprRender.material;
            
            // Width and height are raised to at least 1 so the tiling divisions stay finite. A 4 ×
            // 2 sheet at 30 fps gives tiling 0.25 × 0.5 and a loop of 8 / 30 ≈ 0.267 s.
            _width = CommonCode.Ex.max(_width, 1);
            _height = CommonCode.Ex.max(_height, 1);
            _tilingX = 1f / _width;
            _tilingY = 1f / _height;
            _totalFrameTime = 1f / _framePerSec * (_width * _height);
        }

        private void Update()
        {
            _playTimeStamp += Time.smoothDeltaTime;
            // On reaching the loop length, the time resets to 0 and any leftover time is dropped.
            if (_playTimeStamp >= _totalFrameTime)
            {
                _playTimeStamp = 0;
            }

            // Frame index from elapsed time: 0.2 s of a 0.267 s, 8-frame loop gives floor(6.0) =
            // frame 6. On a 4-wide sheet that is row 1, column 2, so the offset is (0.5, 0.5).
            var frameNo = CommonCode.Ex.floorF(_playTimeStamp / _totalFrameTime * (_width * _height));
            var yNo = Mathf.Floor(frameNo / _width);
            var xNo = frameNo - yNo * _width;
            
            // 注意以左下角为原点
            _uvOffset.x = xNo * _tilingX;
            _uvOffset.y = yNo * _tilingY;
            // Writes to the material from renderer.material, so only this sprite's copy moves.
            _sprMat.SetTextureOffset("_Overlay", _uvOffset);
        }
    }
}

/*
 * Manages screen resolution and display mode. ResolutionManager combines four interfaces: one
 * detects the native size, one validates requests, one applies them to Unity's Screen, and one
 * persists them. Its default constructor wires in the Unity and PlayerPrefs versions. The native
 * resolution and the generated list of choices are computed on first use and then reused for the
 * manager's lifetime. SetResolution and ApplySettings validate against the native size, apply, and
 * save only when applying reports success. LoadSettings runs the reverse path from storage to
 * screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ResolutionSettings
{
    public class ResolutionManager
    {
        private readonly IResolutionDetector _detector;
        private readonly IResolutionValidator _validator;
        private readonly IResolutionApplier _applier;
        private readonly ISettingsStorage _storage;
        
        /// <summary>
        /// Nullable, so "not yet detected" differs from a detected value. It is never cleared, so
        /// every later call returns the first detection.
        /// </summary>
        private ResolutionOption? _cachedNativeResolution;
        private List<ResolutionOption> _cachedAvailableResolutions;

        public ResolutionManager(
            IResolutionDetector detector,
            IResolutionValidator validator,
            IResolutionApplier applier,
            ISettingsStorage storage)
        {
            _detector = detector;
            _validator = validator;
            _applier = applier;
            _storage = storage;
        }

        public ResolutionManager() 
            : this(
                  detector: new UnityResolutionDetector(),
                  validator: new ResolutionValidator(),
                  applier: new UnityResolutionApplier(),
                  storage: new PlayerPrefsStorage())
        {
        }

        public ResolutionOption GetNativeResolution()
        {
            if (!_cachedNativeResolution.HasValue)
            {
                _cachedNativeResolution = _detector.DetectNativeResolution();
            }
            return _cachedNativeResolution.Value;
        }

        /// <summary>
        /// Returns a copy, so callers can change the list without altering the cache.
        /// </summary>
        public List<ResolutionOption> GetAvailableResolutions()
        {
            if (_cachedAvailableResolutions == null)
            {
                var nativeResolution = GetNativeResolution();
                _cachedAvailableResolutions = _detector.GenerateAvailableResolutions(nativeResolution);
            }
            return new List<ResolutionOption>(_cachedAvailableResolutions);
        }

        public ResolutionOption GetCurrentResolution()
        {
            return _applier.GetCurrentResolution();
        }

        public DisplayMode GetCurrentDisplayMode()
        {
            return _applier.IsFullscreen() ? DisplayMode.Fullscreen : DisplayMode.Windowed;
        }

        /// <summary>
        /// Reapplies the current size with the new fullscreen flag. It skips validation and saves
        /// only the mode.
        /// </summary>
        public bool SetDisplayMode(DisplayMode mode)
        {
            var currentResolution = GetCurrentResolution();
            var isFullscreen = mode == DisplayMode.Fullscreen;
            
            if (_applier.ApplyResolution(currentResolution.Width, currentResolution.Height, isFullscreen))
            {
                _storage.SaveDisplayMode(mode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the current fullscreen state. With a native size of 1920x1080, a 2560x1440 request
        /// fails validation, is logged, and nothing is applied or saved.
        /// </summary>
        public bool SetResolution(int width, int height)
        {
            var nativeResolution = GetNativeResolution();
            var validationResult = _validator.Validate(width, height, nativeResolution);
            
            if (!validationResult.IsValid)
            {
                Debug.LogError($"分辨率验证失败: {validationResult.ErrorMessage}");
                return false;
            }

            var isFullscreen = _applier.IsFullscreen();
            if (_applier.ApplyResolution(width, height, isFullscreen))
            {
                _storage.SaveResolution(width, height);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates, then applies size and mode together. Both are saved only after the apply call
        /// succeeds.
        /// </summary>
        public bool ApplySettings(int width, int height, DisplayMode mode)
        {
            var nativeResolution = GetNativeResolution();
            var validationResult = _validator.Validate(width, height, nativeResolution);
            
            if (!validationResult.IsValid)
            {
                Debug.LogError($"分辨率验证失败: {validationResult.ErrorMessage}");
                return false;
            }

            var isFullscreen = mode == DisplayMode.Fullscreen;
            if (_applier.ApplyResolution(width, height, isFullscreen))
            {
                _storage.SaveResolution(width, height);
                _storage.SaveDisplayMode(mode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores whatever Screen currently reports, not the last requested values.
        /// </summary>
        public void SaveSettings()
        {
            var currentResolution = GetCurrentResolution();
            var currentMode = GetCurrentDisplayMode();
            
            _storage.SaveResolution(currentResolution.Width, currentResolution.Height);
            _storage.SaveDisplayMode(currentMode);
        }

        /// <summary>
        /// Does nothing unless all three keys exist. A saved size that fails validation against the
        /// current native size is logged and skipped, leaving the screen unchanged. Nothing is
        /// written back to storage here.
        /// </summary>
        public void LoadSettings()
        {
            if (!_storage.HasSavedSettings())
            {
                return;
            }

            var savedResolution = _storage.LoadResolution();
            var savedDisplayMode = _storage.LoadDisplayMode();

            if (savedResolution.HasValue && savedDisplayMode.HasValue)
            {
                var nativeResolution = GetNativeResolution();
                var validationResult = _validator.Validate(
                    savedResolution.Value.width, 
                    savedResolution.Value.height, 
                    nativeResolution);
                
                if (validationResult.IsValid)
                {
                    var isFullscreen = savedDisplayMode.Value == DisplayMode.Fullscreen;
                    _applier.ApplyResolution(
                        savedResolution.Value.width, 
                        savedResolution.Value.height, 
                        isFullscreen);
                }
                else
                {
                    Debug.LogWarning($"保存的设置无效，使用默认设置: {validationResult.ErrorMessage}");
                }
            }
        }
    }


    /// <summary>
    /// Each save calls PlayerPrefs.Save so the values are written at once. The key strings must
    /// match ResolutionConstants' PrefKey values.
    /// </summary>
    public class PlayerPrefsStorage : ISettingsStorage
    {
        public void SaveResolution(int width, int height)
        {
            PlayerPrefs.SetInt("Resolution_Width", width);
            PlayerPrefs.SetInt("Resolution_Height", height);
            PlayerPrefs.Save();
        }

        public void SaveDisplayMode(DisplayMode mode)
        {
            PlayerPrefs.SetInt("Resolution_DisplayMode", (int)mode);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns null unless both width and height keys exist, so a partial save is treated as
        /// none.
        /// </summary>
        public (int width, int height)? LoadResolution()
        {
            if (!PlayerPrefs.HasKey("Resolution_Width") || 
                !PlayerPrefs.HasKey("Resolution_Height"))
            {
                return null;
            }

            var width = PlayerPrefs.GetInt("Resolution_Width");
            var height = PlayerPrefs.GetInt("Resolution_Height");
            return (width, height);
        }

        public DisplayMode? LoadDisplayMode()
        {
            if (!PlayerPrefs.HasKey("Resolution_DisplayMode"))
            {
                return null;
            }

            var mode = PlayerPrefs.GetInt("Resolution_DisplayMode");
            return (DisplayMode)mode;
        }

        public bool HasSavedSettings()
        {
            return PlayerPrefs.HasKey("Resolution_Width") && 
                   PlayerPrefs.HasKey("Resolution_Height") && 
                   PlayerPrefs.HasKey("Resolution_DisplayMode");
        }
    }


    public class ResolutionValidator : IResolutionValidator
    {
        /// <summary>
        /// Checks in order: width at least 960, height at least 480, then neither above native, and
        /// returns the first failure. With native 1366x768, 1280x720 passes, 800x600 fails on width
        /// and 1440x900 fails the native check.
        /// </summary>
        public ValidationResult Validate(int width, int height, ResolutionOption nativeResolution)
        {
            // 检查最小分辨率
            if (width < ResolutionConstants.MinWidth)
            {
                return ValidationResult.Failure($"宽度 {width} 小于最小值 {ResolutionConstants.MinWidth}");
            }
            
            if (height < ResolutionConstants.MinHeight)
            {
                return ValidationResult.Failure($"高度 {height} 小于最小值 {ResolutionConstants.MinHeight}");
            }
            
            // 检查是否超过设备原生分辨率
            if (width > nativeResolution.Width || height > nativeResolution.Height)
            {
                return ValidationResult.Failure(
                    $"分辨率 {width}x{height} 超过设备原生分辨率 {nativeResolution}");
            }
            
            return ValidationResult.Success();
        }
    }


    public class UnityResolutionApplier : IResolutionApplier
    {
        /// <summary>
        /// Returning true only means Screen.SetResolution did not throw; Unity applies the change
        /// at the end of the frame.
        /// </summary>
        public bool ApplyResolution(int width, int height, bool fullscreen)
        {
            try
            {
                Screen.SetResolution(width, height, fullscreen);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"应用分辨率失败: {ex.Message}");
                return false;
            }
        }

        public ResolutionOption GetCurrentResolution()
        {
            return new ResolutionOption(Screen.width, Screen.height);
        }

        public bool IsFullscreen()
        {
            return Screen.fullScreen;
        }
    }


    public class UnityResolutionDetector : IResolutionDetector
    {
        /// <summary>
        /// Falls back to 1920x1080 if reading Screen.currentResolution throws.
        /// </summary>
        public ResolutionOption DetectNativeResolution()
        {
            try
            {
                // 使用Unity的Screen.currentResolution获取当前分辨率
                var currentResolution = UnityEngine.Screen.currentResolution;
                return new ResolutionOption(currentResolution.width, currentResolution.height);
            }
            catch
            {
                // Fallback到默认分辨率
                return new ResolutionOption(ResolutionConstants.DefaultWidth, ResolutionConstants.DefaultHeight);
            }
        }

        /// <summary>
        /// Collects 960x480, the native size and each preset that fits within native in both
        /// dimensions. The HashSet keeps duplicates such as native 1920x1080 once. Results are
        /// sorted by pixel area, largest first. Native 1600x900 gives 1600x900, 1440x900, 1366x768,
        /// 1280x720 and 960x480; 1600x1024 is left out on height.
        /// </summary>
        public List<ResolutionOption> GenerateAvailableResolutions(ResolutionOption nativeResolution)
        {
            var resolutions = new HashSet<ResolutionOption>(); // 使用HashSet避免重复
            
            // 添加最小分辨率
            resolutions.Add(new ResolutionOption(ResolutionConstants.MinWidth, ResolutionConstants.MinHeight));
            
            // 添加原生分辨率
            resolutions.Add(nativeResolution);
            
            // 添加常见分辨率（筛选不超过原生分辨率的）
            foreach (var resolution in ResolutionConstants.CommonResolutions)
            {
                if (resolution.Width <= nativeResolution.Width && resolution.Height <= nativeResolution.Height)
                {
                    resolutions.Add(resolution);
                }
            }
            
            // 转换为List并按分辨率大小排序（从大到小）
            var sortedResolutions = new List<ResolutionOption>(resolutions);
            sortedResolutions.Sort((a, b) =>
            {
                var areaA = a.Width * a.Height;
                var areaB = b.Width * b.Height;
                return areaB.CompareTo(areaA); // 降序排列
            });
            
            return sortedResolutions;
        }
    }



    public static class ResolutionConstants
    {
        // 最小分辨率
        public const int MinWidth = 960;
        public const int MinHeight = 480;
        
        // 默认分辨率
        public const int DefaultWidth = 1920;
        public const int DefaultHeight = 1080;
        
        // 常见分辨率预设
        public static readonly ResolutionOption[] CommonResolutions = 
        {
            new ResolutionOption(1920, 1080),  // Full HD
            new ResolutionOption(1680, 1050),  // WSXGA+
            new ResolutionOption(1600, 1024),  // WSXGA
            new ResolutionOption(1440, 900),   // WXGA+
            new ResolutionOption(1366, 768),   // WXGA
            new ResolutionOption(1280, 720)    // HD
        };
        
        // PlayerPrefs键
        public const string PrefKeyWidth = "Resolution_Width";
        public const string PrefKeyHeight = "Resolution_Height";
        public const string PrefKeyDisplayMode = "Resolution_DisplayMode";
    }

    /// <summary>
    /// Value equality on Width and Height, which the HashSet in GenerateAvailableResolutions relies
    /// on to drop repeats.
    /// </summary>
    public struct ResolutionOption : IEquatable<ResolutionOption>
    {
        public int Width { get; }
        public int Height { get; }
        
        public ResolutionOption(int width, int height)
        {
            Width = width;
            Height = height;
        }
        
        public override string ToString() => $"{Width}x{Height}";
        
        public bool Equals(ResolutionOption other) => Width == other.Width && Height == other.Height;
        
        public override bool Equals(object obj) => obj is ResolutionOption other && Equals(other);
        
        /// <summary>
        /// Multiplication binds tighter than XOR, so this is (Width*397)^Height.
        /// </summary>
        public override int GetHashCode() => Width * 397 ^ Height;
        
        public static bool operator ==(ResolutionOption left, ResolutionOption right) => left.Equals(right);
        
        public static bool operator !=(ResolutionOption left, ResolutionOption right) => !left.Equals(right);
    }

    internal struct ResolutionSettingsData
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public DisplayMode DisplayMode { get; set; }
        
        /// <summary>
        /// Fallback settings: 1920x1080, fullscreen.
        /// </summary>
        public static ResolutionSettingsData Default => new ResolutionSettingsData
        {
            Width = ResolutionConstants.DefaultWidth,
            Height = ResolutionConstants.DefaultHeight,
            DisplayMode = DisplayMode.Fullscreen
        };
    }

    /// <summary>
    /// The private constructor limits creation to Success and Failure. Only Failure carries a
    /// message for the caller to log.
    /// </summary>
    public struct ValidationResult
    {
        public bool IsValid { get; }
        public string ErrorMessage { get; }
        
        private ValidationResult(bool isValid, string errorMessage)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
        }
        
        public static ValidationResult Success() => new ValidationResult(true, string.Empty);
        public static ValidationResult Failure(string message) => new ValidationResult(false, message);
    }
}

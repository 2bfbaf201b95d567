namespace ResolutionSettings
{
    /// <summary>
    /// 显示模式枚举
    /// </summary>
    public enum DisplayMode
    {
        Fullscreen,    // 全屏
        Windowed       // 窗口化
    }

    #region Core Interfaces and Classes

    /// <summary>
    /// 分辨率检测接口
    /// </summary>
    public interface IResolutionDetector
    {
        /// <summary>
        /// 检测原生分辨率
        /// </summary>
        /// <returns>原生分辨率</returns>
        ResolutionOption DetectNativeResolution();
        
        /// <summary>
        /// 生成可用分辨率列表
        /// </summary>
        /// <param name="nativeResolution">原生分辨率</param>
        /// <returns>推荐的分辨率列表</returns>
        System.Collections.Generic.List<ResolutionOption> GenerateAvailableResolutions(ResolutionOption nativeResolution);
    }

    /// <summary>
    /// 分辨率应用接口
    /// </summary>
    public interface IResolutionApplier
    {
        /// <summary>
        /// 应用分辨率设置
        /// </summary>
        /// <param name="width">横向分辨率</param>
        /// <param name="height">纵向分辨率</param>
        /// <param name="fullscreen">是否全屏</param>
        /// <returns>是否成功应用</returns>
        bool ApplyResolution(int width, int height, bool fullscreen);
        
        /// <summary>
        /// 获取当前分辨率
        /// </summary>
        /// <returns>当前分辨率信息</returns>
        ResolutionOption GetCurrentResolution();
        
        /// <summary>
        /// 检查是否为全屏模式
        /// </summary>
        /// <returns>是否全屏</returns>
        bool IsFullscreen();
    }

    /// <summary>
    /// 分辨率验证接口
    /// </summary>
    public interface IResolutionValidator
    {
        /// <summary>
        /// 验证分辨率是否有效
        /// </summary>
        /// <param name="width">横向分辨率</param>
        /// <param name="height">纵向分辨率</param>
        /// <param name="nativeResolution">原生分辨率用于限制</param>
        /// <returns>验证结果</returns>
        ValidationResult Validate(int width, int height, ResolutionOption nativeResolution);
    }

    /// <summary>
    /// 设置存储接口
    /// </summary>
    public interface ISettingsStorage
    {
        /// <summary>
        /// 保存分辨率设置
        /// </summary>
        /// <param name="width">横向分辨率</param>
        /// <param name="height">纵向分辨率</param>
        void SaveResolution(int width, int height);
        
        /// <summary>
        /// 保存显示模式
        /// </summary>
        /// <param name="mode">显示模式</param>
        void SaveDisplayMode(DisplayMode mode);
        
        /// <summary>
        /// 加载分辨率设置
        /// </summary>
        /// <returns>(宽度, 高度)，如果没有保存的设置返回null</returns>
        (int width, int height)? LoadResolution();
        
        /// <summary>
        /// 加载显示模式
        /// </summary>
        /// <returns>显示模式，如果没有保存的设置返回null</returns>
        DisplayMode? LoadDisplayMode();
        
        /// <summary>
        /// 检查是否有保存的设置
        /// </summary>
        /// <returns>是否有保存的设置</returns>
        bool HasSavedSettings();
    }
    #endregion
}

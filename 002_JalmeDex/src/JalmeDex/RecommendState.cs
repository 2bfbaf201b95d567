namespace JalmeDex
{
    /// <summary>
    /// State ids of a rune slot's CustomUiState: an installed rune is drawn opaque, a recommended
    /// one that is not installed see-through.
    /// </summary>
    public enum RecommendState
    {
        opaque,
        lucency,
    }
}

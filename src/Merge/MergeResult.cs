namespace Merge {

    /// <summary>
    /// Outcome of merging two cells.
    /// </summary>
    public enum MergeResult {
        SUCCESS,
        TYPES_DONT_MERGE,
        LEVELS_DONT_MATCH,
        NO_HIGHER_LEVEL
    }
}

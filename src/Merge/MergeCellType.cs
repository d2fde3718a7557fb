namespace Merge {

    /// <summary>
    /// What a board cell holds; the order matters, as code compares against ITEM.
    /// </summary>
    public enum MergeCellType {
        NONE,
        EMPTY,
        PLACEHOLDER,
        ITEM,
        BOX,
        BONUS,
        GIFT,
        ORDER
    }
}

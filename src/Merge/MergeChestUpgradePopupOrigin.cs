namespace Merge {

    /// <summary>
    /// Where the chest offered for an upgrade came from.
    /// </summary>
    public enum MergeChestUpgradePopupOrigin {
        BUY,
        BONUSDROP,
        GIFT
    }
}

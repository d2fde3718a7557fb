namespace Merge {

    /// <summary>
    /// Outcome of a shop purchase or of the check before it.
    /// </summary>
    public enum ShoppingResult {
        success,
        notEnougMoney,
        noSuchItemFound,
        allAvailableAlreadyAcquired,
        notAvailableOnCurrLevel
    }
}

namespace IdleRocket
{
    /// <summary>
    /// Where an item feedback flies to.
    /// </summary>
    public enum ItemFeedbackTarget
    {
        TopBar,
        ShopInventory,
        Inventory,
        Money,
        Science,
        Premium,
        Crew,
        Component1,
        Component2,
        Component3
    }
}

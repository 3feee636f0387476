namespace Quiver
{
    // The gear grid's cell kinds (see GearStore). None: the padding cell, or not gear.
    internal enum GearSlot
    {
        None,
        Helmet,
        Cape,
        Chest,
        Trinket,
        Legs,
        Utility,
    }
}

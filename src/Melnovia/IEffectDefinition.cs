namespace Melnovia
{
    /// <summary>
    /// One multiplier of BonusManagerBase: EffectAmount counts as EffectAmount - 1 in its category.
    /// </summary>
    public interface IEffectDefinition
    {
        int EffectIndex { get; }
        int EffectCategory { get; }
        double EffectAmount { get; }

        /// <summary>
        /// Returns true when EffectAmount changed.
        /// </summary>
        bool UpdateTo(double absTimeInGame);
    }
}

namespace WpfModBox
{
    /// <summary>
    /// Kind of a mod's model. The order follows ModTypeEx's Names and PreNames, with NULL at 0.
    /// </summary>
    public enum ModType
    {
        NULL = 0,
        GreatSword,
        SwordAndShield,
        DualBlades,
        LongSword,
        Hammer,
        HuntingHorn,
        Lance,
        Gunlance,
        SwitchAxe,
        ChargeBlade,
        InsectGlaive,
        Bow,
        HeavyBowgun,
        LightBowgun,
        ManEquip,
        FemanEquip
    }
}

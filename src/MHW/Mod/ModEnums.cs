namespace MHW.Mod
{
    /// <summary>
    /// State of a conditional flag. Activated and Deactivated are other names for On and Off.
    /// </summary>
    public enum FlagState
    {
        On,
        Off,
        Activated = On,
        Deactivated = Off
    }

    public enum ModState
    {
        Active
    }

    public enum PluginType
    {
        Required,
        Optional,
        Recommended
    }

    public enum SelectType
    {
        SelectExactlyOne,
        SelectAny,
        SelectAll
    }

    public enum ModOrder
    {
        Explicit,
        Ascending
    }

    public enum ModOperator
    {
        And,
        Or
    }
}

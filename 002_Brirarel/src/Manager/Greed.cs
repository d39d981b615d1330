/*
 * Obsolete grid layout codes. Custom variants add 100 to the cell count, so SixCustom is 106 and
 * EightCustom is 108, and List uses int.MaxValue.
 */
namespace Manager
{
    [System.Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public enum Greed
    {
        None = 0,
        One = 1,
        Two = 2,
        Four = 4,
        Six = 6,
        SixCustom = 6 + 100,
        Eight = 8,
        EightCustom = 8 + 100,
        Fifteen = 15,
        List = int.MaxValue
    }
}

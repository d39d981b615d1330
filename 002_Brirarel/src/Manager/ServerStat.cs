/*
 * Obsolete on/off state of a server; Off is the default value.
 */
namespace Manager
{
    [System.Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public enum ServerStat
    {
        Off,
        On
    }
}

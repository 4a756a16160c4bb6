/*
 * These are log severities, and FileLog writes their names, such as ERR.
 */
namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        INF,
        DBG,
        ERR,
        FTL
    }
}

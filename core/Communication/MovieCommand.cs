/*
 * These are the engine's commands, sent by name rather than number through CommandModel's
 * StringEnumConverter.
 */
namespace MovieMaker.Communication
{
    public enum MovieCommand
    {
        START_CONSUMER,
        STOP_CONSUMER,
        OPEN_MOVIE,
        GET_EXPORT_MLTXML,
        EXPORT_MOVIE,
        GET_TOTAL_EXPORT_FRAME,
        GET_EXPORT_FRAME,
        GET_EXPORT_STOP,
        RESET_EXPORT,
        GET_MATERIAL_MEDIAINFO,
        GET_HWACCEL_INFO
    }
}

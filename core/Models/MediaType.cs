/*
 * These are the kinds of material a project holds: videos or still pictures.
 */
namespace MovieMaker.Models
{
    public enum MediaType
    {
        Videos,
        Pictures
    }
}

/*
 * Lists file kinds, of which VIDEO is the only value.
 */
namespace MovieMaker.Models.Model.EnumType
{
    public enum FileType
    {
        VIDEO
    }
}

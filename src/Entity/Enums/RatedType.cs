/*
 * Rating states; None is 0, so an unrated value needs no assignment.
 */
namespace PelvaTec.Entity.Enums
{
    public enum RatedType
    {
        None,
        ThumbsDown,
        ThumbsUp
    }
}

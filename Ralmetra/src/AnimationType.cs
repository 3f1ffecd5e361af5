/*
 * Two animation kinds, Simple and Extendet, stored as 0 and 1.
 */
namespace Ralmetra
{
    public enum AnimationType
    {
        Simple = 0,
        Extendet = 1,
    }
}

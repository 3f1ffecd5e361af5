/*
 * Rating scale whose values 1 to 5 match the request's Rate range.
 */
namespace Ralmetra.Core.Api3.Reviews.Models
{
    public enum ReviewBookRating
    {
        TERRIBLE = 1,
        BAD = 2,
        AVERAGE = 3,
        GOOD = 4,
        FANTASTIC = 5
    }
}

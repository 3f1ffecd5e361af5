/*
 * Result carrying an ApplicationError; synchronous providers pass it to their handleError.
 */
namespace Ralmetra.Reader.ControlFlow
{
    public class EventResultError : AEventResult
    {
        public EventResultError(ApplicationError ae)
        {
            Error = ae;
        }

        public ApplicationError Error { get; private set; }
    }
}

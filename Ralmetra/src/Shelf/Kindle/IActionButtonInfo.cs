/*
 * Declares a button description whose single member publishes its click event.
 */
namespace Ralmetra.Shelf.Kindle
{
    public interface IActionButtonInfo
    {
        void PublishClickedEvent();
    }
}

/*
 * Element contract exposing a single TearDown call for explicit cleanup.
 */
namespace Ralmetra.Controls;

public interface ITearDownElement
{
    void TearDown();
}

/*
 * A range whose settable current position steps forward and backward.
 */
namespace Ralmetra.Core.Utils.Client;

public interface IStateRange<T> : IRange<T>
{
    T Current { get; set; }

    bool IsFirst { get; }

    bool IsLast { get; }

    void MoveToNext();

    void MoveToPrev();
}

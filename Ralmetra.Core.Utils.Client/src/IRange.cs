/*
 * A span from Start to End with length and membership checks.
 */
namespace Ralmetra.Core.Utils.Client;

public interface IRange<T>
{
    T Start { get; }

    T End { get; }

    T Length();

    bool IsInside(T value);
}

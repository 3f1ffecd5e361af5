/*
 * Parameterless callback with no return value, for edit button clicks.
 */
namespace Ralmetra.Fragments
{
    public delegate void EditButtonClickDelegate();
}

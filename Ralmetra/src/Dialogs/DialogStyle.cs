/*
 * Four dialog layouts: simple, buttonless, checkbox or long message.
 */
namespace Ralmetra.Dialogs;

public enum DialogStyle
{
    Simple,
    Buttonless,
    Checkbox,
    LongMessage
}

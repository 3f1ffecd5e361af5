/*
 * Maps an exception to a message, or None when it has no mapping.
 */
namespace Ralmetra.Mobile.Localization;

using System;
using Optional;

public interface INativeErrorTranslator
{
    Option<string> Translate(Exception exception);
}

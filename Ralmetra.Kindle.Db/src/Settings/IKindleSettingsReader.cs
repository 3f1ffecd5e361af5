/*
 * Projects one value out of the stored Kindle configuration through a selector.
 */
using System;
using JetBrains.Annotations;
using Ralmetra.Kindle.Db.Settings.Models;

namespace Ralmetra.Kindle.Db.Settings;

public interface IKindleSettingsReader
{
    T GetSettings<T>([NotNull] Func<IKindleConfig, T> selector);
}

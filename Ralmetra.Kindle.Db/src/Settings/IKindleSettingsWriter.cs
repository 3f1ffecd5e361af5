/*
 * Changes the stored Kindle configuration through a callback that receives it.
 */
using System;
using JetBrains.Annotations;
using Ralmetra.Kindle.Db.Settings.Models;

namespace Ralmetra.Kindle.Db.Settings;

public interface IKindleSettingsWriter
{
    void WriteSettings([NotNull] Action<IKindleConfig> action);
}

/*
 * Base for database updaters that gives subclasses the ILogService resolved from the IoC container
 * and reads the SQL text of a raw Android resource.
 */
using System.IO;

using Android.Content;

using Ralmetra.Mobile.IoC;

namespace Ralmetra.Android.Eink
{
  abstract class AbstractDbUpdater
  {
    protected AbstractDbUpdater() { }

    protected static Core.AudioPlayer.Services.ILogService LogService { get { return IoCContainer.Instance.Resolve<Core.AudioPlayer.Services.ILogService>(); } }

    internal static string GetSql(Context ctx, int id)
    {
      using (var stream = ctx.Resources.OpenRawResource(id))
      using (var reader = new StreamReader(stream))
      {
        return reader.ReadToEnd();
      }
    }
  }
}

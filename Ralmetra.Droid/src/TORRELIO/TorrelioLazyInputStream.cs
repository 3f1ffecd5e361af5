/*
 * Supplies the packaged agconnect_services.json as a stream for the services config, opening it
 * synchronously from the app package. On failure it logs the message and returns null.
 */
using System.IO;
using Android.Content;
using Android.Util;
using Galvorio.Agconnect.Config;
using Microsoft.Maui.Storage;

namespace Ralmetra.Droid.TORRELIO;
using Log = global::Android.Util.Log;

public class TorrelioLazyInputStream : LazyInputStream
{
  public TorrelioLazyInputStream(Context context) : base(context) { }

  public override Stream Get(Context context)
  {
    try
    {
      return FileSystem.OpenAppPackageFileAsync("agconnect_services.json").GetAwaiter().GetResult();
    }
    catch (System.Exception e)
    {
      Log.Error("Torrelio", "Failed to get input stream: " + e.Message);
      return null!;
    }
  }
}

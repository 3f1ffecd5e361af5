/*
 * Android creates content providers during process startup, before Application.OnCreate. That lets
 * OnCreate here overlay the services config with the packaged JSON stream early. Every data
 * operation throws NotSupportedException.
 */
using System;
using Android.Content;
using Android.Database;
using Android.Net;
using Galvorio.Agconnect.Config;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.TORRELIO;

/// <summary>
/// Among providers in the same process, a higher init order is initialized first.
/// </summary>
[ContentProvider(["ralmetra.android.main.TorrelioProvider"], InitOrder = 99)]
public class TorrelioProvider : ContentProvider
{
  public override int Delete(Uri uri, string selection, string[] selectionArgs)
  {
    throw new NotSupportedException();
  }

  public override string GetType(Uri uri)
  {
    throw new NotSupportedException();
  }

  public override Uri Insert(Uri uri, ContentValues values)
  {
    throw new NotSupportedException();
  }

  public override bool OnCreate()
  {
    AGConnectServicesConfig.FromContext(Context).OverlayWith(new TorrelioLazyInputStream(Context));
    return false;
  }

  public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
  {
    throw new NotSupportedException();
  }

  public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
  {
    throw new NotSupportedException();
  }
}

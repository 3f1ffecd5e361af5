/*
 * Extension methods on Android bitmaps that compress to a file or stream, pick a dominant colour
 * as a hex string, and scale to a given width. Compression goes through raw JNI. Both public
 * overloads reduce their target to a Java output stream handle and pass it to a private overload,
 * which calls Bitmap.compress by method ID.
 */
using System;
using Android.Graphics;
using Java.IO;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Collections;

namespace Ralmetra.Droid.Extensions;

public static class BitmapExtensions
{
    /// <summary>
    /// Wraps a FileOutputStream for fileName in a java.io.BufferedOutputStream and compresses into
    /// it. It then calls close on the buffered stream, which in Java flushes it and closes the file
    /// stream beneath it. The compress result is returned after the JNI references are released.
    /// </summary>
    public static bool CompressToFile(this Bitmap bitmap, Bitmap.CompressFormat format, int quality, string fileName)
    {
        FileOutputStream fileOutputStream = new FileOutputStream(fileName);
        IntPtr jclass = global::Android.Runtime.JNIEnv.FindClass("java/io/BufferedOutputStream");
        IntPtr jobject = global::Android.Runtime.JNIEnv.CreateInstance(jclass, "(Ljava/io/OutputStream;)V", new global::Android.Runtime.JValue(fileOutputStream.Handle));
        bool compressed = bitmap.Compress(format, quality, jobject);
        IntPtr methodID = global::Android.Runtime.JNIEnv.GetMethodID(jclass, "close", "()V");
        global::Android.Runtime.JNIEnv.CallVoidMethod(jobject, methodID);
        if (jobject != IntPtr.Zero)
        {
            global::Android.Runtime.JNIEnv.DeleteLocalRef(jobject);
        }
        if (jclass != IntPtr.Zero)
        {
            global::Android.Runtime.JNIEnv.DeleteGlobalRef(jclass);
        }
        return compressed;
    }
    
    public static bool Compress(this Bitmap bitmap, Bitmap.CompressFormat format, int quality, OutputStream stream)
    {
        return bitmap.Compress(format, quality, stream.Handle);
    }
    
    private static bool Compress(this Bitmap bitmap, Bitmap.CompressFormat format, int quality, IntPtr streamHandle) {
        var bitmapClass = global::Android.Runtime.JNIEnv.FindClass("android/graphics/Bitmap");
        var compressId = global::Android.Runtime.JNIEnv.GetMethodID(bitmapClass, "compress", "(Landroid/graphics/Bitmap$CompressFormat;ILjava/io/OutputStream;)Z");
        // A null format is passed to Java as a null reference.
        var jnifmt = new global::Android.Runtime.JValue(format == null ? IntPtr.Zero : format.Handle);
        var jniq = new global::Android.Runtime.JValue(quality);
        var jnistream = new global::Android.Runtime.JValue(streamHandle);
        var result = global::Android.Runtime.JNIEnv.CallBooleanMethod(bitmap.Handle, compressId, new [] { jnifmt, jniq, jnistream });
        if (bitmapClass != IntPtr.Zero) {
            global::Android.Runtime.JNIEnv.DeleteGlobalRef(bitmapClass);
        }
        return result;
    }

    public static string GetDominantColor(this Bitmap bitmap, string fallbackColorHex)
    {
        if (bitmap == null) { 
            throw new ArgumentNullException(nameof(bitmap));
        } 
        
        if (fallbackColorHex == null)
        {
            throw new ArgumentNullException(nameof(fallbackColorHex));
        }
        
        // Starts empty, so both an empty palette and any exception from the colour extraction end
        // in the fallback.
        var result = Option.None<string>();
        
        try
        {
            var colorThief = new global::ColorThiefDotNet.ColorThief();
            var palette = colorThief.GetPalette(bitmap, 5, 10, false);
            // The first palette entry is taken as the dominant colour.
            var dominantColorOption = palette.FirstOrNone();
            
            result = dominantColorOption.Map(c => c.Color.ToHexAlphaString());
        }
        catch (Exception e)
        {
            LogExtensions.LogWarning(nameof(BitmapExtensions), nameof(GetDominantColor), e);
        }
        
        return result.ValueOr(fallbackColorHex);
    }

    public static Bitmap ScaleBitmap(this Bitmap bitmap, int expectedWidth)
    {
        if (bitmap == null)
        {
            throw new ArgumentNullException(nameof(bitmap));
        }

        // The height below is derived from this width.
        if (expectedWidth == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(expectedWidth));
        }
        
        // Height keeps the source aspect ratio and is truncated by the int cast. For example, a
        // 1000x500 bitmap gives a ratio of 0.5: width 300 gives height 150, and width 333 gives
        // 166.5, truncated to 166.
        var aspectRatio = (double) bitmap.Height / bitmap.Width;
        
        bitmap = Bitmap.CreateScaledBitmap(
                bitmap,
                expectedWidth,
                (int) (expectedWidth * aspectRatio),
                true
            );
        
        return bitmap;
    }
}

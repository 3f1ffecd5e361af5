/*
 * Disposable preview controller told about image size changes, which may carry no size, and about
 * taps.
 */
using Microsoft.Maui.Graphics;
using Optional;
using System;

namespace Ralmetra.Controls;

public interface IImagePreviewController : IDisposable
{
    void OnImageSizeChanged(Option<Size> imageSize);
    void OnTap(Point point);
}

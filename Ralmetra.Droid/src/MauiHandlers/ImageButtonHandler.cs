/*
 * Bridges a cross-platform ImageButton to an Android DroidImageButton. A property mapper built on
 * the base view mapper sends image, tint, enabled state, size, ripple and input-transparency
 * changes to static methods that write onto the platform view. ConnectHandler hooks the click and
 * copies the control's current state across, then loads the image and tint. DisconnectHandler
 * unhooks the click and sets a flag that makes later image and tint refreshes return early. A
 * click runs the control's Command with its CommandParameter only while the control is enabled and
 * the command allows it.
 */
using System;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;

namespace Ralmetra.Droid.MauiHandlers
{
    public class ImageButtonHandler : ViewHandler<ImageButton, DroidImageButton>
    {
        /// <summary>
        /// Each key names a control property whose change calls the paired method; the Background
        /// key takes the ActionExtensions.NoOp entry in place of the one inherited from
        /// ViewHandler.ViewMapper.
        /// </summary>
        private static readonly IPropertyMapper<ImageButton, ImageButtonHandler> PropertyMapper = new PropertyMapper<ImageButton, ImageButtonHandler>(ViewHandler.ViewMapper)
        {
            [nameof(ImageButton.ImageSource)] = UpdateImageButton,
            [nameof(ImageButton.TintColor)] = UpdateTintColor,
            [nameof(ImageButton.IsEnabled)] = UpdateIsEnabled,
            [nameof(ImageButton.DisablingChangesColor)] = UpdateDisablingChangesColor,
            [nameof(ImageButton.WidthRequest)] = MapWidthRequest,
            [nameof(ImageButton.HeightRequest)] = MapHeightRequest,
            [nameof(ImageButton.DisableRippleEffect)] = MapDisableRippleEffect,
            [nameof(ImageButton.InputTransparent)] = UpdateInputTransparent,
            [nameof(ImageButton.Background)] = ActionExtensions.NoOp<ImageButtonHandler, ImageButton>()
        };

        /// <summary>
        /// Set in DisconnectHandler and never reset; both instance update methods check it, so
        /// mapper calls that arrive after disconnection leave the native view alone.
        /// </summary>
        private bool _disconnected;

        public ImageButtonHandler() : base(PropertyMapper)
        {
        }

        protected override DroidImageButton CreatePlatformView()
        {
            return new DroidImageButton(Context);
        }

        protected override void ConnectHandler(DroidImageButton platformView)
        {
            base.ConnectHandler(platformView);

            // Removed again in DisconnectHandler, so a connect and disconnect pair leaves no click
            // handler behind.
            platformView.Click += ImageButtonOnClick;

            this.VirtualControl()
                .MatchSome(virtualControl =>
                {
                    // Copies the control's current state onto the new platform view; the tint is
                    // assigned once unconditionally and again below only when TintColor is
                    // non-null.
                    platformView.DisablingChangesColor = virtualControl.DisablingChangesColor;
                    platformView.IsEnabled = virtualControl.IsEnabled;
                    platformView.TintColor = virtualControl.TintColor.ToFormsColor();
                    platformView.DisableRippleEffect = virtualControl.DisableRippleEffect;

                    virtualControl.TintColor.SomeNotNull()
                        .MatchSome(color => platformView.TintColor = color.ToFormsColor());
                });

            UpdateImageButton();
            UpdateTintColor();
        }

        protected override void DisconnectHandler(DroidImageButton platformView)
        {
            _disconnected = true;
            platformView.Click -= ImageButtonOnClick;
            base.DisconnectHandler(platformView);
        }

        private static void MapWidthRequest(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.PlatformView.WidthRequest = imageButton.WidthRequest.SomeNotNull();
        }

        private static void MapHeightRequest(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.PlatformView.HeightRequest = imageButton.HeightRequest.SomeNotNull();
        }

        private static void MapDisableRippleEffect(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.PlatformView.DisableRippleEffect = imageButton.DisableRippleEffect;
        }

        private static void UpdateImageButton(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.UpdateImageButton();
        }

        private static void UpdateTintColor(ImageButtonHandler handler, ImageButton imageButton)
        {
            // A null TintColor leaves the native tint as it was, so clearing the tint on the
            // control does not clear it here.
            handler.NativeControl()
                .MatchSome(nativeControl =>
                    imageButton.TintColor.SomeNotNull()
                        .MatchSome(color => nativeControl.TintColor = color.ToFormsColor()));
        }

        private static void UpdateIsEnabled(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.NativeControl()
                .MatchSome(nativeControl =>
                {
                    // Sets both the Android Enabled flag and the DroidImageButton IsEnabled
                    // property, so the two stay equal.
                    nativeControl.Enabled = imageButton.IsEnabled;
                    nativeControl.IsEnabled = imageButton.IsEnabled;
                });
        }

        private static void UpdateDisablingChangesColor(ImageButtonHandler handler, ImageButton imageButton)
        {
            handler.NativeControl()
                .MatchSome(nativeControl => { nativeControl.DisablingChangesColor = imageButton.DisablingChangesColor; });
        }

        private static void UpdateInputTransparent(ImageButtonHandler handler, ImageButton imageButton)
        {
            // Re-runs the ContainerView mapping before reading ContainerView, so the check below
            // sees the container as it stands after this change; a non-WrapperView container gets
            // nothing.
            handler.UpdateValue(nameof(ImageButtonHandler.ContainerView));

            if (handler.ContainerView is WrapperView wrapperView)
            {
                wrapperView.InputTransparent = imageButton.InputTransparent;
            }
        }

        private void ImageButtonOnClick(object sender, EventArgs e)
        {
            InvokeCommand();
        }

        private void InvokeCommand()
        {
            var virtualView = this.VirtualControl();

            // The command runs only if the control is enabled, Command is non-null and CanExecute
            // returns true for the same CommandParameter later passed to Execute; otherwise the
            // click does nothing.
            virtualView.Filter(x => x.IsEnabled)
                .Merge(x => x.Command.SomeNotNull())
                .MatchSome(tuple =>
                {
                    var (imageButton, command) = tuple;

                    var parameter = imageButton.CommandParameter;

                    if (command.CanExecute(parameter))
                    {
                        command.Execute(parameter);
                    }
                });
        }

        private void UpdateImageButton()
        {
            if (_disconnected)
            {
                return;
            }

            // Only a FileImageSource with a non-blank File is loaded, and only onto a native view
            // with a non-zero Java handle and a Context; any other source leaves the current
            // drawable unchanged.
            this.VirtualControl()
                .Filter(x => !string.IsNullOrWhiteSpace((x.ImageSource as Microsoft.Maui.Controls.FileImageSource)?.File))
                .Merge(this.NativeControl().Filter(x => x.Handle != IntPtr.Zero && x.Context != null))
                .MatchSome(tuple =>
                {
                    var (virtualControl, nativeControl) = tuple;
                    try
                    {
                        nativeControl.SetImageDrawable(Microsoft.Maui.Controls.Compatibility.Platform.Android.ResourceManager.GetDrawable(nativeControl.Context, ((Microsoft.Maui.Controls.FileImageSource)virtualControl.ImageSource).File));
                    }
                    catch (ObjectDisposedException e)
                    {
                        // A native view disposed after the handle check throws here; the exception
                        // is logged and the image is skipped.
                        this.LogReport(e, "UpdateImageButton disposed");
                    }
                });
        }

        private void UpdateTintColor()
        {
            if (_disconnected)
            {
                return;
            }

            // Refreshes the native tint only while the Java handle is non-zero; an
            // ObjectDisposedException is logged rather than propagated.
            this.NativeControl()
                .Filter(x => x.Handle != IntPtr.Zero)
                .MatchSome(nativeControl =>
                {
                    try
                    {
                        nativeControl.UpdateTintColor();
                    }
                    catch (ObjectDisposedException e)
                    {
                        this.LogReport(e, "UpdateTintColor disposed");
                    }
                });
        }
    }
}

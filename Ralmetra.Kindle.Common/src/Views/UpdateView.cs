using System;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    /// <summary>
    /// The update window: shows the state of the last check (checking, loading with its progress,
    /// nothing found, downloaded) and lets the user install a downloaded update or stop loading one.
    /// </summary>
    public class UpdateView : ViewBase
    {
        private Label stateLabel;
        private Label progressLabel;
        private CustomButton installButton;
        private CustomButton cancelButton;

        public event Action StartUpdateBtnClick;
        public event Action CancelUpdateBtnClick;

        public UpdateView(Image favIcon) : base(favIcon)
        {
        }

        /// <summary>Opens the window, or brings its texts up to date when it is open.</summary>
        public void Show(UpdateState state)
        {
            if (Window == null)
            {
                Build();
            }

            var downloaded = state != null && !state.InProgress && !state.NoUpdate && state.DownloadedVersion != null;
            if (state == null || (state.InProgress && state.TotalBytes == 0))
            {
                stateLabel.Text = TextResources.CheckingUpdate;
            }
            else if (state.InProgress)
            {
                stateLabel.Text = TextResources.UpdateLoading;
            }
            else if (downloaded)
            {
                stateLabel.Text = $"{TextResources.UpdateDownloaded} ({state.DownloadedVersion})";
            }
            else
            {
                stateLabel.Text = TextResources.NoUpdateFound;
            }

            progressLabel.Visible = state != null && state.InProgress && state.TotalBytes > 0;
            if (progressLabel.Visible)
            {
                SetProgress(state.DownloadedBytes, state.TotalBytes, state.Percent);
            }

            installButton.Visible = downloaded;
            cancelButton.Visible = state != null && state.InProgress;
            Window.Show();
        }

        public void SetProgress(long loadedBytes, long totalBytes, double percent)
        {
            if (progressLabel == null)
            {
                return;
            }

            Xwt.Application.Invoke(() =>
            {
                stateLabel.Text = TextResources.UpdateLoading;
                progressLabel.Visible = true;
                progressLabel.Text = $"{TextResources.ProgressText}: {percent:0}% ({loadedBytes}/{totalBytes} B)";
                cancelButton.Visible = true;
            });
        }

        private void Build()
        {
            Window = new Window
            {
                Title = TextResources.CommonWindowTitle,
                Width = 500,
                Height = 300,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };

            var container = new VBox { MinWidth = 500, MinHeight = 300 };
            stateLabel = new Label
            {
                Margin = new WidgetSpacing(40, 50, 40, 0),
                HorizontalPlacement = WidgetPlacement.Center,
                Font = Resources.FontMontserrat18,
                TextColor = Resources.DarkGreyColor,
                Wrap = WrapMode.Word
            };
            container.PackStart(stateLabel);

            progressLabel = new Label
            {
                Margin = new WidgetSpacing(40, 20, 40, 0),
                HorizontalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial16,
                TextColor = Resources.GreyColor,
                Visible = false
            };
            container.PackStart(progressLabel);

            var buttons = new HBox { HorizontalPlacement = WidgetPlacement.Center, MarginTop = 40 };
            installButton = CreateButton(TextResources.Install, Resources.GreenColor, Resources.WhiteColor);
            installButton.Click += (s, e) =>
            {
                MarkInteraction();
                Close();
                StartUpdateBtnClick?.Invoke();
            };
            buttons.PackStart(installButton.Content);

            cancelButton = CreateButton(TextResources.Cancel, Resources.GreyWhiteColor, Resources.DarkGreyColor);
            cancelButton.Click += (s, e) =>
            {
                MarkInteraction();
                Close();
                CancelUpdateBtnClick?.Invoke();
            };
            buttons.PackStart(cancelButton.Content);

            var hideButton = CreateButton(TextResources.Hide, Resources.GreyWhiteColor, Resources.DarkGreyColor);
            hideButton.Click += (s, e) =>
            {
                MarkInteraction();
                Close();
            };
            buttons.PackStart(hideButton.Content);
            container.PackStart(buttons);

            Window.Content = container;
            Report("label");
        }

        private static CustomButton CreateButton(string text, Color background, Color labelColor)
        {
            return new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(10, 0, 10, 0),
                Height = 48,
                Width = 130,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = text,
                Background = background,
                FrameColor = background,
                LabelColor = labelColor
            };
        }
    }
}

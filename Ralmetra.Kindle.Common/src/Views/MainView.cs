/*
 * Builds and drives the main window: a strip of message boxes at the top, a subscription info
 * panel with a rotating banner column beside it, and a bottom bar showing device status, book
 * counts and the sync button. Show creates every widget, so the public update and show/error
 * methods that touch widgets need it to have run first. Sync progress arrives from the current
 * SynchronizationFlow's stream through a SerialDisposable, so switching flows drops the old
 * subscription. User actions leave the view only through the three public events and messages
 * published on the event classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.UsbCommon.Events;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Newtonsoft.Json;
using Optional;
using Optional.Collections;
using Xwt;
using Xwt.Drawing;
using Image = Xwt.Drawing.Image;
using Application = Xwt.Application;
#pragma warning disable 4014

namespace Ralmetra.Kindle.Common.Views
{
	public class MainView : ViewBase
	{
		/// <summary>
		/// Tags mark the info panel, settings row and bottom rows so they can be found again among
		/// their parent's children and rebuilt in place.
		/// </summary>
		private const string InfoBoxTag = "Info Box";
		private const string SettingsBoxTag = "Settings Box";
		private const string BooksInfoRowTag = "Books Info Row";
		private const string LastSyncRowTag = "Last Sync Row";
		/// <summary>
		/// Format used for the last-sync timestamp in the bottom bar: day and month before year,
		/// with a 24-hour clock.
		/// </summary>
		private const string LastSyncDateFormat = "dd.MM.yyyy HH:mm:ss";
		private const double WindowWidth = 800;
		private const double WindowHeight = 600;

		/// <summary>
		/// Every decoded banner image is resized to this size in SetBanners.
		/// </summary>
		private const double BannerWidth = 290;
		private const double BannerHeight = 243;

		public event Action StartSync;
		public event Action ShowSettingsWindow;
		public event Action OnShowNewKindleClick;

		/// <summary>
		/// Set true by Show and false when the window closes; the banner rotation loop runs only
		/// while it is true.
		/// </summary>
		public bool IsVisible { get; private set; }

		private Box messageBox;
		private Label messageLabel;
		/// <summary>
		/// Becomes Some when InitMessageBoxes runs; before that, ShowUsbDetectionInterruptedMessage
		/// and HideUsbDetectionInterruptedMessage do nothing.
		/// </summary>
		private Option<LongMessageActionBox> _usbDetectionInterruptedMessageBox;

		private Box errorBox;
		private HBox bannerButtonsBox;
		private Box bottomInfoBox;
		private Label errorLabel;
		private Label errorLabelContinue;
		private LinkWidget supportLink;
		private VBox windowContent;
		private Box mainContent;

		private Image[] bannerImages;
		private ImageView bannerImageView;
		private List<ImageView> bannerButtons;

		private CustomButton syncButton;
		private Loader syncLoader;
		private Label statusLabel;
		private ImageView statusIcon;
		private Box bottomTextInfo;

		private readonly IKindleDatabase db;
		/// <summary>
		/// None means there is no device context: SetKindleStatus then shows the device as not
		/// attached and not syncing.
		/// </summary>
		private Option<SynchronizationFlow> _syncFlow;

		private BannerData[] banners;
		/// <summary>
		/// Some only after InitBottomBox; progress events that arrive earlier update nothing.
		/// </summary>
		private Option<Label> _syncProgressionLabel;

		/// <summary>
		/// Static, so the index is shared by every MainView instance, and a newly shown view starts
		/// from the banner the previous one last selected.
		/// </summary>
		private static int selectedBannerNum;

		/// <summary>
		/// Measures time since the last banner change; a manual selection restarts it so
		/// auto-rotation waits the full delay again.
		/// </summary>
		private readonly Stopwatch rotateBannerTimeCounter = new Stopwatch();
		private readonly TimeSpan rotateBannerDelay = TimeSpan.FromSeconds(5);
		/// <summary>
		/// Assigning a new Disposable disposes the previous one, so at most one sync stream
		/// subscription is live at a time.
		/// </summary>
		private readonly SerialDisposable _progressSubscription = new SerialDisposable();
		private bool isAttached, isSyncInProgress;
		private UserUnlimitedInfo unlimInfo;

		private Label packNameLabel;
		private Label packDateLabel;
		private Label paymentTypeLabel;
		/// <summary>
		/// Guards the swap of the info panel in mainContent; C# locks are reentrant, so
		/// RemoveContentChild can take it again from inside InitInfoPanel.
		/// </summary>
		private readonly object updateInfoLock = new object();

		public MainView(IKindleDatabase db, Option<SynchronizationFlow> syncFlow, Image fav) : base(fav)
		{
			// A null database is rejected at once, because the info panel and bottom rows read
			// user and app data from it.
			this.db = db ?? throw new ArgumentNullException(nameof(db));
			_syncFlow = syncFlow;
			// Subscribing at construction lets progress events be routed to
			// OnSynchronizationChanged before Show runs; they only take effect once the progress
			// label exists.
			SubscribeSynchronizationStream(syncFlow);
		}

		public void SetSyncContext(Option<SynchronizationFlow> syncFlow)
		{
			// The new subscription replaces the previous flow's through the SerialDisposable.
			SubscribeSynchronizationStream(syncFlow);
			_syncFlow = syncFlow;
			// Refreshes the attached and in-progress indicators from the new flow; it touches the
			// status widgets, so Show must already have run.
			SetKindleStatus();
		}

		private void SubscribeSynchronizationStream(Option<SynchronizationFlow> syncFlow)
		{
			// None still assigns Disposable.Empty, which disposes any earlier subscription so the
			// old flow stops reporting.
			syncFlow.Match(
				sync => _progressSubscription.Disposable = sync.SynchronizationStream.Subscribe(OnSynchronizationChanged),
				() => _progressSubscription.Disposable = Disposable.Empty);
		}

		public void Show()
		{
			IsVisible = true;
			// Each call builds a fresh window and widget tree, replacing the references held in
			// the fields.
			Window = new Window
			{
				Title = TextResources.CommonWindowTitle,
				Width = WindowWidth,
				Height = WindowHeight,
				Icon = favIcon,
				Resizable = false,
				Padding = 0
			};
			// Each time the window is shown, NavigatedToMainView is published on the event bus.
			Observable
				.FromEventPattern(h => Window.Shown += h, h => Window.Shown -= h)
				.Subscribe(_ => MainViewEvents.NavigatedToMainView.Publish());

			// Clearing IsVisible on close ends StartRotateBanners at its next 100 ms check.
			Observable
				.FromEventPattern(h => Window.Closed += h, h => Window.Closed -= h)
				.Subscribe(_ => { IsVisible = false; });

			windowContent = new VBox
			{
				MinWidth = WindowWidth,
				WidthRequest = WindowWidth,
				MinHeight = WindowHeight
			};

			// Packing order sets vertical order: the message boxes sit above the main content, and
			// InitBottomBox uses PackEnd to anchor the bottom bar.
			InitMessageBoxes(windowContent);

			mainContent = new HBox
			{
				MinWidth = 729,
				MarginTop = 35,
				MarginLeft = 33,
				MarginRight = 33
			};

			// The info panel is packed at the start and the banner column at the end, so the panel
			// sits on the left and the banners on the right.
			InitInfoPanel(mainContent);
			InitBannerBox(mainContent);

			windowContent.PackStart(mainContent);
			InitBottomBox(windowContent);

			Window.Content = windowContent;
			Window.Show();
			Report("label");
		}

		private void OnSynchronizationChanged(SynchronizationEvent syncEvent)
		{
			// Only InProgress and Finished are handled; any other state throws
			// ArgumentOutOfRangeException inside the stream subscriber.
			switch (syncEvent.State)
			{
				case SynchronizationState.InProgress:
					UpdateTextOnSyncLabel(syncEvent);
					break;
				case SynchronizationState.Finished:
					HideSyncProgressionLabel();
					break;
				default: throw new ArgumentOutOfRangeException(nameof(SynchronizationEvent.State));
			}
		}

		private void UpdateTextOnSyncLabel(SynchronizationEvent syncEvent)
		{
			// The label is changed inside Application.Invoke so the widget update runs on the UI
			// loop; the label is shown on the first progress event. With BooksLeft 3 and
			// BooksCount 10, the format receives (3, 10) in that order.
			_syncProgressionLabel.MatchSome(label => Application.Invoke(() =>
			{
				if (!label.Visible)
				{
					label.Show();
				}

				label.Text = string.Format(
					TextResources.SynchronizationProgress,
					syncEvent.BooksLeft,
					syncEvent.BooksCount);
			}));
		}

		private void HideSyncProgressionLabel()
		{
			// Hiding goes through Application.Invoke as well, just like the progress update.
			_syncProgressionLabel.MatchSome(label => Application.Invoke(label.Hide));
		}

		private void InitBannerBox(Box mainContent)
		{
			var vbox = new VBox { MinWidth = BannerWidth, WidthRequest = BannerWidth };

			// Starts with no images and a hidden view, so the column stays empty until SetBanners
			// supplies data.
			bannerImages = new Image[0];
			bannerImageView = new ImageView
			{
				HorizontalPlacement = WidgetPlacement.Center,
				Cursor = CursorType.Hand,
				Visible = false,
				WidthRequest = BannerWidth,
				MinWidth = BannerWidth
			};
			bannerImageView.ButtonPressed += BannerImg_Pressed;
			vbox.PackStart(bannerImageView);

			bannerButtonsBox = new HBox {HorizontalPlacement = WidgetPlacement.Center, MarginTop = 15};
			if (IsMac)
			{
				bannerButtonsBox.MarginLeft = 25;
			}

			// Zero dots at first; SetBanners rebuilds them once the banner count is known.
			SetBannerButtons(0);
			vbox.PackStart(bannerButtonsBox);

			mainContent.PackEnd(vbox);
		}

		/// <summary>
		/// Decodes each banner's ImageData into an image resized to the banner size, shows the
		/// first, builds one dot per banner and starts rotation. An empty array returns early and
		/// leaves the view hidden. Any exception, including a failed decode, is logged and the
		/// remaining steps are skipped.
		/// </summary>
		internal void SetBanners(BannerData[] _banners)
		{
			try
			{
				banners = _banners;
				bannerImages = new Image[banners.Length];

				if (banners.Length == 0)
				{
					return;
				}

				for (int i = 0; i < banners.Length; i++)
				{
					using (var stream = new MemoryStream(banners[i].ImageData))
					{
						var img = Image.FromStream(stream);
						bannerImages[i] = img.WithSize(BannerWidth, BannerHeight);
					}
				}

				bannerImageView.Image = bannerImages[0];
				bannerImageView.Visible = true;
				// SetBannerButtons then calls ShowBannerByNumber with the shared
				// selectedBannerNum, which can replace the first image just set.
				SetBannerButtons(banners.Length);
				StartRotateBanners();
			}
			catch (Exception e)
			{
				this.LogReport(e, "SetBanners exception");
			}
		}

		/// <summary>
		/// Clears and rebuilds the dot row. Each dot's Tag holds its zero-based index, which the
		/// click handler reads back. With count 0 no dots are made and no banner is selected.
		/// </summary>
		internal void SetBannerButtons(int count)
		{
			bannerButtonsBox.Clear();
			bannerButtons = new List<ImageView>();
			for (int i = 0; i < count; i++)
			{
				var btnImg = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("dot_g.png")))
				{
					Margin = IsMac ? new WidgetSpacing(0, 0, 21, 0) : new WidgetSpacing(7, 0, 7, 0),
					HorizontalPlacement = WidgetPlacement.Center,
					Cursor = CursorType.Hand,
					Tag = i
				};
				btnImg.ButtonPressed += BannerButton_ButtonPressed;

				bannerButtons.Add(btnImg);
				// A single banner gets an invisible dot, since there is nothing to switch between.
				if (count == 1)
				{
					btnImg.Visible = false;
				}

				bannerButtonsBox.PackStart(btnImg);
			}

			if (count > 0)
			{
				ShowBannerByNumber(selectedBannerNum);
			}
		}

		private void BannerButton_ButtonPressed(object sender, ButtonEventArgs e)
		{
			if (e.Button == PointerButton.Left)
			{
				// The Tag set in SetBannerButtons is the index; restarting the counter keeps
				// auto-rotation from switching right after a manual pick.
				selectedBannerNum = (int) ((ImageView) sender).Tag;
				ShowBannerByNumber(selectedBannerNum);
				rotateBannerTimeCounter.Restart();
			}

			// Any pointer button counts as an interaction, not only the left one.
			MarkInteraction();
		}

		private void ShowBannerByNumber(int bannerNumber)
		{
			try
			{
				// Wraps an index past the end: with 3 dots, index 5 becomes 5 % 3 = 2.
				if (bannerNumber >= bannerButtons.Count)
				{
					bannerNumber %= bannerButtons.Count;
				}

				// The dot whose Tag equals the index gets the white image and every other dot gets
				// the grey one; each image is loaded again from the embedded resource.
				foreach (var btn in bannerButtons)
				{
					if (((int) btn.Tag) != bannerNumber)
					{
						btn.Image = Image.FromStream(ImagesReciever.GetEmbeddedImage("dot_g.png"));
					}
					else
					{
						btn.Image = Image.FromStream(ImagesReciever.GetEmbeddedImage("dot_w.png"));
					}
				}

				var selectedImage = bannerImages[selectedBannerNum];
				bannerImageView.Image = selectedImage;
			}
			catch (Exception e)
			{
				this.LogReport(e, "ShowBannerByNumber exception");
			}
		}

		/// <summary>
		/// Polls every 100 ms while IsVisible holds. Once 5 s have passed it advances
		/// selectedBannerNum and wraps it: with 3 banners, index 2 becomes 3, then 3 % 3 = 0. Being
		/// async void, it catches and logs its own exceptions, because none can reach a caller.
		/// </summary>
		private async void StartRotateBanners()
		{
			try
			{
				rotateBannerTimeCounter.Start();
				while (IsVisible)
				{
					// Because of the 100 ms polling step, a switch happens between 5.0 and about
					// 5.1 s after the last change.
					if (rotateBannerTimeCounter.Elapsed >= rotateBannerDelay)
					{
						rotateBannerTimeCounter.Restart();
						selectedBannerNum++;
						if (selectedBannerNum >= bannerButtons.Count)
						{
							selectedBannerNum %= bannerButtons.Count;
						}

						ShowBannerByNumber(selectedBannerNum);
					}

					await Task.Delay(100);
				}
			}
			catch (Exception e)
			{
				this.LogReport(e, "StartRotateBanners exception");
			}
		}

		private void BannerImg_Pressed(object sender, ButtonEventArgs e)
		{
			try
			{
				// Checking banners for null and the index against its length keeps clicks before
				// SetBanners, or with a stale index, from indexing past the array.
				if (e.Button == PointerButton.Left && banners != null && banners.Length > selectedBannerNum)
				{
					// UseShellExecute makes the system open the banner's target with its default
					// handler instead of treating it as an executable path.
					Process.Start(new ProcessStartInfo(banners[selectedBannerNum].TargetUrl) { UseShellExecute = true });
				}
			}
			catch (Exception r)
			{
				this.LogReport(r, "BannerImg_Pressed exception");
			}

			MarkInteraction();
		}

		/// <summary>
		/// Builds three stacked notices: a red error strip, a green new-Kindle strip and the
		/// USB-interrupted box. The error and new-Kindle strips start hidden, and the show/hide
		/// methods below toggle them.
		/// </summary>
		private void InitMessageBoxes(Box vbox)
		{
			errorBox = new HBox
			{
				ExpandHorizontal = true,
				MinWidth = WindowWidth,
				BackgroundColor = Resources.RedColor,
				MinHeight = 96,
				HorizontalPlacement = WidgetPlacement.Center,
				VerticalPlacement = WidgetPlacement.Center,
				Visible = false
			};
			errorBox.PackStart(new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("report.png")))
			{
				Margin = new WidgetSpacing(36, 34, 16, 33),
				HorizontalPlacement = WidgetPlacement.Center,
				VerticalPlacement = WidgetPlacement.Center
			});

			var box = new VBox
			{
				WidthRequest = 650,
				HorizontalPlacement = WidgetPlacement.Center
			};

			errorLabel = new Label
			{
				Margin = new WidgetSpacing(0, 14, 10, 0),
				Text = TextResources.AccessBlocked,
				HorizontalPlacement = WidgetPlacement.Center,
				Font = Resources.FontArial16,
				TextColor = Resources.WhiteColor,
				Wrap = WrapMode.Word
			};

			if (IsMac)
			{
				errorLabel.TextAlignment = Alignment.Center;
				errorLabel.WidthRequest = 400;
				errorLabel.MinWidth = 400;
			}

			box.PackStart(errorLabel);
			// Second error line, used only by ShowNetworkErrorMessage; ShowErrorMessage hides it
			// again.
			errorLabelContinue = new Label
			{
				Margin = new WidgetSpacing(0, 14, 10, 0),
				Text = string.Empty,
				HorizontalPlacement = WidgetPlacement.Center,
				Font = Resources.FontArial16,
				TextColor = Resources.WhiteColor,
				Wrap = WrapMode.Word,
				Visible = false,
			};
			box.PackStart(errorLabelContinue);
			// The support link is shown for general errors and hidden for network errors.
			supportLink = new LinkWidget(
				"https://support.example",
				IconType.Dark)
			{
				Text = TextResources.ContactWithSupport,
				Font = Resources.FontArial16,
				TextColor = Resources.WhiteColor,
				HorizontalPlacement = WidgetPlacement.Center
			};
			box.PackStart(supportLink.Content);

			errorBox.PackStart(box);
			vbox.PackStart(errorBox);

			messageBox = new HBox
			{
				ExpandHorizontal = true,
				MinWidth = WindowWidth,
				BackgroundColor = Resources.GreenColor,
				MinHeight = 96,
				HorizontalPlacement = WidgetPlacement.Center,
				VerticalPlacement = WidgetPlacement.Center,
				Visible = false
			};
			messageBox.PackStart(new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("report.png")))
			{
				Margin = new WidgetSpacing(36, 34, 16, 33),
				HorizontalPlacement = WidgetPlacement.Center
			});
			messageLabel = new Label
			{
				Margin = new WidgetSpacing(0, 0, 10, 0),
				Text = TextResources.KindleDetected,
				HorizontalPlacement = WidgetPlacement.Center,
				Font = Resources.FontArial18,
				TextColor = Resources.WhiteColor
			};
			messageBox.PackStart(messageLabel);
			var shortWarningBoxButton = new CustomButton(null, true)
			{
				Margin = new WidgetSpacing(0, 23, 52, 25),
				Height = 48,
				Width = 143,
				Font = Resources.FontMontserrat16,
				ExpandHorizontal = false,
				ExpandVertical = false,
				Text = TextResources.See,
				Background = Resources.GreenColor,
				FrameColor = Resources.WhiteColor,
				LabelColor = Resources.WhiteColor
			};
			// The button raises OnShowNewKindleClick on a left click.
			shortWarningBoxButton.Click += ShowBtn_Click;
			messageBox.PackEnd(shortWarningBoxButton.Content);
			vbox.PackStart(messageBox);
			_usbDetectionInterruptedMessageBox = new LongMessageActionBox(
				TextResources.UsbDetectionInterruptedMessage,
				TextResources.TryAgain,
				Resources.RedColor,
				WindowWidth,
				OnTryAgainDetectUsbClicked)
				.Some();
			// MatchSome on the value just wrapped in Some packs the box into the message column.
			_usbDetectionInterruptedMessageBox.MatchSome(vbox.PackStart);
		}

		private void ShowBtn_Click(object sender, ButtonEventArgs e)
		{
			if (e.Button == PointerButton.Left)
			{
				OnShowNewKindleClick?.Invoke();
			}

			MarkInteraction();
		}

		private void OnTryAgainDetectUsbClicked()
		{
			// The retry button only publishes a request; the view changes no state itself.
			UsbEvents.RetryDeviceDetectionRequested.Publish();
		}

		/// <summary>
		/// Builds a tagged info column from GetUnlimitedInfo. Each row appears only when its field
		/// is non-empty, and the finished column replaces any earlier one under updateInfoLock.
		/// </summary>
		private void InitInfoPanel(Box mainContent)
		{
			var vbox = new VBox {Tag = InfoBoxTag, MinWidth = 438};

			vbox.PackStart(CreatePackageLabel());

			unlimInfo = GetUnlimitedInfo();

			if (!string.IsNullOrEmpty(unlimInfo.PacketName))
			{
				var hboxPacket = new HBox
				{
					MarginTop = 30,
					MarginBottom = 14
				};

				hboxPacket.PackStart(new Label
				{
					Text = TextResources.YourPack,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16
				});

				packNameLabel = new Label
				{
					Text = unlimInfo.PacketName,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16Bold,
					MinWidth = 300,
					WidthRequest = 300,
					Wrap = WrapMode.Word
				};
				hboxPacket.PackStart(packNameLabel);

				vbox.PackStart(hboxPacket);
			}

			// No expiry row when the name is the "none" placeholder: GetUnlimitedInfo's defaults
			// show a "none" package row but no date row.
			if (!string.IsNullOrEmpty(unlimInfo.PacketName) && unlimInfo.PacketName != TextResources.none)
			{
				var hboxDate = new HBox {MarginBottom = 14};

				hboxDate.PackStart(new Label
				{
					Text = TextResources.ExpiryDate,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16
				});

				packDateLabel = new Label
				{
					Text = unlimInfo.ValidTo,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16Bold
				};
				hboxDate.PackStart(packDateLabel);

				vbox.PackStart(hboxDate);
			}

			if (!string.IsNullOrEmpty(unlimInfo.TransferMethod))
			{
				var hboxPaymentType = new HBox {MarginBottom = 14};

				hboxPaymentType.PackStart(new Label
				{
					Text = TextResources.PaymentMethod,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16
				});

				paymentTypeLabel = new Label
				{
					Text = unlimInfo.TransferMethod,
					TextColor = Resources.GreyColor,
					Font = Resources.FontArial16Bold
				};
				hboxPaymentType.PackStart(paymentTypeLabel);

				vbox.PackStart(hboxPaymentType);
			}

			if (!string.IsNullOrEmpty(unlimInfo.SpecialMessage))
			{
				// IsShowLink chooses between a link to the landing page built from
				// db.App.BaseAddress and a plain wrapped label.
				if (unlimInfo.IsShowLink)
				{
					var specialMessageLink = new LinkWidget(
						UniversalAddressType.KindleLandingPage.ToUrl(db.App.BaseAddress),
						IconType.None)
					{
						Text = unlimInfo.SpecialMessage,
						TextColor = Resources.GreyColor,
						Font = Resources.FontArial16Bold,
						HorizontalPlacement = WidgetPlacement.Start,
						MinHeight = 44,
						HeightRequest = 44,
						MinWidth = 390,
						WidthRequest = 390,
						Wrap = WrapMode.Word
					};
					vbox.PackStart(specialMessageLink.Content);
				}
				else
				{
					var specialMessageLayout = new HBox {MarginBottom = 14};

					var specialMessageLabel = new Label
					{
						Text = unlimInfo.SpecialMessage,
						TextColor = Resources.GreyColor,
						Font = Resources.FontArial16,
						MinWidth = 400,
						WidthRequest = 400,
						Wrap = WrapMode.Word
					};
					specialMessageLayout.PackStart(specialMessageLabel);

					vbox.PackStart(specialMessageLayout);
				}
			}

			var settingsLayout = CreateSettingsLayout();
			vbox.PackStart(settingsLayout);

			lock (updateInfoLock)
			{
				// Removing by tag before packing means repeated calls never leave two info panels
				// side by side.
				RemoveContentChild(InfoBoxTag);
				mainContent.PackStart(vbox);
			}
		}

		private Label CreatePackageLabel()
		{
			return new Label
			{
				Margin = new WidgetSpacing(0, 5, 0, 0),
				Text = TextResources.Pack,
				MinHeight = IsMac ? 45 : 36,
				HorizontalPlacement = WidgetPlacement.Start,
				VerticalPlacement = WidgetPlacement.Center,
				Font = Resources.FontMontserrat24,
				TextColor = Resources.DarkGreyColor
			};
		}

		/// <summary>
		/// Removes the first child of mainContent whose Tag equals the given string; when none
		/// matches it does nothing.
		/// </summary>
		private void RemoveContentChild(string tag)
		{
			lock (updateInfoLock)
			{
				var child = mainContent.Children.FirstOrDefault(x => x.Tag as string == tag);
				if (child != null)
				{
					mainContent.Remove(child);
				}
			}
		}

		private HBox CreateSettingsLayout()
		{
			var settingsLayout = new HBox
			{
				Tag = SettingsBoxTag,
				ExpandHorizontal = true,
				HorizontalPlacement = WidgetPlacement.Start
			};
			var settingsImage = new ImageView
			{
				HorizontalPlacement = WidgetPlacement.Center,
				VerticalPlacement = WidgetPlacement.Center,
				MinHeight = 20,
				MinWidth = 20,
				Margin = 9,
				Image = Image.FromStream(ImagesReciever.GetEmbeddedImage("settings_icon.png"))
			};

			var settingsButton = new CustomButton(settingsImage, true)
			{
				Text = TextResources.Settings,
				Margin = 0,
				Height = 46,
				Width = 197,
				ExpandHorizontal = false,
				ExpandVertical = false,
				Background = Resources.WhiteColor,
				FrameColor = Resources.GreyColor,
				LabelColor = Resources.DarkGreyColor
			};
			settingsButton.Click += SettingsButton_Click;
			settingsLayout.PackEnd(settingsButton.Content, false,
				WidgetPlacement.End, WidgetPlacement.Start);
			return settingsLayout;
		}

		/// <summary>
		/// Only a left click opens settings; unlike the other handlers, this one does not call
		/// MarkInteraction.
		/// </summary>
		private void SettingsButton_Click(object sender, ButtonEventArgs e)
		{
			if (e.Button == PointerButton.Left)
			{
				ShowSettingsWindow?.Invoke();
			}
		}

		/// <summary>
		/// Does nothing when the user has no Unlimited data, so the last panel stays. Otherwise it
		/// rebuilds the info panel, device status and bottom rows. It uses mainContent, so Show
		/// must have run.
		/// </summary>
		public void UpdateInfo()
		{
			if (db?.User?.Unlimited == null)
			{
				return;
			}

			var vInfoBox = mainContent.Children.FirstOrDefault(
				ch => ch.Tag as string == InfoBoxTag);
			if (vInfoBox != null)
			{
				mainContent.Remove(vInfoBox);
			}

			InitInfoPanel(mainContent);
			SetKindleStatus();
			SetBottomInfo();
		}

		/// <summary>
		/// Turns the stored subscription into display text. Fields default to the "none"
		/// placeholder. A package that allows no Kindle, the None state and the Error state return
		/// early. Other states compare elapsed local time with the server's remaining seconds, and
		/// the outcome picks the name, payment method and message.
		/// </summary>
		private UserUnlimitedInfo GetUnlimitedInfo()
		{
			var result = new UserUnlimitedInfo
			{
				PacketName = TextResources.none,
				TransferMethod = TextResources.none,
				ValidTo = TextResources.none
			};

			if (db?.User?.Unlimited == null)
			{
				return result;
			}

			// A named package with MaxKindleCount below 1 clears name and method, so those rows
			// are hidden, and shows a link message instead.
			if ((db.User.Unlimited.MaxKindleCount < 1) && (db.User.Unlimited.PacketName != null))
			{
				result.PacketName = null;
				result.TransferMethod = null;
				result.SpecialMessage = TextResources.PacketNotForKindle;
				result.IsShowLink = true;
				return result;
			}

			switch (db.User.Unlimited.State)
			{
				case UnlimitedState.None:
				{
					result.SpecialMessage = TextResources.TryForFreeText;
					result.IsShowLink = true;
					return result;
				}
				case UnlimitedState.Error:
				{
					// Only the Unknown error code gets the expired message; other error codes keep
					// the bare defaults.
					if (db.User.Unlimited.ErrorCode == UnlimitedError.Unknown)
					{
						result.SpecialMessage = TextResources.PacketExpired;
						result.IsShowLink = true;
					}

					return result;
				}
			}

			result.ValidTo = db.User.Unlimited.LocalExpirationTime.ToString("dd.MM.yyyy");

			var now = DateTime.Now;
			// With no recorded sync, default(DateTime) makes the elapsed time very large, so the
			// package is treated as past expiry.
			var lastSyncDate = db.App.LastSyncDate ?? default(DateTime);
			var dataFromExpirationServer = TimeSpan.FromSeconds(db.User.Unlimited.SecondsTillExpiration);
			var passedSinceLastSync = now - lastSyncDate;
			// Negative means still valid. After a sync 2 hours ago with 86400 s left, 7200 − 86400
			// = −79200 s, so the first branch runs.
			var timeToExpire = passedSinceLastSync - dataFromExpirationServer;
			if (timeToExpire.TotalSeconds < 0)
			{
				// A state not listed here keeps the "none" defaults for name and method.
				switch (db.User.Unlimited.State)
				{
					case UnlimitedState.Demo:
						result.PacketName = db.User.Unlimited.PacketName + TextResources.trialPeriod;
						result.TransferMethod = TextResources.AutoEachMonth;
						break;
					case UnlimitedState.Ok:
						result.PacketName = db.User.Unlimited.PacketName;
						result.TransferMethod = TextResources.AutoEachMonth;
						break;
					case UnlimitedState.Single:
						result.PacketName = db.User.Unlimited.PacketName;
						result.TransferMethod = TextResources.OneTimePayment;
						break;
					case UnlimitedState.Canceled:
						result.PacketName = db.User.Unlimited.PacketName;
						result.TransferMethod = TextResources.NoRenewal;
						break;
					case UnlimitedState.Rejected:
						result.PacketName = db.User.Unlimited.PacketName;
						result.TransferMethod = TextResources.AutoEachMonth;
						result.SpecialMessage = TextResources.PaymentRejected;
						break;
				}
			}
			else
			{
				switch (db.User.Unlimited.State)
				{
					case UnlimitedState.Demo:
					case UnlimitedState.Ok:
						result.SpecialMessage = TextResources.PacketStateIsUnknown;
						break;
					case UnlimitedState.Single:
					case UnlimitedState.Canceled:
						result.PacketName = TextResources.none;
						result.TransferMethod = TextResources.none;
						result.SpecialMessage = TextResources.PacketExpired;
						result.IsShowLink = true;
						break;
					case UnlimitedState.Rejected:
						// A rejected payment keeps the package shown for 5 days after the last
						// sync; after that the state is reported as unknown.
						if (passedSinceLastSync <= TimeSpan.FromDays(5))
						{
							result.PacketName = db.User.Unlimited.PacketName;
							result.TransferMethod = TextResources.AutoEachMonth;
							result.SpecialMessage = TextResources.PaymentRejected;
						}
						else
						{
							result.SpecialMessage = TextResources.PacketStateIsUnknown;
						}

						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Builds the bottom bar: a status line with the sync button, then two empty tagged rows
		/// that SetBottomInfo fills.
		/// </summary>
		private void InitBottomBox(Box vbox)
		{
			bottomInfoBox = new HBox
			{
				Margin = new WidgetSpacing(32, 0, 32, 40),
				ExpandHorizontal = true,
				MinHeight = 144,
				MinWidth = 728,
				BackgroundColor = Resources.GreyWhiteColor
			};

			syncLoader = new Loader {Visible = true};
			((ImageView) syncLoader.Content).Image =
				Image.FromStream(ImagesReciever.GetEmbeddedImage("sync_w.png"));
			syncButton = new CustomButton(syncLoader.Content, true)
			{
				Margin = default(WidgetSpacing),
				Text = TextResources.SyncInProgress,
				Font = Resources.FontMontserrat16,
				Height = 46
			};
			syncButton.Click += SyncButton_Click;
			// Created hidden; SetBottomInfo packs it at the end of the books row, and progress
			// events show or hide it.
			_syncProgressionLabel = new Label
			{
				Font = Resources.FontArial14,
				TextColor = Resources.DarkGreyColor,
				HorizontalPlacement = WidgetPlacement.Center,
				MarginTop = 15,
				MarginRight = 64,
				Visible = false
			}.Some();

			bottomTextInfo = new VBox
			{
				Margin = new WidgetSpacing(32, 16, 0, 0)
			};

			var indicatorbox = new HBox
			{
				ExpandHorizontal = true,
				MinWidth = 672
			};
			indicatorbox.PackStart(new Label
			{
				Text = TextResources.KindleReader,
				HorizontalPlacement = WidgetPlacement.Start,
				Font = Resources.FontMontserrat18,
				TextColor = Resources.GreyColor,
				MarginRight = 17
			});
			statusIcon = new ImageView
			{
				HorizontalPlacement = WidgetPlacement.Center,
				VerticalPlacement = WidgetPlacement.Center,
				MinHeight = 18,
				MinWidth = 18
			};
			statusLabel = new Label
			{
				HorizontalPlacement = WidgetPlacement.Start,
				Font = Resources.FontArial14
			};

			indicatorbox.PackStart(statusIcon);
			indicatorbox.PackStart(statusLabel);
			indicatorbox.PackEnd(syncButton.Content);

			// Must follow the creation of statusIcon, statusLabel and syncButton, because
			// SetKindleStatus writes to all three.
			SetKindleStatus();

			bottomTextInfo.PackStart(indicatorbox);

			var booksInfoBox = new HBox {Tag = BooksInfoRowTag};

			bottomTextInfo.PackStart(booksInfoBox);
			var lastSyncBox = new HBox {Tag = LastSyncRowTag};

			bottomTextInfo.PackStart(lastSyncBox);

			SetBottomInfo();
			bottomInfoBox.PackStart(bottomTextInfo);
			vbox.PackEnd(bottomInfoBox);
		}

		/// <summary>
		/// Finds each tagged row, clears it and refills it, so it can be called again after data
		/// changes.
		/// </summary>
		private void SetBottomInfo()
		{
			bottomTextInfo.Children.FirstOrNone(ch => ch.Tag as string == BooksInfoRowTag)
				.Map(x => x as Box).MatchSome(row =>
				{
					row.Clear();
					// Missing data counts as 0. int.MaxValue means unlimited and uses a separate
					// text; otherwise, with 7 left of 10, the format gets (3, 10).
					var left = db.User?.Unlimited?.DownloadsLeft ?? 0;
					var max = db.User?.Unlimited?.MaxDownloadsPerMonth ?? 0;
					var booksInfoLabel = CreateBottomInfoLabel((left == int.MaxValue)
						? TextResources.UnlimitedBooksDownloaded
						: string.Format(TextResources.BooksDownloaded, max - left, max));
					booksInfoLabel.MarginTop = 15;
					row.PackStart(booksInfoLabel);
					// Clear removed the progress label too, so it is packed again at the row's
					// end.
					_syncProgressionLabel.MatchSome(row.PackEnd);
				});

			bottomTextInfo.Children.FirstOrNone(ch => ch.Tag as string == LastSyncRowTag).Map(x => x as Box)
				.MatchSome(row =>
				{
					row.Clear();
					row.PackStart(CreateBottomInfoLabel(TextResources.LastSync));
					// A null LastSyncDate shows the "never" text instead of a timestamp.
					string dt = db.App.LastSyncDate.ToOption().Map(d => d.ToString(LastSyncDateFormat))
						.ValueOr(TextResources.never);
					row.PackStart(CreateBottomInfoLabel(dt));
				});
		}

		private static Label CreateBottomInfoLabel(string text)
		{
			return new Label
			{
				Text = text,
				HorizontalPlacement = WidgetPlacement.Start,
				Font = Resources.FontArial14,
				TextColor = Resources.GreyColor
			};
		}

		private void SyncButton_Click(object sender, ButtonEventArgs e)
		{
			if (e.Button == PointerButton.Left)
			{
				// Clicks are ignored while a sync is running; isSyncInProgress is refreshed only
				// by SetKindleStatus.
				if (isSyncInProgress)
				{
					return;
				}

				// Switches the button to its in-progress look before raising StartSync.
				ShowSyncButton(true);
				StartSync?.Invoke();
			}

			MarkInteraction();
		}

		private void SetKindleStatus()
		{
			// With no flow, both flags default to false, so the device shows as not attached and
			// the button as idle.
			isAttached = _syncFlow.Map(s => s.IsAttached).ValueOr(false);
			isSyncInProgress = _syncFlow.Map(s => s.IsSyncInProgress).ValueOr(false);

			if (isAttached)
			{
				statusIcon.Image = Image.FromStream(ImagesReciever.GetEmbeddedImage("check circle.png"));
				statusLabel.Text = TextResources.ATTACHED;
				statusLabel.TextColor = Resources.GreenColor;
			}
			else
			{
				statusIcon.Image = Image.FromStream(ImagesReciever.GetEmbeddedImage("remove circle.png"));
				statusLabel.Text = TextResources.NOT_ATTACHED;
				statusLabel.TextColor = Resources.RedColor;
			}

			ShowSyncButton(isSyncInProgress);
		}

		/// <summary>
		/// The Tag records the shown state. The in-progress layout is wider (301 vs 197) to fit the
		/// longer label and starts the loader. The idle layout resets the icon and stops it.
		/// </summary>
		private void ShowSyncButton(bool isInProgress)
		{
			syncButton.Content.Tag = isInProgress;
			if (isInProgress)
			{
				syncButton.Width = 301;
				syncButton.Text = TextResources.SyncInProgress;
				syncButton.Background = Resources.YellowColor;
				syncButton.FrameColor = Resources.YellowColor;
				syncButton.LabelColor = Resources.DarkGreyColor;
				syncLoader.IsActive = true;
			}
			else
			{
				syncButton.Width = 197;
				syncButton.Text = TextResources.StartSync;
				((ImageView) syncLoader.Content).Image =
					Image.FromStream(ImagesReciever.GetEmbeddedImage("sync_w.png"));
				syncLoader.IsActive = false;

				syncButton.LabelColor = Resources.DarkGreyColor;
				syncButton.Background = Resources.YellowColor;
				syncButton.FrameColor = Resources.YellowColor;
			}
		}

		public void HideErrorMessage()
		{
			if (errorBox != null)
			{
				errorBox.Visible = false;
			}
		}

		public void HideNewKindleMessage()
		{
			if (messageBox != null)
			{
				messageBox.Visible = false;
			}
		}

		public void ClearMessageEvents()
		{
			// Drops every subscriber of OnShowNewKindleClick, not just one.
			OnShowNewKindleClick = null;
		}

		public void ShowNewKindle()
		{
			if (messageBox != null)
			{
				messageBox.Visible = true;
			}
		}

		public void ShowUsbDetectionInterruptedMessage()
		{
			_usbDetectionInterruptedMessageBox.MatchSome(x => x.Visible = true);
		}

		public void HideUsbDetectionInterruptedMessage()
		{
			_usbDetectionInterruptedMessageBox.MatchSome(x => x.Visible = false);
		}

		/// <summary>
		/// Unlike the Hide methods, this and ShowErrorMessage use the widgets without a null check,
		/// so Show must have run. A network error uses both lines and hides the support link.
		/// </summary>
		public void ShowNetworkErrorMessage()
		{
			errorBox.Visible = true;
			errorLabel.Text = TextResources.NetworkErrorLine1;
			errorLabelContinue.Text = TextResources.NetworkErrorLine2;
			errorLabelContinue.Visible = true;
			supportLink.Visible = false;
		}

		public void ShowErrorMessage(string text)
		{
			// Reverses the network layout: one line with the given text, plus the support link.
			errorBox.Visible = true;
			errorLabel.Text = text;
			errorLabelContinue.Visible = false;
			supportLink.Visible = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing the SerialDisposable ends the current stream subscription, so no
				// further progress callbacks reach this view.
				_progressSubscription.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}

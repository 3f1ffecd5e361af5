using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;


#nullable disable
namespace Ralmetra.Viewer.Toc
{
	public partial class ViewerTocView : global::Microsoft.Maui.Controls.ContentView, global::System.IDisposable
	{
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("TocViewPage")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("BackButton")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("HostView")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull("Parallax")]
		private void InitializeComponent()
		{
			var backButton = new global::Ralmetra.Controls.ImageButton();
			var hostView = new global::Ralmetra.Controls.TabHostView();
			var parallax = new global::Ralmetra.Controls.ParallaxView();

			global::Microsoft.Maui.Controls.Internals.INameScope nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
			global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("TocViewPage", this);
			if (this.StyleId == null) this.StyleId = "TocViewPage";
			nameScope.RegisterName("BackButton", backButton);
			if (backButton.StyleId == null) backButton.StyleId = "BackButton";
			nameScope.RegisterName("HostView", hostView);
			if (hostView.StyleId == null) hostView.StyleId = "HostView";
			nameScope.RegisterName("Parallax", parallax);
			if (parallax.StyleId == null) parallax.StyleId = "Parallax";
			TocViewPage = this;
			BackButton = backButton;
			HostView = hostView;
			Parallax = parallax;

			var tabTemplate = new global::Microsoft.Maui.Controls.DataTemplate();
			var tabTemplateResources = new global::Microsoft.Maui.Controls.ResourceDictionary();
			var tabTemplateLoader = new TabTemplateLoader
			{
				root = this,
				parentValues = new object[] { tabTemplate, tabTemplateResources, this },
			};
			tabTemplate.LoadTemplate = tabTemplateLoader.LoadDataTemplate;
			tabTemplateResources.Add("ViewerTabHostViewDataTemplate", tabTemplate);

			this.SetBinding(global::Ralmetra.Controls.Effects.SwipeRight.SwipeRightCommandProperty, new global::Microsoft.Maui.Controls.Binding("GoBackCommand"));

			var baseTabItemStyle = new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TabItem))
			{
				Setters =
				{
					new global::Microsoft.Maui.Controls.Setter
					{
						Property = global::Ralmetra.Controls.TabItem.FontFamilyProperty,
						Value = Ralmetra.Constants.Fonts.MontserratSemiBold
					},
					new global::Microsoft.Maui.Controls.Setter
					{
						Property = global::Ralmetra.Controls.TabItem.FontSizeProperty,
						Value = 14d
					},
					new global::Microsoft.Maui.Controls.Setter
					{
						Property = global::Ralmetra.Controls.TabItem.TextPaddingProperty,
						Value = new global::Microsoft.Maui.Thickness(12, 4, 12, 8)
					},
				},
			};
			this.Resources.Add("BaseTabItemStyle", baseTabItemStyle);
			this.Resources.Add("TocBackgroundColor", new global::Microsoft.Maui.Graphics.Color ());
			this.Resources.Add("TocGridStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid))
				{
				}
			);
			this.Resources.Add("TocLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
				}
			);
			this.Resources.Add("TocMenuImageButtonStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.ImageButton))
				{
				}
			);
			this.Resources.Add("TocTabItemStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TabItem))
				{
					BasedOn = baseTabItemStyle
				}
			);
			this.Resources.Add("SwappableListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.SwappableViewerListView))
				{
				}
			);
			this.Resources.Add("ViewerTocListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
				}
			);
			this.Resources.Add("ViewerListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerSearchCollectionView))
				{
				}
			);
			this.Resources.Add("ViewerSettingsListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
				}
			);
			this.Resources.Add("TocContentLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
				}
			);
			this.Resources.Add("TocTimeLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
				}
			);
			this.Resources.Add("TocSeparatorStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.BoxView))
				{
				}
			);
			this.Resources.Add("PreviousItemColor", new global::Microsoft.Maui.Graphics.Color ());
			this.Resources.Add("CurrentItemColor", new global::Microsoft.Maui.Graphics.Color ());
			this.Resources.Add("NextItemColor", new global::Microsoft.Maui.Graphics.Color ());
			this.Resources.Add("ChapterLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.EbookChapterLabel))
				{
				}
			);
			this.Resources.Add("DayTocGridStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.LightColors.ViewerBackground
						},
					},
				}
			);
			this.Resources.Add("DayTocLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.LightColors.ToolbarTextColor
						},
					},
				}
			);
			this.Resources.Add("DayTocMenuImageButtonStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ImageButton))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ImageButton.TintColorProperty,
							Value = Ralmetra.Theme.LightColors.ViewerAssetColor
						},
					},
				}
			);
			this.Resources.Add("DayTocTabItemStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TabItem))
				{
					BasedOn = baseTabItemStyle
					,Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.SelectedTabColorProperty,
							Value = Ralmetra.Theme.LightColors.HighContrastLabelTextColor
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.UnselectedTabColorProperty,
							Value = Ralmetra.Theme.LightColors.TocInactiveTabColor
						},
					},
				}
			);
			this.Resources.Add("DaySwappableListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.SwappableViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.LightColors.PageBackgroundAlternative
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.SwappableViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("DayViewerTocListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.LightColors.PageBackgroundAlternative
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("DayViewerListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerSearchCollectionView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerSearchCollectionView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("DayViewerSettingsListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("DayTocContentLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.LightColors.PrimaryLabelTextColor
						},
					},
				}
			);
			this.Resources.Add("DayTocTimeLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.LightColors.TocTimeLabel
						},
					},
				}
			);
			this.Resources.Add("DayTocSeparatorStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.BoxView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.LightColors.SeparatorLineColor
						},
					},
				}
			);
			this.Resources.Add("DayTocThemedNoResultsIconStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TintedFastImage))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TintedFastImage.TintColorProperty,
							Value = Ralmetra.Theme.LightColors.NoResultsAssetColor
						},
					},
				}
			);
			this.Resources.Add("DayTocNoResultsLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.LightColors.VeryLightLabelTextColor
						},
					},
				}
			);
			this.Resources.Add("DayChapterLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.EbookChapterLabel))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.AfterCurrentColorProperty,
							Value = Ralmetra.Theme.LightColors.TocNextItem
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.BeforeCurrentColorProperty,
							Value = Ralmetra.Theme.LightColors.TocPreviousItem
						},
					},
				}
			);
			this.Resources.Add("NightTocGridStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.DarkColors.ViewerBackground
						},
					},
				}
			);
			this.Resources.Add("NightTocLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.DarkColors.ToolbarTextColor
						},
					},
				}
			);
			this.Resources.Add("NightTocMenuImageButtonStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ImageButton))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ImageButton.TintColorProperty,
							Value = Ralmetra.Theme.DarkColors.ViewerAssetColor
						},
					},
				}
			);
			this.Resources.Add("NightTocTabItemStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TabItem))
				{
					BasedOn = baseTabItemStyle
					,Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.SelectedTabColorProperty,
							Value = Ralmetra.Theme.DarkColors.HighContrastLabelTextColor
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.UnselectedTabColorProperty,
							Value = Ralmetra.Theme.DarkColors.TocInactiveTabColor
						},
					},
				}
			);
			this.Resources.Add("NightSwappableListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.SwappableViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.DarkColors.PageBackgroundAlternative
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.SwappableViewerListView.UseLightStyleProperty,
							Value = false
						},
					},
				}
			);
			this.Resources.Add("NightViewerListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerSearchCollectionView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerSearchCollectionView.UseLightStyleProperty,
							Value = false
						},
					},
				}
			);
			this.Resources.Add("NightViewerSettingsListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = false
						},
					},
				}
			);
			this.Resources.Add("NightViewerTocListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.DarkColors.PageBackgroundAlternative
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = false
						},
					},
				}
			);
			this.Resources.Add("NightTocContentLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.DarkColors.PrimaryLabelTextColor
						},
					},
				}
			);
			this.Resources.Add("NightTocTimeLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.DarkColors.TocTimeLabel
						},
					},
				}
			);
			this.Resources.Add("NightTocSeparatorStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.BoxView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Theme.DarkColors.SeparatorLineColor
						},
					},
				}
			);
			this.Resources.Add("NightTocThemedNoResultsIconStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TintedFastImage))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TintedFastImage.TintColorProperty,
							Value = Ralmetra.Theme.DarkColors.NoResultsAssetColor
						},
					},
				}
			);
			this.Resources.Add("NightTocNoResultsLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Theme.DarkColors.VeryLightLabelTextColor
						},
					},
				}
			);
			this.Resources.Add("NightChapterLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.EbookChapterLabel))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.AfterCurrentColorProperty,
							Value = Ralmetra.Theme.DarkColors.TocNextItem
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.BeforeCurrentColorProperty,
							Value = Ralmetra.Theme.DarkColors.TocPreviousItem
						},
					},
				}
			);
			this.Resources.Add("SepiaTocGridStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaLight
						},
					},
				}
			);
			this.Resources.Add("SepiaTocLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark
						},
					},
				}
			);
			this.Resources.Add("SepiaTocMenuImageButtonStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ImageButton))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ImageButton.TintColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark
						},
					},
				}
			);
			this.Resources.Add("SepiaTocTabItemStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TabItem))
				{
					BasedOn = baseTabItemStyle
					,Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.SelectedTabColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TabItem.UnselectedTabColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark50
						},
					},
				}
			);
			this.Resources.Add("SepiaSwappableListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.SwappableViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaLight
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.SwappableViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("SepiaViewerTocListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaLight
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("SepiaViewerListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerSearchCollectionView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerSearchCollectionView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("SepiaViewerSettingsListViewStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.ViewerListView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.ViewerListView.UseLightStyleProperty,
							Value = true
						},
					},
				}
			);
			this.Resources.Add("SepiaTocContentLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark75
						},
					},
				}
			);
			this.Resources.Add("SepiaTocTimeLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark25
						},
					},
				}
			);
			this.Resources.Add("SepiaTocSeparatorStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.BoxView))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
							Value = Ralmetra.Constants.Colors.ItemSeparatorColor
						},
					},
				}
			);
			this.Resources.Add("SepiaTocThemedNoResultsIconStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.TintedFastImage))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.TintedFastImage.TintColorProperty,
							Value = Ralmetra.Constants.Colors.RalmetraLightGray
						},
					},
				}
			);
			this.Resources.Add("SepiaTocNoResultsLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Label))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Microsoft.Maui.Controls.Label.TextColorProperty,
							Value = Ralmetra.Constants.Colors.RalmetraLightGray
						},
					},
				}
			);
			this.Resources.Add("SepiaChapterLabelStyle", 
				new global::Microsoft.Maui.Controls.Style(typeof(global::Ralmetra.Controls.EbookChapterLabel))
				{
					Setters =
					{
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.AfterCurrentColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark75
						},
						new global::Microsoft.Maui.Controls.Setter
						{
							Property = global::Ralmetra.Controls.EbookChapterLabel.BeforeCurrentColorProperty,
							Value = Ralmetra.Constants.Colors.SepiaDark25
						},
					},
				}
			);
			this.Resources.Add(tabTemplateResources);

			var rootGrid = new global::Microsoft.Maui.Controls.Grid()
			{
			};
			rootGrid.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "TocGridStyle");
			rootGrid.RowSpacing = 0;
			rootGrid.GestureRecognizers.Add(new global::Microsoft.Maui.Controls.TapGestureRecognizer());
			rootGrid.RowDefinitions.Add(new global::Microsoft.Maui.Controls.RowDefinition(){Height = global::Microsoft.Maui.GridLength.Auto});
			rootGrid.RowDefinitions.Add(new global::Microsoft.Maui.Controls.RowDefinition(){Height = global::Microsoft.Maui.GridLength.Star});

			var headerGrid = new global::Microsoft.Maui.Controls.Grid()
			{
				HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill,
				VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill,
				RowSpacing = 0,
			};
			headerGrid.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "TocBackgroundColor");
			headerGrid.RowDefinitions.Add(new global::Microsoft.Maui.Controls.RowDefinition(){Height = new global::Microsoft.Maui.GridLength(56)});
			headerGrid.RowDefinitions.Add(new global::Microsoft.Maui.Controls.RowDefinition(){Height = global::Microsoft.Maui.GridLength.Auto});

			var titleGrid = new global::Microsoft.Maui.Controls.Grid()
			{
				RowSpacing = 0,
				HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill,
			};
			global::Microsoft.Maui.Controls.Grid.SetRow(titleGrid, 0);

			backButton.Margin = new global::Microsoft.Maui.Thickness(6, 0);
			backButton.HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Start;
			backButton.VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Center;
			backButton.SetBinding(global::Ralmetra.Controls.ImageButton.CommandProperty, new global::Microsoft.Maui.Controls.Binding("GoBackCommand"));
			backButton.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "TocMenuImageButtonStyle");
			backButton.SetValue(global::Ralmetra.Controls.ImageButton.ImageSourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("icon_darkgrey_arrowleft"));
			backButton.SetValue(global::Ralmetra.Controls.Effects.Automation.UiIdProperty, global::Ralmetra.Controls.Effects.UiId.GoBackButton);
			titleGrid.Children.Add(backButton);

			var titleLabel = new global::Microsoft.Maui.Controls.Label()
			{
				LineBreakMode = global::Microsoft.Maui.LineBreakMode.TailTruncation,
				HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Center,
				VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Center,
				FontSize = 16,
				Margin = new global::Microsoft.Maui.Thickness(56, 0),
			};
			titleLabel.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, "TocLabelStyle");
			titleLabel.FontFamily = Ralmetra.Constants.Fonts.MontserratSemiBold;
			titleLabel.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Title"));
			TitleLabel = titleLabel;
			titleGrid.Children.Add(titleLabel);
			headerGrid.Children.Add(titleGrid);

			hostView.TabTemplate = tabTemplate;
			hostView.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "TocBackgroundColor");
			hostView.SetValue(global::Ralmetra.Controls.TabHostView.UnderlineHeightProperty, 2d);
			hostView.HeightRequest = 45;
			hostView.SetValue(global::Ralmetra.Controls.TabHostView.UnderlineColorProperty, Ralmetra.Constants.Colors.RalmetraGreen);
			hostView.SetValue(global::Ralmetra.Controls.TabHostView.UnderlineSelectedTabProperty, true);
			hostView.SetBinding(global::Ralmetra.Controls.TabHostView.TabSelectedCommandProperty, new global::Microsoft.Maui.Controls.Binding("SwitchTabCommand"));
			if (DeviceInfo.Platform == DevicePlatform.Android)
			{
				hostView.TabSpacing = 10;
				hostView.Padding = new global::Microsoft.Maui.Thickness(20, 0);
				hostView.FillEntireDeviceWidth = false;
			}
			else if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				hostView.TabSpacing = 0;
				hostView.Padding = new global::Microsoft.Maui.Thickness(0);
				hostView.FillEntireDeviceWidth = true;
			}
			hostView.SetBinding(global::Ralmetra.Controls.TabHostView.TabsProperty, new global::Microsoft.Maui.Controls.Binding("TocTabs"));
			hostView.SetBinding(global::Ralmetra.Controls.TabHostView.SelectedIndexProperty, new global::Microsoft.Maui.Controls.Binding("Position"));
			if (DeviceInfo.Idiom == DeviceIdiom.Phone)
			{
				hostView.CenterContent = false;
			}
			else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
			{
				hostView.CenterContent = true;
			}
			global::Microsoft.Maui.Controls.Grid.SetRow(hostView, 1);
			headerGrid.Children.Add(hostView);
			rootGrid.Children.Add(headerGrid);

			global::Microsoft.Maui.Controls.Grid.SetRow(parallax, 1);
			parallax.VerticalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill;
			parallax.HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill;
			parallax.AnimationDuration = 250;
			parallax.EnableSwipe = false;
			parallax.ShowIndicators = false;
			parallax.SetBinding(global::Ralmetra.Controls.ParallaxView.ItemsSourceProperty, new global::Microsoft.Maui.Controls.Binding("Tabs"));
			parallax.SetBinding(global::Ralmetra.Controls.ParallaxView.CurrentIndexProperty, new global::Microsoft.Maui.Controls.Binding("Position"));
			parallax.EnableAnimation = true;
			rootGrid.Children.Add(parallax);
			this.Content = rootGrid;
		}
	}
}

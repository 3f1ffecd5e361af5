using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.I18n
{
    /// <summary>
    /// XAML text in the current UI language: {i18N:LocalizedText Key} or {i18N:LocalizedText Text=Key}
    /// gives the StringResources entry of that key; a key with no entry shows as itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    [AcceptEmptyServiceProvider]
    public class LocalizedTextExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) =>
            string.IsNullOrEmpty(Text) ? string.Empty : StringResources.ResourceManager.GetString(Text, StringResources.Culture) ?? Text;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        /// <summary>
        /// The text of a key, as the markup extension gives it to XAML, for views built in code.
        /// </summary>
        public static string Get(string key) => new LocalizedTextExtension { Text = key }.ProvideValue(null);
    }
}

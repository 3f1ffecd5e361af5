using System;
using Optional;

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// A font the reader can show text in: the app's default, one shipped with the app (embedded)
    /// or one the user put on the device (external). Two fonts are equal when kind, family and file
    /// are.
    /// </summary>
    public sealed class ViewerFont : IEquatable<ViewerFont>
    {
        /// <summary>
        /// Family name stored in the reader settings for the default font.
        /// </summary>
        public const string DefaultFamilyName = "default";

        public static readonly ViewerFont Default = new ViewerFont(ViewerFontKind.Default, DefaultFamilyName, DefaultFamilyName, Option.None<string>());

        private ViewerFont(ViewerFontKind kind, string displayName, string familyName, Option<string> regularPath)
        {
            Kind = kind;
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            FamilyName = familyName ?? throw new ArgumentNullException(nameof(familyName));
            RegularPath = regularPath;
        }

        public ViewerFontKind Kind { get; }

        public string DisplayName { get; }

        public string FamilyName { get; }

        /// <summary>
        /// The regular face's file (an asset URL for embedded fonts); None for the default font.
        /// </summary>
        public Option<string> RegularPath { get; }

        public static Builder Embedded(string displayName, string familyName, string fontFilePath) =>
            new Builder(ViewerFontKind.Embedded, displayName, familyName, fontFilePath);

        public static Builder External(string displayName, string familyName, string fontFilePath) =>
            new Builder(ViewerFontKind.External, displayName, familyName, fontFilePath);

        public bool Equals(ViewerFont other) =>
            other is not null && Kind == other.Kind && FamilyName == other.FamilyName && RegularPath == other.RegularPath;

        public override bool Equals(object obj) => Equals(obj as ViewerFont);

        public override int GetHashCode() => HashCode.Combine(Kind, FamilyName, RegularPath);

        public override string ToString() => DisplayName;

        /// <summary>
        /// Collects a font's names and file before Create makes it.
        /// </summary>
        public sealed class Builder
        {
            private readonly ViewerFontKind _kind;
            private readonly string _displayName;
            private readonly string _familyName;
            private readonly string _fontFilePath;

            internal Builder(ViewerFontKind kind, string displayName, string familyName, string fontFilePath)
            {
                _kind = kind;
                _displayName = displayName;
                _familyName = familyName;
                _fontFilePath = fontFilePath;
            }

            public ViewerFont Create() => new ViewerFont(_kind, _displayName, _familyName, _fontFilePath.Some());
        }
    }
}

// Stand-in for Mono.Android's Android.Resource: the platform's android.R ids the head names (platform values).
namespace Android
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int Content = 16908290;
        }

        public partial class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
            public const int StateEnabled = 16842910;
            public const int StateChecked = 16842912;
            public const int SelectableItemBackground = 16843534;
        }
    }
}

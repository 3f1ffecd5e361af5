#pragma warning disable 1591

namespace Ralmetra
{
	public partial class Resource
	{
		public partial class Style
		{
			static Style ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Style ()
			{
			}
		}

		public partial class Xml
		{

			// aapt resource value: 0x7f060000
			public const int network_security_config = 2131099648;
			
			static Xml ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Xml ()
			{
			}
		}
	}
}
#pragma warning restore 1591

#pragma warning disable 1591

namespace Ralmetra.Core.Epub.Reader
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		/// <summary>
		/// Generated code. Each static constructor refreshes the ids at runtime, so the literal
		/// values below may be replaced when the class is first used.
		/// </summary>
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public Resource()
		{
		}


		public class Attribute
		{
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute()
			{
			}
		}

		public class String
		{
			public static int ApplicationName = 2130837505;

			public static int Hello = 2130837504;

			public static int library_name = 2130837506;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}
	}
}

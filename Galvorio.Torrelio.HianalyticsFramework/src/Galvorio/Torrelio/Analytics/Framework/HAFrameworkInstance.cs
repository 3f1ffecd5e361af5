/*
 * Declares bindings for a Java analytics framework class that exposes only a tag constant, plus an
 * obsolete alias registered to the same Java class. Both use DoNotGenerateAcw, so they bind an
 * existing Java class and no new Java wrapper class is generated.
 */
using System;
using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Framework
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance", DoNotGenerateAcw=true)]
	[global::System.Obsolete ("Use the 'HAFrameworkInstance' type. This type will be removed in a future release.", true)]
	public abstract class HAFrameworkInstanceConsts : global::Galvorio.Torrelio.Analytics.Framework.HAFrameworkInstance {

		/// <summary>
		/// The private constructor stops instantiation and outside subclassing, and the Obsolete
		/// error flag makes any reference to this alias fail to compile.
		/// </summary>
		private HAFrameworkInstanceConsts ()
		{
		}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance']"
	[global::Android.Runtime.Register ("com/galvorio/torrelio/analytics/framework/HAFrameworkInstance", DoNotGenerateAcw=true)]
	public abstract class HAFrameworkInstance : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.torrelio.analytics.framework']/class[@name='HAFrameworkInstance']/field[@name='TAG']"
		[Register ("TAG")]
		public const string Tag = (string) "HAFrameworkCase";

		/// <summary>
		/// Internal, so only this assembly can derive from this abstract class.
		/// </summary>
		internal HAFrameworkInstance ()
		{
		}
	}
}

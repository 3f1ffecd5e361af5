/*
 * Exposes the Java class's GW string field as a C# constant on an abstract type that cannot be
 * instantiated.
 */
using System;
using Android.Runtime;

namespace Galvorio.Agconnect.Credential {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='Server']"
	[global::Android.Runtime.Register ("com/galvorio/agconnect/credential/Server", DoNotGenerateAcw=true)]
	public abstract class Server : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.galvorio.agconnect.credential']/class[@name='Server']/field[@name='GW']"
		[global::Android.Runtime.Register ("GW")]
		public  const string Gw = "http://localhost";

		/// <summary>
		/// Internal, so only this assembly can derive from Server.
		/// </summary>
		internal Server () : base ()
		{
		}
	}
}

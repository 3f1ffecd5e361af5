// Stand-in for Xamarin.Forms.Platform.Android's ExportRendererAttribute: names the renderer type
// of an element type; Forms.Init registers every one found in the loaded assemblies.
using System;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}

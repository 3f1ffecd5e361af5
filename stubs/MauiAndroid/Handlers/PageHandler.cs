// Stand-in for the net-android shape of MAUI's PageHandler (a content view handler for a page).
// Global namespace: see ViewHandler.cs.
using Microsoft.Maui;

public class PageHandler : ContentViewHandler
{
	public PageHandler()
	{
	}

	public PageHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper)
	{
	}
}

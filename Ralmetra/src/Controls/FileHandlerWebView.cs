namespace Ralmetra.Controls;

/// <summary>
/// A web view whose links to files (an address with a file extension other than a web page's) are not
/// loaded in the page: its renderer hands them to another app.
/// </summary>
public class FileHandlerWebView : HybridWebView
{
}

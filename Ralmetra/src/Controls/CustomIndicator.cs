/*
 * Subclasses the Xamarin.Forms activity indicator without adding any members.
 */
using Xamarin.Forms;
using ActivityIndicator = Xamarin.Forms.ActivityIndicator;

namespace Ralmetra.Controls
{
    public class CustomIndicator : ActivityIndicator
    {
    }
}

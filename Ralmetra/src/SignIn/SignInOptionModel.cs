using Microsoft.Maui.Graphics;
using AppColors = Ralmetra.Constants.Colors;

namespace Ralmetra.SignIn;

/// <summary>
/// One external sign-in provider as the sign-in screens show it: its button icon and brand colour.
/// </summary>
public class SignInOptionModel
{
    public static readonly SignInOptionModel Facebook = new(SignInOption.Facebook, "signin_facebook", AppColors.FacebookBrand);
    public static readonly SignInOptionModel TalvoZo = new(SignInOption.TalvoZo, "signin_talvozo", AppColors.TalvoZoBrand);
    public static readonly SignInOptionModel Play = new(SignInOption.Play, "signin_play", AppColors.PlayBrand);

    private SignInOptionModel(SignInOption option, string icon, Color brandColor)
    {
        Option = option;
        Icon = icon;
        BrandColor = brandColor;
    }

    public SignInOption Option { get; }

    public string Icon { get; }

    public Color BrandColor { get; }
}

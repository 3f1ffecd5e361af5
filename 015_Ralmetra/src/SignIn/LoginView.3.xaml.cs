namespace Ralmetra.SignIn;

public partial class LoginView : ContentView, IDisposable {
	public LoginView() {
	   InitializeComponent();
	   
	   AppleButton.IsVisible = DeviceInfo.Current.Platform == DevicePlatform.iOS;
		
		SignInOptions = [
			new SignInOptionModel(Strings.SigninPageFacebookLogin, "", Color.FromArgb("#1877F2"), () => FacebookButton_OnClickedAsync(null, null)), 
			new SignInOptionModel(Strings.SigninPageGoogleLogin, "", Color.FromArgb("#DE5246"), () => GoogleButton_OnClickedAsync(null, null)),
#if IOS
			new SignInOptionModel(Strings.SigninPageAppleLogin, "", Colors.Black, () => AppleButton_OnClickedAsync(null, null))
#endif
		];
	}

	public async Task<bool> CanLoginAsync() {
		if (string.IsNullOrEmpty(EmailEntry.Text)) {
			return false;
		}
		if (string.IsNullOrEmpty(PasswordEntry.Text)) {
			return false;
		}
		return true;
	}

	private static DataTemplate CreateSignInOptionTemplate() {
		return new DataTemplate(() => {
			var button = new Button();
			button.SetBinding(Button.TextProperty, nameof(SignInOptionModel.Title));
			button.SetBinding(Button.ImageSourceProperty, nameof(SignInOptionModel.Icon));
			button.SetBinding(VisualElement.BackgroundColorProperty, nameof(SignInOptionModel.BrandColor));
			button.SetBinding(Button.CommandParameterProperty, ".");
			return button;
		});
	}
}

/*
 * Collects a company identifier from the user, acquires a sign-in token and then validates that
 * identifier with the company API before moving on to setup. A click runs SignIn, which normalizes
 * the identifier, saves tenant and environment settings, shows the activity indicator and awaits
 * TokenService. When a token is acquired, SignIn sets tokenAquired and calls validateCompany.
 * validateCompany normalizes the text again, saves settings once more, and asks CompanyApiService
 * to validate the saved TenantId, navigating through the injected handler when it passes. The
 * tokenAquired flag is shared state that lets later clicks skip the token step and go straight to
 * validation.
 */
namespace SafeChat.Auth;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SOLROTIA.Core.IoC;
using SOLROTIA.Core.Contracts.Logging;
using SafeChat.Core.Helpers;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using SafeChat.Services.Network.Core;

[XamlCompilation (XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage {

	private IAuthenticationService authService { get; set; }
	private IUserSettingsService userSettingsService { get; set; }
	private IAuthNavigationHandler navigationHandler { get; set; }
	private SOLROTIA.Core.Contracts.Logging.ILogger _logger;
	/// <summary>
	/// Set only after a successful token acquisition and never cleared here, so every later click
	/// in this page's lifetime goes straight to validateCompany.
	/// </summary>
	private bool tokenAquired { get; set; }

	/// <summary>
	/// Handed unchanged to TokenService before token acquisition; this page does not otherwise read
	/// it.
	/// </summary>
	public object ParentActivityOrWindow { get; set; }


	public LoginPage (IUserSettingsService userSettingsService, IAuthenticationService authService, IAuthNavigationHandler navigationHandler, SOLROTIA.Core.Contracts.Logging.ILogger logger) {

		_logger = logger;
		InitializeComponent ();
		NavigationPage.SetHasNavigationBar (this, false);
		this.userSettingsService = userSettingsService;
		this.authService = authService;
		this.navigationHandler = navigationHandler;
		tokenAquired = false;
	}


	protected override void OnAppearing ()
	{
		base.OnAppearing ();
	}

	private void OnLoginClicked (object sender, EventArgs e)
	{
		SignIn ();
	}
	
	/// <summary>
	/// Sign In user via AzureAD Authentication.
	/// </summary>
	private async void SignIn ()
	{
		// A token from an earlier click is reused and only the identifier is rechecked, for
		// instance after an Invalid Company Identifier alert.
		if (tokenAquired) {
			validateCompany ();
			return;
		}

		try {
			if (string.IsNullOrEmpty (InvitationCode.Text)) {
				await this.DisplayAlert ("Error", "Please enter a valid Company Identifier", "OK");
				return;
			}

			// Identifiers are normalized to carry a P_ prefix, checked case-insensitively: "acme"
			// becomes "P_acme", while "p_acme" stays as typed.
			string dbPointer = InvitationCode.Text.Trim ();
			if (!dbPointer.ToLower ().StartsWith ("p_", StringComparison.Ordinal)) {
				dbPointer = "P_" + dbPointer;
			}
			// The lowercased pointer is matched against the lowercase constants: "dpssales"
			// becomes "P_dpssales", lowercases to DBPointerSales, and saves the production tenant
			// with the Sales environment.
			if (dbPointer.ToLower ().Equals (AuthConstants.DBPointerSales)) {
				userSettingsService.Save (new UserSettings () { TenantId = AuthConstants.DBPointerProduction, Environment = AuthConstants.EnvironmentSales });
			} else if (dbPointer.ToLower ().Equals (AuthConstants.DBPointerOffice)) {
				userSettingsService.Save (new UserSettings () { TenantId = AuthConstants.DBPointerProduction, Environment = AuthConstants.EnvironmentOffice });
			} else {
				// Here the tenant is the trimmed text without the added prefix, so "acme" is saved
				// as "acme"; validateCompany overwrites it with "P_acme" before the API call.
				userSettingsService.Save (new UserSettings () { TenantId = InvitationCode.Text.Trim (), Environment = AuthConstants.EnvironmentProduction });
			}

			LoginBtn.IsVisible = false;
			ActivityIndi.IsRunning = true;
			ActivityIndi.IsVisible = true;

			// initialize Token service and aquire token.
			TokenService tokenService = DependencyManager.Resolve<TokenService> ();
			// Must be set before AquireTokenAsync, which gets the window through the service
			// rather than as an argument.
			tokenService.ParentActivityOrWindow = this.ParentActivityOrWindow;
			bool retVal = await tokenService.AquireTokenAsync ();


			ActivityIndi.IsRunning = false;
			ActivityIndi.IsVisible = false;

			// on successful aquisition validate the company identifier.
			if (retVal) {
				tokenAquired = true;
				validateCompany ();
			} else {
				// failed to aquire token, show login button again
				LoginBtn.IsVisible = true;
			}


		} catch (Exception ex) {
			// Any exception from saving settings or acquiring the token restores the button and
			// hides the indicator so the user can try again.
			LoginBtn.IsVisible = true;
			ActivityIndi.IsRunning = false;
			ActivityIndi.IsVisible = false;
			await this.DisplayAlert ("Failed to Retrieve Token", ex.Message, "OK");
		}
	}

	/// <summary>
	/// Repeats SignIn's normalization and saves settings again, so the TenantId read below is the
	/// P_-prefixed form, or the production pointer for the Sales and Office identifiers.
	/// </summary>
	private async void validateCompany ()
	{
		_logger.Debug ("Starting validate db pointer");

		string dbPointer = InvitationCode.Text.Trim ();

        if (!dbPointer.ToLower().StartsWith("p_", StringComparison.Ordinal))
        {
            dbPointer = "P_" + dbPointer;
        }
        if (dbPointer.ToLower().Equals(AuthConstants.DBPointerSales))
        {
            userSettingsService.Save(new UserSettings() { TenantId = AuthConstants.DBPointerProduction, Environment = AuthConstants.EnvironmentSales });
        }
        else if (dbPointer.ToLower().Equals(AuthConstants.DBPointerOffice))
        {
            userSettingsService.Save(new UserSettings() { TenantId = AuthConstants.DBPointerProduction, Environment = AuthConstants.EnvironmentOffice });
        }
        else
        {
            userSettingsService.Save(new UserSettings() { TenantId = dbPointer, Environment = AuthConstants.EnvironmentProduction});
        }
      

        LoginBtn.IsVisible = false;
		ActivityIndi.IsRunning = true;
		ActivityIndi.IsVisible = true;

		// The API call validates the TenantId just saved, which is why the Save calls above must
		// come first.
		try {
			// validate db Pointer
			bool retVal = await SafeChat.Services.Network.Service.CompanyApiService.Current.ValidateDbPointerAsync (
				authService, userSettingsService, userSettingsService.UserSettings.TenantId, 
				"Failed to validate company identifier");

			// hide activity indicator
			ActivityIndi.IsRunning = false;
			ActivityIndi.IsVisible = false;

			// Only a true result keeps the button hidden and navigates; false restores the button
			// and shows an alert, while an exception goes to the shared error handler instead of
			// an alert.
			if (retVal) {
				// on successful response move to Setup page
				navigationHandler.MoveToSetupView ();
			} else {
				// on wrong pointer identifier show the button again and show the error message
				LoginBtn.IsVisible = true;
				await this.DisplayAlert ("Error", "Invalid Company Identifier", "OK");
			}
		} catch (Exception ex) {
			ActivityIndi.IsRunning = false;
			ActivityIndi.IsVisible = false;
			LoginBtn.IsVisible = true;
			DependencyManager.Resolve<SafeChat.Core.Contracts.Common.IErrorHandler> ().showError (ex, "Failed to Validate Company Identifier");
		}
	}
}

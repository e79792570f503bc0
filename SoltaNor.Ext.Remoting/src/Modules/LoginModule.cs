/*
 * A Nancy module that serves the login form, checks posted credentials against the configured
 * admin account and handles logout. On a match it signs in as the admin GUID for thirty minutes.
 * It then redirects to ReturnUrl only if that passes IsLocalRedirect, and otherwise to the server
 * base path. A failed login shows the form again.
 */
namespace SoltaNor.Ext.Remoting.Modules
{
	using SoltaNor.Ext.Remoting.Model;
	using SoltaNor.Remoting;
	using Nancy;
	using Nancy.Authentication.Forms;
	using Nancy.ModelBinding;
	using System;

	public class LoginModule : ModuleBase
	{
		public LoginModule()
		{
			Get["/login"] = GetLogin;
			Post["/login"] = _ =>
			{
				NancyServerContext ctx = NancyServerContext.Instance;
				LoginArguments args = this.Bind<LoginArguments>();
				if (args.ValidateAdmin(ctx.Configuration))
				{
					string returnUrl = IsLocalRedirect(args.ReturnUrl) ? args.ReturnUrl : ctx.ServerBasePath;
					return this.LoginAndRedirect(ctx.AdminGuid, new DateTime?(DateTime.Now + TimeSpan.FromMinutes(30)), returnUrl);
				}
				else
					return this.GetLogin(_);
			};

			Get["/logout"] = parameters => this.LogoutAndRedirect("login");
		}

		private static bool IsLocalRedirect(string url)
		{
			if (string.IsNullOrEmpty(url) || url != url.Trim() || url.StartsWith("//") || url.IndexOf('\\') >= 0)
				return false;
			foreach (char c in url)
			{
				if (char.IsControl(c))
					return false;
			}
			Uri uri;
			return Uri.TryCreate(url, UriKind.Relative, out uri);
		}

		private dynamic GetLogin(dynamic parameters)
		{
			LoginArguments args = this.Bind<LoginArguments>();
			var vm = new LoginViewModel(this) { ReturnUrl = args.ReturnUrl };
			return SafeHtmlView(vm);
		}

		private class LoginArguments
		{
			public string Username { get; set; }
			public string Password { get; set; }
			public string ReturnUrl { get; set; }

			public bool ValidateAdmin(RemoteConfiguration config)
			{
				// Password must be non-null, so a null configured password never matches.
				return (string.Equals(config.AdminName, Username)
					&& Password != null && string.Equals(config.AdminPassword, Password));
			}
		}
	}
}

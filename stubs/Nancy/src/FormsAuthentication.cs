// Stand-in for Nancy 1.x: Nancy.Authentication.Forms (IUserMapper, FormsAuthenticationConfiguration,
// FormsAuthentication.Enable, module.LoginAndRedirect / LogoutAndRedirect), with an auth cookie.
using System;
using System.Globalization;
using Nancy.Bootstrapper;
using Nancy.Security;

namespace Nancy.Authentication.Forms
{
    public interface IUserMapper
    {
        IUserIdentity GetUserFromIdentifier(Guid identifier, NancyContext context);
    }

    public class FormsAuthenticationConfiguration
    {
        public string RedirectUrl { get; set; }

        public IUserMapper UserMapper { get; set; }
    }

    public static class FormsAuthentication
    {
        internal const string CookieName = "_ncfa";

        private static FormsAuthenticationConfiguration current;

        /// <summary>
        /// Before each request the cookie's identifier is mapped to the current user; after it, a
        /// 401 answer becomes a redirect to the log-in page with the requested URL as returnUrl.
        /// </summary>
        public static void Enable(IPipelines pipelines, FormsAuthenticationConfiguration configuration)
        {
            current = configuration;
            pipelines.BeforeRequest.Add(ctx =>
            {
                string value;
                Guid id;
                if (ctx.Request.Cookies.TryGetValue(CookieName, out value) && Guid.TryParse(value, out id))
                    ctx.CurrentUser = configuration.UserMapper.GetUserFromIdentifier(id, ctx);
                return null;
            });
            pipelines.AfterRequest.Add(ctx =>
            {
                if (ctx.Response != null && ctx.Response.StatusCode == HttpStatusCode.Unauthorized)
                    ctx.Response = Response.Redirect(configuration.RedirectUrl + "?returnUrl="
                        + Uri.EscapeDataString(ctx.Request.BasePath + ctx.Request.Path + ctx.Request.QueryString));
            });
        }

        public static Response LoginAndRedirect(this NancyModule module, Guid userIdentifier, DateTime? cookieExpiry = null, string fallbackRedirectUrl = "/")
        {
            // The fallback is always used here; Nancy redirects to a returnUrl in the query when
            // one is given.
            var response = Response.Redirect(string.IsNullOrEmpty(fallbackRedirectUrl) ? "/" : fallbackRedirectUrl);
            response.Cookies.Add(Cookie(module, userIdentifier.ToString(), cookieExpiry));
            return response;
        }

        public static Response LogoutAndRedirect(this NancyModule module, string redirectUrl)
        {
            var response = Response.Redirect(redirectUrl);
            response.Cookies.Add(Cookie(module, "", new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            return response;
        }

        private static string Cookie(NancyModule module, string value, DateTime? expiry)
        {
            string path = module.Request.BasePath + "/";
            // The cookie holds the bare identifier; Nancy encrypts and signs the cookie value.
            return CookieName + "=" + value + "; path=" + path + "; HttpOnly"
                + (expiry.HasValue ? "; expires=" + expiry.Value.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture) : "");
        }
    }
}

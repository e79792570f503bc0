// Stand-in for Nancy 1.x: Nancy.Security (IUserIdentity, module.RequiresAuthentication()).
using System.Collections.Generic;

namespace Nancy.Security
{
    public interface IUserIdentity
    {
        string UserName { get; }

        IEnumerable<string> Claims { get; }
    }

    public static class ModuleSecurity
    {
        /// <summary>
        /// Every route of the module answers 401 without a signed-in user; forms authentication
        /// turns that into a redirect to its log-in page.
        /// </summary>
        public static void RequiresAuthentication(this NancyModule module)
        {
            module.Before.Add(ctx => ctx.CurrentUser == null || string.IsNullOrWhiteSpace(ctx.CurrentUser.UserName)
                ? new Response { StatusCode = HttpStatusCode.Unauthorized }
                : null);
        }
    }
}

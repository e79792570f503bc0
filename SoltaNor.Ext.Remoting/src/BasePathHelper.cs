/*
 * Builds the app's root URL prefix from the configured app name.
 */
using System;

namespace SoltaNor.Ext.Remoting
{
    static class BasePathHelper
    {

        public static string GetBasePath(RemoteConfiguration config)
        {
            // AppName "shop" gives "/shop/"; a null, empty or whitespace name gives "/".
            if (!String.IsNullOrWhiteSpace(config.AppName))
            {
                return "/" + config.AppName + "/";
            }
            return "/";
        }
    }
}

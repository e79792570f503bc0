/*
 * Sets up the Nancy host from a RemoteConfiguration: diagnostics, forms authentication, favicon
 * and assembly scanning. Login and diagnostics paths sit under BasePathHelper's base path, e.g.
 * AppName "shop" gives "/shop/login" and "/shop/_Nancy".
 */
using System;
using Nancy;
using Nancy.Authentication.Forms;
using Nancy.Bootstrapper;
using Nancy.Diagnostics;
using Nancy.TinyIoc;

namespace SoltaNor.Ext.Remoting
{
    class Bootstrapper : DefaultNancyBootstrapper
    {
        private readonly RemoteConfiguration config;

        public Bootstrapper(RemoteConfiguration config)
        {
            this.config = config;
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            // With diagnostics off the hook is removed; with them on, request tracing is turned on
            // globally so the diagnostics page has traces to show.
            if( !config.IsDiagnosticsActive)
            {
                DiagnosticsHook.Disable(pipelines);
            }
            else
            {
                StaticConfiguration.EnableRequestTracing = true;
            }
            // Unauthenticated requests to secured modules are redirected to the login path.
            var formsAuthConfiguration = new FormsAuthenticationConfiguration()
            {
                RedirectUrl = BasePathHelper.GetBasePath(config) + "login",
                UserMapper = new UserDb()
            };
            FormsAuthentication.Enable(pipelines,formsAuthConfiguration);
        }

        protected override DiagnosticsConfiguration DiagnosticsConfiguration {
            // The custom path and password apply only while diagnostics are active; otherwise
            // Nancy's defaults are used.
            get { return config.IsDiagnosticsActive ? new DiagnosticsConfiguration
                {
                    Path = BasePathHelper.GetBasePath(config) + "_Nancy",
                    Password = config.DiagnosticsPassword
                } : base.DiagnosticsConfiguration;
            }
        }

        protected override Type RootPathProvider
        {
            get { return typeof(RootPathProvider); }
        }

        protected override byte[] FavIcon
        {
            get
            {
                return NancyServerContext.GetFavIcon();
            }
        }

        protected override NancyInternalConfiguration InternalConfiguration
        {
            get
            {
                return NancyInternalConfiguration.Default.WithIgnoredAssembly(IgnoredAssembly);
                
            }
        }

        /// <summary>
        /// True for every assembly but this one, so Nancy's scanning only finds types defined here.
        /// </summary>
        bool IgnoredAssembly(System.Reflection.Assembly asm)
        {
            return asm==GetType().Assembly ? false : true;
        }
    }
}

// Stand-in for Nancy 1.x: Nancy.DefaultNancyBootstrapper, Nancy.Bootstrapper (INancyBootstrapper,
// IPipelines, NancyInternalConfiguration), Nancy.IRootPathProvider, Nancy.StaticConfiguration and
// Nancy.TinyIoc.TinyIoCContainer (only passed to ApplicationStartup).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Diagnostics;
using Nancy.TinyIoc;

namespace Nancy.TinyIoc
{
    public sealed class TinyIoCContainer
    {
    }
}

namespace Nancy.Bootstrapper
{
    public interface INancyBootstrapper
    {
        void Initialise();

        NancyEngine GetEngine();
    }

    public interface IPipelines
    {
        /// <summary>Run in order before the route; the first non-null response ends the request.</summary>
        IList<Func<NancyContext, Response>> BeforeRequest { get; }

        /// <summary>Run in order after the route; they may replace context.Response.</summary>
        IList<Action<NancyContext>> AfterRequest { get; }
    }

    internal class Pipelines : IPipelines
    {
        public IList<Func<NancyContext, Response>> BeforeRequest { get; } = new List<Func<NancyContext, Response>>();

        public IList<Action<NancyContext>> AfterRequest { get; } = new List<Action<NancyContext>>();
    }

    public class NancyInternalConfiguration
    {
        private readonly List<Func<Assembly, bool>> ignored = new List<Func<Assembly, bool>>();

        /// <summary>Ignores the framework's own assemblies when looking for modules.</summary>
        public static NancyInternalConfiguration Default
        {
            get
            {
                var c = new NancyInternalConfiguration();
                c.ignored.Add(a => a == typeof(NancyModule).Assembly || a.IsDynamic);
                c.ignored.Add(a => a.GetName().Name.StartsWith("System") || a.GetName().Name.StartsWith("Microsoft")
                    || a.GetName().Name.StartsWith("Mono") || a.GetName().Name == "mscorlib");
                return c;
            }
        }

        public NancyInternalConfiguration WithIgnoredAssembly(Func<Assembly, bool> ignoredPredicate)
        {
            ignored.Add(ignoredPredicate);
            return this;
        }

        internal bool IsIgnored(Assembly assembly)
        {
            return ignored.Any(p => p(assembly));
        }
    }
}

namespace Nancy
{
    public interface IRootPathProvider
    {
        string GetRootPath();
    }

    public static class StaticConfiguration
    {
        /// <summary>Keeps the last requests for the diagnostics page.</summary>
        public static bool EnableRequestTracing { get; set; }
    }

    public class DefaultNancyBootstrapper : INancyBootstrapper
    {
        private NancyEngine engine;

        /// <summary>Builds the pipelines (diagnostics hook, then the application's), the module
        /// routes from the assemblies not ignored, and the engine.</summary>
        public void Initialise()
        {
            var pipelines = new Pipelines();
            var diagnostics = DiagnosticsConfiguration;
            var configuration = InternalConfiguration;
            engine = new NancyEngine(
                (IRootPathProvider)Activator.CreateInstance(RootPathProvider, true),
                FavIcon,
                AppDomain.CurrentDomain.GetAssemblies().Where(a => !configuration.IsIgnored(a))
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null),
                pipelines);
            pipelines.BeforeRequest.Add(new DiagnosticsHook(diagnostics, engine).Handle);
            ApplicationStartup(new TinyIoCContainer(), pipelines);
        }

        public NancyEngine GetEngine()
        {
            return engine;
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        protected virtual DiagnosticsConfiguration DiagnosticsConfiguration
        {
            get { return new DiagnosticsConfiguration(); }
        }

        protected virtual Type RootPathProvider
        {
            get { return typeof(DefaultRootPathProvider); }
        }

        protected virtual byte[] FavIcon
        {
            get { return null; }
        }

        protected virtual NancyInternalConfiguration InternalConfiguration
        {
            get { return NancyInternalConfiguration.Default; }
        }

        private class DefaultRootPathProvider : IRootPathProvider
        {
            public string GetRootPath()
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}

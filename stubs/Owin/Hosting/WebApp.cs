// Stands in for Microsoft.Owin.Hosting's WebApp and StartOptions (no registry serves Microsoft.Owin.Hosting): builds
// the OWIN pipeline from a startup class's Configuration(IAppBuilder) method, or from a delegate, and serves it over
// HttpListener on the given URLs until the returned object is disposed. With no URL, it listens on every address at
// StartOptions.Port, or at 5000 when no port is given either.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Owin.Builder;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public StartOptions()
        {
        }

        public StartOptions(string url)
        {
            if (!string.IsNullOrEmpty(url))
                Urls.Add(url);
        }

        public IList<string> Urls { get; } = new List<string>();
        public int? Port { get; set; }
    }

    public static class WebApp
    {
        private const int DefaultPort = 5000;

        public static IDisposable Start<TStartup>(string url)
        {
            return Start<TStartup>(new StartOptions(url));
        }

        public static IDisposable Start<TStartup>(StartOptions options)
        {
            object startup = Activator.CreateInstance(typeof(TStartup));
            MethodInfo configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) });
            if (configuration == null)
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");
            return Start(options, builder => configuration.Invoke(startup, new object[] { builder }));
        }

        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            return Start(new StartOptions(url), startup);
        }

        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            AppBuilder builder = new AppBuilder();
            startup(builder);

            List<string> urls = new List<string>(options.Urls);
            if (urls.Count == 0)
                urls.Add("http://+:" + (options.Port ?? DefaultPort) + "/");
            return new OwinHttpListener(builder.Build(), urls);
        }
    }
}

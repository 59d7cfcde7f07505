// Stand-in for .NET MAUI's app hosting (MauiApp, MauiAppBuilder, UseMauiApp, ConfigureFonts).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        MauiApp(IServiceProvider services) => Services = services;
        public IServiceProvider Services { get; }
        internal static MauiApp Current { get; private set; }
        public static MauiAppBuilder CreateBuilder() => new();
        internal static MauiApp Create(IServiceProvider services) => Current = new MauiApp(services);
    }

    public sealed class MauiAppBuilder
    {
        /// <summary>
        /// MAUI's MauiAppBuilder also exposes Configuration and Logging; this builder offers only
        /// Services and the internal font collection.
        /// </summary>
        internal MauiAppBuilder() { }
        public IServiceCollection Services { get; } = new ServiceCollection();
        internal FontCollection Fonts { get; } = new();
        public MauiApp Build() => MauiApp.Create(Services.BuildServiceProvider());
    }

    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    // Fonts are ignored: nothing is drawn.
    internal sealed class FontCollection : IFontCollection
    {
        public IFontCollection AddFont(string filename, string alias = null) => this;
    }

    public static class FontsMauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(builder.Fonts);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.Services.AddSingleton<TApp>();
            builder.Services.AddSingleton<Application>(sp => sp.GetRequiredService<TApp>());
            return builder;
        }
    }
}

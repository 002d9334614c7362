// Stand-in for the in-house Accecia framework: icon geometries and view-model registration (Accecia.Framework.Net.UI.WPF.Extensions).
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Accecia.Framework.Net.UI.WPF.Extensions
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// The geometry of a Material Design icon name: a <see cref="Geometry"/> resource of the
        /// application under that key when there is one, else a circle in the icons' 24×24 box
        /// (the stand-in ships no icon paths). <paramref name="frozen"/> returns it frozen, so it
        /// can be shared, e.g. from a static property.
        /// </summary>
        public static Geometry GetGeometry(this string iconKey, bool frozen = false)
        {
            Geometry geometry = Application.Current?.TryFindResource(iconKey) as Geometry
                ?? new EllipseGeometry(new Point(12, 12), 9, 9);
            if (frozen && !geometry.IsFrozen && geometry.CanFreeze)
                geometry = (Geometry)geometry.GetCurrentValueAsFrozen();
            return geometry;
        }

        /// <summary>
        /// Registers as transient every concrete, non-generic class of the calling assembly whose
        /// name ends in "ViewModel" and that the container can build: one of its public
        /// constructors asks only for services. Those that need an edited record (B…ToEdit), a
        /// list of them or a plain value are left to ActivatorUtilities. Registrations made
        /// before are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IServiceCollection AddAcceciaViewModels(this IServiceCollection services)
        {
            var assembly = Assembly.GetCallingAssembly();
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                         && t.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                         && t.GetConstructors().Any(c => c.GetParameters().All(p => p.HasDefaultValue || IsService(p.ParameterType)))))
                services.TryAddTransient(type);
            return services;
        }

        private static bool IsService(Type type)
            => !type.IsValueType && type != typeof(string)
               && !(type.Name.StartsWith('B') && type.Name.EndsWith("ToEdit", StringComparison.Ordinal))
               && type.GetGenericArguments().All(IsService);
    }

    /// <summary>Material Design icon names, for <c>nameof</c>; only the names the program uses.</summary>
    public static class IconKeys
    {
        public const string FileDocumentOutline = nameof(FileDocumentOutline);
    }
}

/*
 * Lets any code that holds the Application reach the registered services: GetService<T> ignores
 * the application and asks the static Provider, which must be set before the first call.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;

namespace MovieMaker.DependencyInjection
{
    public static class ApplicationServiceExtensions
    {
        /// <summary>The services that the start registered.</summary>
        public static IServiceProvider Provider { get; set; }

        public static T GetService<T>(this Application application) => Provider.GetService<T>();
    }
}

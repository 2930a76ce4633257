/*
 * Builds a plain settings object from configuration, registers it as a singleton and returns it so
 * the caller can use it during setup. Null arguments throw ArgumentNullException.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace TellaVio.RADS
{
    // Extra information here: https://devblogs.microsoft.com/premier-developer/dont-use-net-core-configurationbuilder-in-your-library/
    public static class ServiceCollectionExtensions
    {
        public static TConfig ConfigurePOCO<TConfig>(
                this IServiceCollection services,
                IConfiguration configuration
            )
            where TConfig : class, new()
        {
            if ( services is null )
            {
                throw new ArgumentNullException( nameof( services ) );
            }

            if ( configuration is null )
            {
                throw new ArgumentNullException( nameof( configuration ) );
            }

            // Properties with no matching configuration key keep the values set by TConfig's
            // constructor.
            var config = new TConfig();
            configuration.Bind( config );

            // Registers this exact instance, so later resolution returns the same object the
            // caller receives.
            services.AddSingleton( config );

            return config;
        }
    }
}

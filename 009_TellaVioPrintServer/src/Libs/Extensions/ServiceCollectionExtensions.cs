using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace TellaVio.PrintServer.Libs.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Looks for a config of type TConfig from configuration to bind to. If it finds the configuration it binds it to a new
        /// instance of TConfig and then returns the new instance. If the config isn't found then it returns a new instance of TConfig
        /// that has all member variables initialized to their default values. The user can then modify the returned object to set 
        /// pretty much anything.
        /// </summary>
        /// <typeparam name="TConfig"></typeparam>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public static TConfig ConfigurePOCO<TConfig>(this IServiceCollection services, IConfiguration configuration) where TConfig : class, new()
        {
            // Both arguments are checked before anything is registered, so a null argument leaves
            // the collection unchanged.
            if (services == null)
            {
                throw new System.ArgumentNullException(nameof(services));
            }

            if (configuration == null)
            {
                throw new System.ArgumentNullException(nameof(configuration));
            }

            // The registered singleton and the returned object are the same instance, so edits
            // made after this call reach every consumer. Keys that are absent leave their
            // properties at the defaults.
            var config = new TConfig();

            //Bind to the config...
            configuration.Bind(config);

            //When user asks for a singleton instance of TConfig, give them a pointer to "config". Basically every time
            //it asks for the type TConfig it will return to them my config.
            services.AddSingleton(config);

            //Return the config I've just bound in case the user wants to then modify the config somehow.
            //Checkout 
            // https://stackoverflow.com/questions/32855467/reating-binding-a-poco-configuration-in-asp-net-5 
            //For details.
            return config;
        }

    }
}

/*
 * Registers the AI service for dependency injection. Both public AddXAIService overloads reach the
 * private AddAIService, one of them after binding XAIServiceConfiguration from the
 * AIServiceConfiguration section. AddAIService checks its input, then registers the configuration
 * as a singleton instance and IXAiService as XAiService with the requested lifetime.
 */
using xAiService.Configurations;
using xCommons.Extensions;
using xAiService.Services;
using xExceptions.Constants;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using xAiService.Constants;
using xAiService.Extensions;
using xAiService.Interfaces;

namespace xAiService.DI
{
    public static class XDIHelperExtension
    {
        private static string XLogTag = "XFileService";

        /// <summary>
        /// When the section has no values, binding gives null, and AddXAIService then fails its
        /// configuration check.
        /// </summary>
        public static XAIServiceConfiguration? GetXAIServiceConfiguration(this IConfiguration source)
        {
            XAIServiceConfiguration? config = null;
            var aiConfigSection = source.GetSection(ConfigurationNodeNames.AI_SERVICE_NODE);
            if (!aiConfigSection.IsNull())
            {
                config = aiConfigSection.Get<XAIServiceConfiguration>();
            }
            return config;
        }

        public static void AddXAIServiceConfiguration(this IServiceCollection source, XAIServiceConfiguration configuration)
        {
            source.AddSingleton<XAIServiceConfiguration>(configuration);
        }

        /// <summary>
        /// Both public overloads default to Scoped; the private method's Singleton default is never
        /// reached from them.
        /// </summary>
        public static void AddXAIService(this IServiceCollection services
            , IConfiguration configuration
            , ServiceLifetime lifeTime = ServiceLifetime.Scoped
            )
        {
            XAIServiceConfiguration? config = configuration.GetXAIServiceConfiguration();
            services.AddAIService(config, lifeTime);
        }

        public static void AddXAIService(this IServiceCollection services
            , XAIServiceConfiguration configuration
            , ServiceLifetime lifeTime = ServiceLifetime.Scoped
            )
        {

            services.AddAIService(configuration, lifeTime);
        }

        /// <summary>
        /// Writes to the console, prefixed with XLogTag.
        /// </summary>
        private static void Log(string message)
        {
            Console.WriteLine($"{XLogTag} => {message}");
        }

        private static void AddAIService(this IServiceCollection services
            , XAIServiceConfiguration? configuration
            , ServiceLifetime lifeTime = ServiceLifetime.Singleton
            )
        {
            // One exception instance is created up front and thrown for every failed check.
            var exception = XException.AddXAIServiceFailed.ToException();

            if (services.IsNull())
            {
                Log($"AddAIService failed, services not provided ...");
                throw exception;
            }
            if (lifeTime.IsNull())
            {
                Log($"AddAIService failed, lifetime not provided ...");
                throw exception;
            }

            // Configuration must be present and pass IsValid, which requires a non-empty, valid
            // Url.
            if (configuration.IsNull() || !configuration.IsValid())
            {
                Log($"AddAIService failed due InValid Service Configuration or not provided ...");
                throw exception;
            }

            services.AddXAIServiceConfiguration(configuration);
            // Only the configuration and the service are registered here. XAiService's logger,
            // token provider, identity provider and validation provider must already be
            // registered.
            services.Add(new ServiceDescriptor(typeof(IXAiService), typeof(XAiService), lifeTime));
        }
    }
}

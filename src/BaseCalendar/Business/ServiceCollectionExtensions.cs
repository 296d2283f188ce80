/*
 * Registers the calendar's database context, cache, repository and services in the
 * dependency-injection container. RegisterCalendarServices is the entry point and calls the
 * database registration itself.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseService.DB;
using GALREVAN.Calendar.Business.ModelFactory;
using GALREVAN.BaseCalendar.DB.Configs;
using GALREVAN.Framework.Cache;

namespace GALREVAN.BaseCalendar.Business
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterCalendarDatabaseComponents(this IServiceCollection services, IConfiguration configuration)
        {
            // If the CalendarDBSettings section is missing, the setting is null and reading
            // ConnectionString fails when the context options are built.
            var defaultBaseServiceDbSetting = configuration.GetSection("CalendarDBSettings").Get<CalendarDBSettings>();

            // Contexts are pooled and reused, with up to 1024 kept in the pool.
            services.AddDbContextPool<CalendarDbContext>(options => options.UseSqlServer(defaultBaseServiceDbSetting.ConnectionString), 1024);

            return services;
        }

        public static IServiceCollection RegisterCalendarServices(this IServiceCollection services, IConfiguration configuration)
        {
            //Register Service Default in Framework
            services.AddMemoryCache();
            // One cache instance is shared across all requests, while the repository and services
            // below get a new instance per scope.
            services.AddSingleton<ICacheService, MemoryCacheService>();
            services.RegisterCalendarDatabaseComponents(configuration);

            //Repositories
            services.AddScoped<ICalendarRepository, CalendarRepository>();

            //Services
            services.AddScoped<ICalendarService, CalendarService>();
            // CalendarService's interceptor sequences are resolved from the container. The
            // container supplies an empty sequence for any interceptor type that has no
            // registrations.
            services.AddScoped<ICalendarModelFactory, CalendarModelFactory>();

            return services;
        }
    }
}

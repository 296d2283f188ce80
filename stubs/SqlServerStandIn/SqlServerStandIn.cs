// Stand-in for SQL Server, which cannot run on these machines: after RegisterCalendarServices it
// puts CalendarDbContext on SQLite over a connection that the caller opens and keeps (an in-memory
// database). Everything else that the registration adds stays as it is.
using GALREVAN.BaseService.DB;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SqlServerStandIn
{
    public static class SqliteCalendarDatabase
    {
        public static IServiceCollection UseSqliteForCalendarDatabase(this IServiceCollection services, SqliteConnection connection)
        {
            services.RemoveAll(typeof(IDbContextOptionsConfiguration<CalendarDbContext>));
            services.ConfigureDbContext<CalendarDbContext>(options => options.UseSqlite(connection));
            return services;
        }
    }
}

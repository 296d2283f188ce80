/*
 * Each test instance gets its own in-memory SQLite connection, opened in the constructor and kept
 * until Dispose, so every test has a private database. The service collection stays open to
 * additions until the first Use. That call builds the provider and creates the schema once. Every
 * call resolves its service in a new scope, as a web request would.
 */
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.Calendar.Business.ModelFactory;
using GALREVAN.Framework.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;

namespace Calendar.Tests
{
    /// <summary>
    /// Does a host's part for each test: configuration, RegisterCalendarServices, the SQL Server
    /// stand-in on an in-memory SQLite database and the schema; each call runs in its own scope.
    /// </summary>
    public abstract class CalendarHost : IDisposable
    {
        /// <summary>
        /// 2027-01-04 is a Monday; the tests place events at hours after its midnight.
        /// </summary>
        protected static readonly DateTime Monday = new(2027, 1, 4);
        /// <summary>
        /// New for each instance, and xUnit makes one instance per test, so no two tests share an
        /// application id.
        /// </summary>
        protected readonly Guid App = Guid.NewGuid();
        protected readonly Guid Owner = Guid.NewGuid();
        protected readonly RequestUser Actor = new() { UserId = Guid.NewGuid() };
        protected readonly IServiceCollection Services;
        /// <summary>
        /// In-memory SQLite keeps its data only while this connection stays open.
        /// </summary>
        private readonly SqliteConnection _connection = new("DataSource=:memory:");
        private ServiceProvider? _provider;

        protected CalendarHost()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["CalendarDBSettings:ConnectionString"] = "Server=localhost;Database=Calendar;Trusted_Connection=True;"
            }).Build();
            _connection.Open();
            // The SQLite registration must follow RegisterCalendarServices, because it removes and
            // replaces that registration's context options.
            Services = new ServiceCollection().RegisterCalendarServices(configuration).UseSqliteForCalendarDatabase(_connection);
        }

        protected async Task<T> Use<TService, T>(Func<TService, Task<T>> call) where TService : notnull
        {
            // Schema creation runs once, in a scope of its own, before the first real call.
            if (_provider == null)
            {
                _provider = Services.BuildServiceProvider();
                using var schemaScope = _provider.CreateScope();
                schemaScope.ServiceProvider.GetRequiredService<CalendarDbContext>().Database.EnsureCreated();
            }
            using var scope = _provider.CreateScope();
            return await call(scope.ServiceProvider.GetRequiredService<TService>());
        }

        protected Task<T> Calendar<T>(Func<ICalendarService, Task<T>> call) => Use(call);

        /// <summary>
        /// Makes an event through the model factory, as a host's controller does, and saves it.
        /// </summary>
        protected async Task<CalendarEvent> Save(string title, DateTime start, double hours = 1, Action<CalendarEvent>? set = null)
        {
            // The factory runs in its own scope. The fields EventResquestModel lacks are set
            // afterwards, and set may change anything before the save, which runs in another
            // scope.
            var calendarEvent = await Use<ICalendarModelFactory, CalendarEvent>(factory => factory.CreateCalendarEvent(new EventResquestModel
            {
                Title = title, Location = "Room 1", StartTime = start, EndTime = start.AddHours(hours), OwnerId = Owner
            }));
            calendarEvent.ApplicationId = App;
            calendarEvent.CreatedByUserId = Owner;
            set?.Invoke(calendarEvent);
            return await Calendar(service => service.SaveAsync(App, calendarEvent, Actor));
        }

        /// <summary>
        /// Sorted titles, for comparing result sets whose order is not fixed.
        /// </summary>
        protected static List<string?> Titles(IEnumerable<CalendarEvent> events) => events.Select(e => e.Title).OrderBy(t => t).ToList();

        public void Dispose()
        {
            // Disposes the provider first, then the connection its database lives on; closing the
            // connection discards the in-memory data.
            _provider?.Dispose();
            _connection.Dispose();
        }
    }
}

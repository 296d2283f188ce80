// A host's part, and no more: configuration, registration, schema, then the calendar's own calls,
// each in its own DI scope as a web request would have.
using GALREVAN.BaseCalendar.Business;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseService.DB;
using GALREVAN.Calendar.Business.ModelFactory;
using GALREVAN.Framework.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;

// The key's section and property names match CalendarDBSettings.ConnectionString.
// RegisterCalendarServices receives this configuration, and the SQLite registration below then
// replaces the context's database setup.
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
{
    ["CalendarDBSettings:ConnectionString"] = "Server=localhost;Database=Calendar;Trusted_Connection=True;"
}).Build();
// An in-memory SQLite database lasts only while a connection to it is open, so this one connection
// is kept for the whole run and handed to the context. When the program ends, using var closes it
// and the data goes with it.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();
// Order matters: UseSqliteForCalendarDatabase removes the context options configuration that
// RegisterCalendarServices added, so it must come after that registration.
var provider = new ServiceCollection()
    .RegisterCalendarServices(configuration)
    .UseSqliteForCalendarDatabase(connection)
    .BuildServiceProvider();
// The schema must exist before the first calendar call; EnsureCreatedAsync builds it from the
// CalendarEvent model in the open in-memory database.
await Scoped(s => s.GetRequiredService<CalendarDbContext>().Database.EnsureCreatedAsync());

var applicationId = Guid.NewGuid();
var owner = new RequestUser { UserId = Guid.NewGuid() };
var attendee = Guid.NewGuid();

// Runs one call in a new DI scope and disposes the scope afterwards, so each call resolves its
// scoped services afresh and no tracked entities carry over between calls.
async Task<T> Scoped<T>(Func<IServiceProvider, Task<T>> call)
{
    using var scope = provider.CreateScope();
    return await call(scope.ServiceProvider);
}

async Task<Guid> Create(string title, DateTime start, DateTime end, string? rrule, string? attendees)
{
    return await Scoped(async s =>
    {
        // The factory fills the entity from the request model. ApplicationId, creator, RRULE and
        // attendees have no place there, so they are set on the entity afterwards.
        var calendarEvent = await s.GetRequiredService<ICalendarModelFactory>().CreateCalendarEvent(new EventResquestModel
        {
            Title = title, Location = "Room 1", StartTime = start, EndTime = end, OwnerId = owner.UserId
        });
        calendarEvent.ApplicationId = applicationId;
        calendarEvent.CreatedByUserId = owner.UserId;
        calendarEvent.RRULE = rrule;
        calendarEvent.Attendees = attendees;
        // AttendeesList holds the same single attendee id as the Attendees text, or stays null
        // when there is none.
        calendarEvent.AttendeesList = attendees == null ? null : new List<string> { attendees };
        // The returned entity carries the new Id and the recurrence bounds that the save derives
        // from the rule.
        var saved = await s.GetRequiredService<ICalendarService>().SaveAsync(applicationId, calendarEvent, owner);
        Console.WriteLine($"Saved \"{saved.Title}\" {saved.Id}, recurrence {saved.StartRecurrence} to {saved.EndRecurrence}");
        return saved.Id;
    });
}

// Three weekly occurrences from 9:00 on 2027-01-04; by the tests' expectations, its recurrence
// runs to 21 days after that start.
var weekly = await Create("Weekly review", new DateTime(2027, 1, 4, 9, 0, 0), new DateTime(2027, 1, 4, 10, 0, 0), "FREQ=WEEKLY;COUNT=3", attendee.ToString());
// No rule and no attendees, so the null branch leaves AttendeesList null.
var planning = await Create("Planning", new DateTime(2027, 1, 5, 10, 0, 0), new DateTime(2027, 1, 5, 11, 30, 0), null, null);

var month = await Scoped(s => s.GetRequiredService<ICalendarService>().ListByOwnerMonthAsync(applicationId, owner.UserId, 2027, 1));
foreach (var model in await Scoped(s => s.GetRequiredService<ICalendarModelFactory>().ConvertToEventResponseModels(month.ToList())))
    Console.WriteLine($"January 2027: \"{model.Title}\" {model.StartTime:yyyy-MM-dd HH:mm}-{model.EndTime:HH:mm} in {model.Location}, RRULE {model.RRULE}");

// Asks for the free hours of the owner alone between 8:00 and 12:00 on the day the weekly review
// starts.
var free = await Scoped(s => s.GetRequiredService<ICalendarService>().SuggestionTimeByListOfUsersAsync(
    applicationId, new List<Guid> { owner.UserId }, new DateTime(2027, 1, 4, 8, 0, 0), new DateTime(2027, 1, 4, 12, 0, 0)));
// The interface allows a null list; the ! assumes one came back, and a null would throw in Select.
Console.WriteLine($"Free hours on the morning of 2027-01-04: {string.Join(", ", free!.Select(t => t.ToString("HH:mm")))}");

await Scoped(s => s.GetRequiredService<ICalendarService>().DeleteAsync(applicationId, planning, "Cancelled", owner));
// The tests expect FindAsync to return null for a deleted event, so this line prints "nothing".
var found = await Scoped(s => s.GetRequiredService<ICalendarService>().FindAsync(applicationId, planning));
Console.WriteLine($"Deleted \"Planning\"; FindAsync now returns {(found == null ? "nothing" : found.Title)}");

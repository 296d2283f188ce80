/*
 * Each test gets a fresh CalendarHost, and with it its own in-memory database, application id and
 * owner. It drives ICalendarService through one DI scope per call. Saves go through the host's
 * Save, which builds the entity with the model factory first. Interceptors are added to Services
 * before the first call, because that call builds the provider and later registrations are not
 * seen.
 */
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Calendar.Business.ModelFactory;
using GALREVAN.Framework.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Calendar.Tests
{
    /// <summary>
    /// Saving, reading, patching and deleting events, and the interceptors around them.
    /// </summary>
    public class CalendarEventTests : CalendarHost
    {
        [Fact]
        public async Task Create_SavesANewEventWithHistoryAndRecurrence()
        {
            // COUNT=3 weekly gives occurrences at 0, 7 and 14 days; the expected EndRecurrence at
            // 21 days is one week past the last occurrence.
            var saved = await Save("Weekly", Monday.AddHours(9), set: e => e.RRULE = "FREQ=WEEKLY;COUNT=3");

            var found = await Calendar(s => s.FindAsync(App, saved.Id));
            Assert.NotEqual(Guid.Empty, found!.Id);
            Assert.Single(found.EventHistoriesObject!);
            // The history names the CreatedByUserId that Save sets (Owner), not the Actor passed
            // to SaveAsync.
            Assert.Equal(Owner.ToString(), found.EventHistoriesObject![0].ModifiedUser);
            Assert.Equal(Monday.AddHours(9), found.StartRecurrence);
            Assert.Equal(Monday.AddHours(9).AddDays(21), found.EndRecurrence);
        }

        [Fact]
        public async Task Update_ReplacesTheStoredFields_AndFindReadsTheStoredRow()
        {
            var saved = await Save("Draft", Monday.AddHours(9));
            // Reads the event before the update, so the read after the update shows that an
            // earlier result for the same id is not what comes back.
            await Calendar(s => s.FindAsync(App, saved.Id));

            // A whole new entity with the existing Id. Fields it leaves out, such as Location, are
            // expected to become null, unlike with a patch.
            await Calendar(s => s.SaveAsync(App, new CalendarEvent
            {
                Id = saved.Id, ApplicationId = App, Title = "Final", StartTime = Monday.AddHours(14), EndTime = Monday.AddHours(15)
            }, Actor));

            var found = await Calendar(s => s.FindAsync(App, saved.Id));
            Assert.Equal("Final", found!.Title);
            Assert.Null(found.Location);
            Assert.Equal(Monday.AddHours(14), found.StartTime);
        }

        [Fact]
        public async Task Find_ReturnsTheEventOnlyForItsApplication()
        {
            var saved = await Save("Mine", Monday.AddHours(9));

            // A random application id finds nothing even with a valid event id.
            Assert.Null(await Calendar(s => s.FindAsync(Guid.NewGuid(), saved.Id)));
            Assert.Equal("Mine", (await Calendar(s => s.FindAsync(App, saved.Id)))!.Title);
        }

        [Fact]
        public async Task Patch_ChangesOnlyTheCarriedFields()
        {
            var first = await Save("First", Monday.AddHours(9));
            var second = await Save("Second", Monday.AddHours(11));

            // The body carries only Title; every other field is null or default and must be left
            // as stored.
            await Calendar(s => s.PatchAsync(App, first.Id, new CalendarEvent { Id = first.Id, Title = "First patched" }, Actor));
            await Calendar(s => s.PatchManyAsync(App, new List<CalendarEvent>
            {
                new() { Id = first.Id, Description = "Agenda" },
                new() { Id = second.Id, WorkflowStatus = EventStatusEnum.Approved }
            }, Actor));

            var patched = await Calendar(s => s.FindAsync(App, first.Id));
            Assert.Equal("First patched", patched!.Title);
            Assert.Equal("Agenda", patched.Description);
            Assert.Equal("Room 1", patched.Location);
            // StartTime in a patch body is default(DateTime), not null, yet the stored start is
            // expected to stay.
            Assert.Equal(Monday.AddHours(9), patched.StartTime);
            Assert.Equal(EventStatusEnum.Approved, (await Calendar(s => s.FindAsync(App, second.Id)))!.WorkflowStatus);
            // ThrowsAsync matches the exact type, so the service must throw System.Exception
            // itself, not a subclass.
            var error = await Assert.ThrowsAsync<Exception>(() => Calendar(s => s.PatchAsync(App, Guid.NewGuid(), new CalendarEvent(), Actor)));
            Assert.Equal("Calendar Not Found", error.Message);
        }

        [Fact]
        public async Task Delete_MarksEventsDeleted_SoFindNoLongerFindsThem()
        {
            var one = await Save("One", Monday.AddHours(9));
            var two = await Save("Two", Monday.AddHours(10));
            var three = await Save("Three", Monday.AddHours(11));
            var four = await Save("Four", Monday.AddHours(12));
            // Reads event one before deleting it, so its later null read follows an earlier
            // successful one.
            await Calendar(s => s.FindAsync(App, one.Id));

            var deleted = await Calendar(s => s.DeleteAsync(App, one.Id, "Cancelled", Actor));
            await Calendar(s => s.DeleteManyAsync(App, new List<Guid> { two.Id, three.Id }, "Moved", Actor));
            // The overload without an acting user.
            await Calendar(s => s.DeleteAsync(App, four.Id, "Duplicate"));

            Assert.True(deleted.IsDeleted);
            Assert.Equal("Cancelled", deleted.DeletedReason);
            foreach (var id in new[] { one.Id, two.Id, three.Id, four.Id })
                Assert.Null(await Calendar(s => s.FindAsync(App, id)));
            // Event one is already deleted, so a second delete is expected to throw.
            await Assert.ThrowsAsync<Exception>(() => Calendar(s => s.DeleteAsync(App, one.Id, "Again")));
        }

        [Fact]
        public async Task Interceptors_RunOncePerSavePatchAndDelete_WithTheOldStateOnPatch()
        {
            var saves = new List<(CalendarEvent? Old, CalendarEvent New)>();
            var deletes = new List<CalendarEvent>();
            // Registered before the first Save, which builds the provider; if added later, they
            // would not be resolved.
            Services.AddSingleton<ICalendarAfterSavedInterceptor>(new SavedRecorder(saves));
            Services.AddSingleton<ICalendarAfterDeleteInterceptors>(new DeletedRecorder(deletes));

            var saved = await Save("Before", Monday.AddHours(9));
            await Calendar(s => s.PatchAsync(App, saved.Id, new CalendarEvent { Id = saved.Id, Title = "After" }, Actor));
            // The body has no Id, yet the interceptor fires with the old title "After", so the id
            // argument picks the row.
            await Calendar(s => s.PatchAsync(App, saved.Id, new CalendarEvent { Title = "Bodiless id" }, Actor));
            await Calendar(s => s.DeleteAsync(App, saved.Id, "Done", Actor));

            // One save and two patches give three calls.
            Assert.Equal(3, saves.Count);
            Assert.Null(saves[0].Old);
            Assert.Equal("Before", saves[1].Old!.Title);
            Assert.Equal("After", saves[1].New.Title);
            Assert.Equal("After", saves[2].Old!.Title);
            Assert.Equal(saved.Id, Assert.Single(deletes).Id);
        }

        [Fact]
        public async Task SaveWithMalformedRule_IsRefused()
        {
            // ThrowsAnyAsync accepts ArgumentException or any subclass of it.
            await Assert.ThrowsAnyAsync<ArgumentException>(() => Save("Broken", Monday.AddHours(9), set: e => e.RRULE = "FREQ=FORTNIGHTLY"));
            // Nothing is stored for the refused event.
            Assert.Empty(await Calendar(s => s.ListByFilterAsync(App, "Broken", null, null)));
        }

        [Fact]
        public async Task RecurrenceEnd_IsTheUntilDate_OrOpenWithNoEnd()
        {
            var until = await Save("Until", Monday.AddHours(9), set: e => e.RRULE = "FREQ=DAILY;UNTIL=20270301T000000");
            var open = await Save("Open", Monday.AddHours(10), set: e => e.RRULE = "FREQ=MONTHLY");
            var everyOther = await Save("Every other day", Monday.AddHours(11), set: e => e.RRULE = "FREQ=DAILY;INTERVAL=2;COUNT=3");

            // UNTIL=20270301T000000 gives midnight of 2027-03-01 exactly.
            Assert.Equal(new DateTime(2027, 3, 1), until.EndRecurrence);
            Assert.Equal(Monday.AddHours(11).AddDays(6), everyOther.EndRecurrence);
            // With neither COUNT nor UNTIL, the series is open, and DateTime.MaxValue marks that.
            Assert.Equal(DateTime.MaxValue, open.EndRecurrence);
        }

        [Fact]
        public async Task ResponseModels_KeepCountAndOrder_WithNullForANullEvent()
        {
            var first = await Save("First", Monday.AddHours(9), set: e => e.RRULE = "FREQ=DAILY;COUNT=2");
            var models = await Use<ICalendarModelFactory, List<GALREVAN.BaseCalendar.Business.Model.EventResponseModel>>(
                f => f.ConvertToEventResponseModels(new List<CalendarEvent> { first, null!, new() { Title = "Second" } }));

            Assert.Equal(3, models.Count);
            Assert.Equal(first.Id, models[0].Id);
            Assert.Equal(App, models[0].ApplicationId);
            Assert.Equal("FREQ=DAILY;COUNT=2", models[0].RRULE);
            // The null event maps to a null model at the same index, with no exception.
            Assert.Null(models[1]);
            Assert.Equal("Second", models[2].Title);
        }

        /// <summary>
        /// Records each (old, new) pair into the test's list. It is registered as a singleton, so
        /// the one list sees the calls from every scope.
        /// </summary>
        private class SavedRecorder(List<(CalendarEvent? Old, CalendarEvent New)> calls) : ICalendarAfterSavedInterceptor
        {
            public Task Intercept(Guid applicationId, CalendarEvent? oldEvent, CalendarEvent newEvent, RequestUser actor)
            {
                calls.Add((oldEvent, newEvent));
                return Task.CompletedTask;
            }
        }

        private class DeletedRecorder(List<CalendarEvent> calls) : ICalendarAfterDeleteInterceptors
        {
            public Task Intercept(Guid applicationId, CalendarEvent deletedEvent, RequestUser actor)
            {
                calls.Add(deletedEvent);
                return Task.CompletedTask;
            }
        }
    }
}

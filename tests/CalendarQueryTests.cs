/*
 * Integration tests that store events through the base class's Save helper and read them back
 * through each query of the calendar service. The queries cover listings by attendee, owner, user
 * list, ids and filter, recurrence expansion inside a window, busy users, free hours, paged and
 * permission-aware listings, type-and-status lists and the location conflict check. Each test
 * seeds its own events at offsets from Monday, runs queries inside Calendar and compares titles,
 * times or ids. Expected title lists passed through Titles are written alphabetically, while paged
 * content and id lists are compared in the order returned.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Entities;

namespace Calendar.Tests
{
    /// <summary>
    /// The listings, free and busy time, the paged and permission queries and the conflict check.
    /// </summary>
    public class CalendarQueryTests : CalendarHost
    {
        /// <summary>
        /// A fresh id for each test instance, so it never matches Owner or any attendee from
        /// another test.
        /// </summary>
        private readonly Guid _attendee = Guid.NewGuid();

        /// <summary>
        /// Gives the event a random owner and puts the attendee in both the Attendees string and
        /// AttendeesList, so a match can only come from attendance, never from ownership.
        /// </summary>
        private Action<CalendarEvent> Attended(Guid attendee) => e =>
        {
            e.OwnerId = Guid.NewGuid();
            e.Attendees = attendee.ToString();
            e.AttendeesList = new List<string> { attendee.ToString() };
        };

        [Fact]
        public async Task ByAttendee_ListsOwnedAndAttendedEventsOfTheMonthDayAndRange()
        {
            // The day queries below use 2027, 1, 4 for Monday, so Monday falls on 4 January 2027
            // and Monday plus a month is in February.
            await Save("Attended", Monday.AddHours(9), set: Attended(_attendee));
            await Save("Other day", Monday.AddDays(3).AddHours(9), set: Attended(_attendee));
            await Save("Other month", Monday.AddMonths(1), set: Attended(_attendee));
            await Save("Not attended", Monday.AddHours(11));

            Assert.Equal(new[] { "Attended", "Other day" }, Titles(await Calendar(s => s.ListByAttendeeMonthAsync(App, _attendee, 2027, 1))));
            Assert.Equal(new[] { "Attended" }, Titles(await Calendar(s => s.ListByAttendeeDayAsync(App, _attendee, 2027, 1, 4))));
            Assert.Equal(new[] { "Other day" }, Titles(await Calendar(s => s.ListByAttendeeAsync(App, _attendee, Monday.AddDays(1), Monday.AddDays(5)))));
            // Querying Owner as the attendee still returns the event Owner merely owns, so
            // ownership counts as attending here.
            Assert.Equal(new[] { "Not attended" }, Titles(await Calendar(s => s.ListByAttendeeDayAsync(App, Owner, 2027, 1, 4))));
        }

        [Fact]
        public async Task ByOwner_ListsTheOwnersEventsOfTheMonthAndDays()
        {
            await Save("Monday", Monday.AddHours(9));
            await Save("Friday", Monday.AddDays(4).AddHours(9));
            await Save("February", Monday.AddMonths(1));
            await Save("Someone else's", Monday.AddHours(10), set: Attended(_attendee));

            Assert.Equal(new[] { "Friday", "Monday" }, Titles(await Calendar(s => s.ListByOwnerMonthAsync(App, Owner, 2027, 1))));
            // The window runs from Monday+1 to Monday+5, so only the Friday event at Monday+4
            // 09:00 falls inside it.
            Assert.Equal(new[] { "Friday" }, Titles(await Calendar(s => s.ListByOwnerDaysAsync(App, Owner, Monday.AddDays(1), Monday.AddDays(5)))));
        }

        [Fact]
        public async Task ByUsers_FindsEventsAUserOwnsOrIsListedIn()
        {
            await Save("Owned", Monday.AddHours(9));
            await Save("Listed", Monday.AddHours(10), set: Attended(_attendee));
            await Save("Unrelated", Monday.AddHours(11), set: Attended(Guid.NewGuid()));

            // The unrelated event has an attendee who is not in the list, so it drops out even
            // though it falls on the same day.
            Assert.Equal(new[] { "Listed", "Owned" }, Titles(await Calendar(s => s.ListByListOfUserAsync(App, new List<Guid> { Owner, _attendee }, Monday, Monday.AddDays(1)))));
        }

        [Fact]
        public async Task Occurrences_ExpandAWeeklyEventInTheWindow_BesideSingleEvents()
        {
            // COUNT=3 gives occurrences at Monday, Monday+7 and Monday+14, each at 09:00.
            await Save("Weekly", Monday.AddHours(9), set: e => e.RRULE = "FREQ=WEEKLY;COUNT=3");
            await Save("Single", Monday.AddDays(2).AddHours(9), 2);

            // The window ends at midnight of Monday+14, so the third weekly occurrence at 09:00
            // that day is outside it and only two are expected.
            var events = await Calendar(s => s.ListByAppAndTime(App, Monday, Monday.AddDays(14)));

            Assert.Equal(new[] { Monday.AddHours(9), Monday.AddDays(7).AddHours(9) },
                events!.Where(e => e.Title == "Weekly").Select(e => e.StartTime).OrderBy(t => t));
            // Each expanded occurrence keeps the one-hour length of the stored event.
            Assert.All(events!.Where(e => e.Title == "Weekly"), e => Assert.Equal(e.StartTime.AddHours(1), e.EndTime));
            Assert.Equal(Monday.AddDays(2).AddHours(11), Assert.Single(events!, e => e.Title == "Single").EndTime);
        }

        [Fact]
        public async Task Window_LeavesOutAnEventThatStartedBeforeIt()
        {
            // The event runs from 08:00 to 11:00, overlapping the 09:00 to 12:00 window, but it is
            // still left out because it starts before the window begins.
            await Save("Running", Monday.AddHours(8), 3);

            Assert.Empty((await Calendar(s => s.ListByAppAndTime(App, Monday.AddHours(9), Monday.AddHours(12))))!);
        }

        [Fact]
        public async Task Busy_NamesBusyUsers_LeavingOutTheFreeOneAndTheEditedEvent()
        {
            var free = Guid.NewGuid();
            // This event's only attendee is free, so passing its id as the event to skip makes
            // free drop out of the busy list.
            var edited = await Save("Edited", Monday.AddHours(9), set: Attended(free));
            await Save("Attended", Monday.AddHours(10), set: Attended(_attendee));
            await Save("No attendees", Monday.AddHours(11));

            var busy = await Calendar(s => s.ListBusyByListOfUserAsync(App, edited.Id, new List<Guid> { Owner, _attendee, free }, Monday, Monday.AddDays(1)));

            // Owner is busy through the event without attendees, which Owner owns. The result is
            // compared as a sequence in the order of the input list.
            Assert.Equal(new[] { Owner, _attendee }, busy);
        }

        [Fact]
        public async Task FreeHours_AreTheWholeHoursOfTheMorningAroundAnEvent()
        {
            // The meeting runs from 09:30 to 10:30 and takes away both the 09:00 and the 10:00
            // hour. That leaves 08:00 and 11:00 in the 08:00 to 12:00 window. The 11:00 and 08:00
            // events have other owners and so do not block Owner.
            await Save("Meeting", Monday.AddHours(9.5));
            await Save("Attended", Monday.AddHours(11), set: Attended(_attendee));
            await Save("Someone else's", Monday.AddHours(8), set: e => e.OwnerId = Guid.NewGuid());

            var free = await Calendar(s => s.SuggestionTimeByListOfUsersAsync(App, new List<Guid> { Owner }, Monday.AddHours(8), Monday.AddHours(12)));

            Assert.Equal(new[] { Monday.AddHours(8), Monday.AddHours(11) }, free);
        }

        [Fact]
        public async Task Filter_ByTitleLocationAndAttendees()
        {
            await Save("Budget review", Monday.AddHours(9), set: e => e.Location = "Room 2");
            await Save("Budget plan", Monday.AddHours(10), set: Attended(_attendee));
            await Save("Retrospective", Monday.AddHours(11));

            // Budget plan sets no location, so the match on Room 1 relies on Save storing Room 1
            // by default. Budget review is dropped by its Room 2 location.
            Assert.Equal(new[] { "Budget plan" }, Titles(await Calendar(s => s.ListByFilterAsync(App, "Budget", "Room 1", _attendee.ToString()))));
            // Null title and attendee arguments apply no filter, so only the location narrows this
            // query.
            Assert.Equal(new[] { "Budget review" }, Titles(await Calendar(s => s.ListByFilterAsync(App, null, "Room 2", null))));
        }

        [Fact]
        public async Task ByIds_ListsTheGivenEventsOfTheApplication()
        {
            var one = await Save("One", Monday.AddHours(9));
            await Save("Two", Monday.AddHours(10));
            var three = await Save("Three", Monday.AddHours(11));

            Assert.Equal(new[] { "One", "Three" }, Titles(await Calendar(s => s.ListByIdsAsync(App, new List<Guid> { one.Id, three.Id }))));
        }

        [Fact]
        public async Task GetAll_PagesAndSortsByTheSortText()
        {
            for (var i = 0; i < 21; i++)
                await Save($"Event {i:00}", Monday.AddHours(i));

            var edited = Assert.Single(await Calendar(s => s.ListByFilterAsync(App, "Event 00", null, null)));
            // Saving Event 00 again makes it the most recently modified event, which the
            // -lastModifiedOnDate query checks.
            await Calendar(s => s.SaveAsync(App, edited, Actor));

            var page = await Calendar(s => s.GetAllAsync(App, new CalendarQueryModel()));
            // Descending by title gives Event 20 to 16 on page 1 and Event 15 to 11 on page 2, so
            // CurrentPage counts from one.
            var sorted = await Calendar(s => s.GetAllAsync(App, new CalendarQueryModel { Sort = "-title", PageSize = 5, CurrentPage = 2 }));
            var newest = await Calendar(s => s.GetAllAsync(App, new CalendarQueryModel { Sort = "-lastModifiedOnDate" }));

            // The query model's default page size returns 20 of the 21 events, while TotalRecords
            // still counts all of them.
            Assert.Equal(20, page.Content.Count);
            Assert.Equal(21, page.TotalRecords);
            Assert.Equal(new[] { "Event 15", "Event 14", "Event 13", "Event 12", "Event 11" }, sorted.Content.Select(e => e.Title));
            Assert.Equal("Event 00", newest.Content[0].Title);
        }

        [Fact]
        public async Task GetAll_AppliesItsFilters()
        {
            var info = Guid.NewGuid();
            await Save("Typed", Monday.AddHours(9), set: e => e.EventDetailObject = new() { ["type"] = "Training" });
            await Save("Attended", Monday.AddHours(10), set: Attended(_attendee));
            await Save("Informed", Monday.AddHours(11), set: e => e.AttendeesInfoObj = new() { info });
            await Save("Tagged", Monday.AddHours(12), set: e => e.MetadataContentObjs = new() { "tag-1", "tag-2" });
            await Save("Approved", Monday.AddHours(13), set: e => e.WorkflowStatus = EventStatusEnum.Approved);
            await Save("Published", Monday.AddHours(14), set: e => e.IsPublish = true);
            await Save("Past", DateTime.Today.AddDays(-3));

            async Task<List<string?>> Query(CalendarQueryModel query) => Titles((await Calendar(s => s.GetAllAsync(App, query))).Content);
            Assert.Equal(new[] { "Typed" }, await Query(new() { EventTypes = new() { "Training", "Webinar" } }));
            // The attendee filter and the attendee-info filter add up, so the result holds events
            // that match either one.
            Assert.Equal(new[] { "Attended", "Informed" }, await Query(new() { AttendeesIds = new() { _attendee }, AttendeesInfoIds = new() { info } }));
            Assert.Equal(new[] { "Tagged" }, await Query(new() { MetadataQueryIds = new() { "tag-1", "tag-2" } }));
            // Tagged has tag-1 but not tag-3, and nothing is found, so the requested tags are not
            // matched as any-of.
            Assert.Empty(await Query(new() { MetadataQueryIds = new() { "tag-1", "tag-3" } }));
            Assert.Equal(new[] { "Approved" }, await Query(new() { WorkflowStatus = EventStatusEnum.Approved }));
            Assert.Equal(new[] { "Published" }, await Query(new() { IsPublish = true }));
            Assert.Equal(7, (await Query(new())).Count);
            // Only the absence of the event three days before today is checked, not which events
            // remain.
            Assert.DoesNotContain("Past", await Query(new() { IsGetOngoingAndUpcoming = true }));
        }

        [Fact]
        public async Task Permission_ShowsAllToAdminsAndSupervisors_ElsePublishedAndAttended()
        {
            var user = Guid.NewGuid();
            await Save("Published", Monday.AddHours(9), set: e => e.IsPublish = true);
            // This event is private but lists user as an attendee, so only attendance can make it
            // visible to a user without elevated rights.
            await Save("Attended", Monday.AddHours(10), set: e => { Attended(user)(e); e.IsPublish = false; });
            await Save("Private", Monday.AddHours(11), set: e => e.IsPublish = false);

            async Task<List<string?>> Visible(params string[] rights) => Titles((await Calendar(s => s.GetAllCalendarEventsPermissionAsync(
                App, new RequestUser { UserId = user, ListRights = rights.ToList() }, new CalendarQueryModel()))).Content);
            Assert.Equal(new[] { "Attended", "Private", "Published" }, await Visible(CalendarPermissionEnum.AdminRole));
            Assert.Equal(new[] { "Attended", "Private", "Published" }, await Visible(CalendarPermissionEnum.SuperVisorRole));
            // A right that is neither the admin nor the supervisor role limits the result to
            // published events and events the user attends.
            Assert.Equal(new[] { "Attended", "Published" }, await Visible("AA001"));
        }

        [Fact]
        public async Task ByTypeAndStatus_ListsEventsOfTheTypeInTheStatus()
        {
            // Sets the type key in EventDetailObject together with the workflow status, so each
            // event can differ from the query in type, status or both.
            Action<CalendarEvent> Of(string type, string status) => e => { e.EventDetailObject = new() { ["type"] = type }; e.WorkflowStatus = status; };
            await Save("Approved training", Monday.AddHours(9), set: Of("Training", EventStatusEnum.Approved));
            await Save("Pending training", Monday.AddHours(10), set: Of("Training", "Pending"));
            await Save("Approved meeting", Monday.AddHours(11), set: Of("Meeting", EventStatusEnum.Approved));

            var events = await Calendar(s => s.GetListEventByTypeAndStatus(App, new CalendarQueryModel { EventTypes = new() { "Training" }, WorkflowStatus = EventStatusEnum.Approved }));

            Assert.Equal(new[] { "Approved training" }, Titles(events));
        }

        [Fact]
        public async Task Conflict_ForAnOverlappingEventInTheSameLocation()
        {
            // Booked occupies Room 1 from 09:00 to 11:00.
            await Save("Booked", Monday.AddHours(9), 2);

            Assert.True(await Calendar(s => s.HasScheduleConflictAsync(Candidate(10, "Room 1"))));
            // A candidate starting at 11:00 only touches Booked's end, and no conflict is
            // reported.
            Assert.False(await Calendar(s => s.HasScheduleConflictAsync(Candidate(11, "Room 1"))));
            Assert.False(await Calendar(s => s.HasScheduleConflictAsync(Candidate(10, "Room 2"))));
            // A candidate whose location is blank is not reported as conflicting, even though
            // Booked covers that time.
            Assert.False(await Calendar(s => s.HasScheduleConflictAsync(Candidate(10, " "))));
        }

        [Fact]
        public async Task Conflict_WithoutTheApprovalCase_ChecksOnlyEventsInTheFilteredStatus()
        {
            await Save("Pending", Monday.AddHours(9), 2, e => e.WorkflowStatus = "Pending");

            var approved = Candidate(10, "Room 1", EventStatusEnum.Approved);
            // With false as the second argument, the Pending stored event conflicts only with a
            // Pending candidate when the filter is Pending. An Approved candidate gets no conflict
            // under either filter.
            Assert.False(await Calendar(s => s.HasScheduleConflictAsync(approved, false, "Pending")));
            Assert.False(await Calendar(s => s.HasScheduleConflictAsync(approved, false, EventStatusEnum.Approved)));
            Assert.True(await Calendar(s => s.HasScheduleConflictAsync(Candidate(10, "Room 1", "Pending"), false, "Pending")));
        }

        /// <summary>
        /// Builds an unsaved one-hour event with a new id, so it can never be matched as the stored
        /// event itself. The status is left null unless one is given.
        /// </summary>
        private CalendarEvent Candidate(int hour, string location, string? status = null) => new()
        {
            Id = Guid.NewGuid(), ApplicationId = App, Location = location, WorkflowStatus = status,
            StartTime = Monday.AddHours(hour), EndTime = Monday.AddHours(hour + 1)
        };
    }
}

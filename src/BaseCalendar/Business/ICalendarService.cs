/*
 * Declares the calendar operations a host calls: lookups by id, owner, attendee, user list, text
 * filter and time range, paged queries, and free-time suggestions. The writes take the acting
 * user. The tests and the example call each of these in a fresh DI scope. The tests pin down
 * FindAsync, SaveAsync, PatchAsync and the delete overloads.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities;

namespace GALREVAN.BaseCalendar.Business
{
    public interface ICalendarService
    {
        /// <summary>
        /// The tests expect null both for an event of another application and for a deleted event.
        /// </summary>
        Task<CalendarEvent?> FindAsync(Guid applicationId, Guid id);
        Task<IList<CalendarEvent>> ListByAttendeeMonthAsync(Guid applicationId, Guid attendeeId, int year, int month);
        Task<IList<CalendarEvent>> ListByAttendeeDayAsync(Guid applicationId, Guid attendeeId, int year, int month, int day);
        Task<IList<CalendarEvent>> ListByAttendeeAsync(Guid applicationId, Guid attendeeId, DateTime start, DateTime end);
        Task<IList<CalendarEvent>> ListByOwnerDaysAsync(Guid applicationId, Guid? ownerId, DateTime start, DateTime end);
        Task<IList<CalendarEvent>> ListByOwnerMonthAsync(Guid applicationId, Guid? ownerId, int year, int month);
        /// <summary>
        /// The tests expect an existing Id to replace every stored field, so an omitted Location
        /// comes back null. They expect a malformed RRULE to be refused with an ArgumentException
        /// before anything is stored.
        /// </summary>
        Task<CalendarEvent> SaveAsync(Guid applicationId, CalendarEvent calendarEvent, RequestUser actor);
        /// <summary>
        /// The tests expect the returned event to carry IsDeleted and the given reason.
        /// </summary>
        Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason, RequestUser actor);
        Task<List<CalendarEvent>?> DeleteManyAsync(Guid applicationId, List<Guid> ids, string deleteReason, RequestUser actor);
        /// <summary>
        /// The tests expect only the non-null fields of the body to be written, and the id argument
        /// rather than the body's Id to pick the row. An unknown id should throw an Exception with
        /// the message "Calendar Not Found".
        /// </summary>
        Task<CalendarEvent?> PatchAsync(Guid applicationId, Guid id, CalendarEvent calendarEvent, RequestUser actor);
        Task<List<CalendarEvent>?> PatchManyAsync(Guid applicationId, List<CalendarEvent> calendarEvents, RequestUser actor);
        Task<IList<CalendarEvent>> ListByListOfUserAsync(Guid applicationId, List<Guid> listOfUser, DateTime start, DateTime end);
        Task<IList<Guid>?> ListBusyByListOfUserAsync(Guid applicationId, Guid eventId, List<Guid> dataUsers, DateTime start, DateTime end);
        Task<IList<DateTime>?> SuggestionTimeByListOfUsersAsync(Guid applicationId, List<Guid> dataUsers, DateTime start, DateTime end);
        Task<IList<CalendarEvent>> ListByFilterAsync(Guid applicationId, string? title, string? location, string? attendees);
        Task<IList<CalendarEvent>?> ListByAppAndTime(Guid applicationId, DateTime start, DateTime end);
        Task<IEnumerable<CalendarEvent>> ListByIdsAsync(Guid applicationId, List<Guid> ids);
        Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel);
        Task<Pagination<CalendarEvent>> GetAllCalendarEventsPermissionAsync(Guid applicationId, RequestUser user, CalendarQueryModel queryModel);
        Task<IList<CalendarEvent>> GetListEventByTypeAndStatus(Guid applicationId, CalendarQueryModel queryModel);
        /// <summary>
        /// The same delete without an acting user; the tests expect a delete of an already deleted
        /// event to throw.
        /// </summary>
        Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason);
        Task<bool> HasScheduleConflictAsync(CalendarEvent calendarEvent, bool isCheckCaseApprove = true, string workflowStatusFilter = null);
    }
}

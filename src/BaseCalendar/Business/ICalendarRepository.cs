/*
 * Declares the event store's operations, each scoped by an application id except the conflict
 * check, which takes the event itself. Most members reappear on ICalendarService with the same
 * parameters. There, SaveAsync and PatchAsync also take the acting user. ListAllAsync returns the
 * whole matching list, where GetAllAsync returns one Pagination page.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.BaseCalendar.Business
{
    public interface ICalendarRepository
    {
        Task<IEnumerable<CalendarEvent>> ListByIdsAsync(Guid applicationId, List<Guid> ids);
        Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel);
        Task<IList<CalendarEvent>> ListAllAsync(Guid applicationId, CalendarQueryModel queryModel);
        Task<CalendarEvent> PatchAsync(Guid applicationId, Guid id, CalendarEvent model);
        Task<CalendarEvent> SaveAsync(Guid applicationId, CalendarEvent calendarEvent);
        Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason);
        Task<CalendarEvent> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// The defaults check approval cases and apply no workflow status filter unless the caller
        /// asks otherwise.
        /// </summary>
        Task<bool> HasScheduleConflictAsync(CalendarEvent calendarEvent, bool isCheckCaseApprove = true, string workflowStatusFilter = null);
    }
}

using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Entities;

namespace GALREVAN.BaseCalendar.Business.Intercepter
{
    /// <summary>
    /// Called after an event is saved or patched; oldEvent is null when the event is new. A host
    /// registers its implementations.
    /// </summary>
    public interface ICalendarAfterSavedInterceptor
    {
        Task Intercept(Guid applicationId, CalendarEvent? oldEvent, CalendarEvent newEvent, RequestUser actor);
    }

    /// <summary>
    /// Called after an event is deleted. A host registers its implementations.
    /// </summary>
    public interface ICalendarAfterDeleteInterceptors
    {
        Task Intercept(Guid applicationId, CalendarEvent deletedEvent, RequestUser actor);
    }
}

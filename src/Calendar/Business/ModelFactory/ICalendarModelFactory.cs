/*
 * Maps between the request and response models and CalendarEvent. The tests expect the list
 * conversion to keep count and order, and to give a null model for a null event.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;

namespace GALREVAN.Calendar.Business.ModelFactory
{
    public interface ICalendarModelFactory
    {
        Task<CalendarEvent> CreateCalendarEvent(EventResquestModel eventRequestModel);
        Task<EventResponseModel> ConvertToEventResponseModel(CalendarEvent calendarEvent);
        Task<List<EventResponseModel>> ConvertToEventResponseModels(List<CalendarEvent> calendarEvents);
    }
}

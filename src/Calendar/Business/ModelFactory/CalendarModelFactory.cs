/*
 * Maps calendar data between three shapes: request models become calendar event entities, and
 * entities become response models, either one at a time or as a list. The list conversion calls
 * the single conversion for each item. A null input to any method gives a null result.
 */
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Calendar.Business.ModelFactory;
using Ical.Net;
using Ical.Net.DataTypes;
using System.Text.Json;

namespace GALREVAN.Calendar.Business.ModelFactory
{
    public class CalendarModelFactory : ICalendarModelFactory
    {
        public async Task<CalendarEvent> CreateCalendarEvent(EventResquestModel eventRequestModel)
        {
            if (eventRequestModel == null) return null;

            // Only the fields listed here come from the request; entity fields such as
            // ApplicationId, IsPublish or RRULE are not set by this method.
            return new CalendarEvent()
            {
                Id = eventRequestModel.Id ?? Guid.NewGuid(),
                ObjectId = eventRequestModel.ObjectId ?? Guid.NewGuid(),
                ObjectName = eventRequestModel.ObjectName,
                ObjectInfo = eventRequestModel.ObjectInfo,
                Language = eventRequestModel.Language,
                Title = eventRequestModel.Title,
                Description = eventRequestModel.Description,
                Location = eventRequestModel.Location,
                StartTime = eventRequestModel.StartTime ?? DateTime.MinValue,
                EndTime = eventRequestModel.EndTime ?? DateTime.MinValue,
                Guest = eventRequestModel.Guest,
                OwnerId = eventRequestModel.OwnerId
            };
        }

        public async Task<EventResponseModel> ConvertToEventResponseModel(CalendarEvent calendarEvent)
        {
            if (calendarEvent == null) return null;
            // Copies more fields than CreateCalendarEvent sets, including the workflow, attendee
            // and metadata values.
            return new EventResponseModel
            {
                Id = calendarEvent.Id,
                ObjectId = calendarEvent.ObjectId,
                ObjectName = calendarEvent.ObjectName,
                ObjectInfo = calendarEvent.ObjectInfo,
                Language = calendarEvent.Language,
                Title = calendarEvent.Title,
                Description = calendarEvent.Description,
                Location = calendarEvent.Location,
                StartTime = calendarEvent.StartTime,
                EndTime = calendarEvent.EndTime,
                Guest = calendarEvent.Guest,
                OwnerId = calendarEvent.OwnerId,
                ApplicationId = calendarEvent.ApplicationId,
                IsPublish = calendarEvent.IsPublish,
                RRULE = calendarEvent.RRULE,
                AttendeesInfo = calendarEvent.AttendeesInfo,
                AttendeesList = calendarEvent.AttendeesList,
                EventDetailObject = calendarEvent.EventDetailObject,
                EventHistoriesObject = calendarEvent.EventHistoriesObject,
                MetadataContentObjs = calendarEvent.MetadataContentObjs,
                TypeCalendar = calendarEvent.TypeCalendar,
                WorkflowState = calendarEvent.WorkflowState,
                WorkflowStatus = calendarEvent.WorkflowStatus
            };
        }

        public async Task<List<EventResponseModel>> ConvertToEventResponseModels(List<CalendarEvent> calendarEvents)
        {
            // A null list yields null, while an empty list yields an empty list.
            if (calendarEvents == null) return null;
            var eventResponseModels = new List<EventResponseModel>();
            foreach (var item in calendarEvents)
            {
                // Items keep their order, and a null item adds a null entry because the single
                // conversion returns null for it.
                eventResponseModels.Add(await ConvertToEventResponseModel(item));
            }
            return eventResponseModels;
        }
    }
}

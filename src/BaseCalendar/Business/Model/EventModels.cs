/*
 * Carries events across the model factory. EventResquestModel is the input to
 * ICalendarModelFactory.CreateCalendarEvent, with every field nullable. EventResponseModel is the
 * output of its conversions.
 */
using GALREVAN.BaseCalendar.Entities;

namespace GALREVAN.BaseCalendar.Business.Model
{
    /// <summary>
    /// It has no ApplicationId, RRULE or attendee fields, so the example and the test host set
    /// those on the created entity before saving.
    /// </summary>
    public class EventResquestModel
    {
        public Guid? Id { get; set; }
        public Guid? ObjectId { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectInfo { get; set; }
        public string? Language { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Location { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string? Guest { get; set; }
        public Guid? OwnerId { get; set; }
    }

    public class EventResponseModel
    {
        public Guid Id { get; set; }
        public Guid ObjectId { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectInfo { get; set; }
        public string? Language { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Location { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string? Guest { get; set; }
        public Guid? OwnerId { get; set; }
        public Guid ApplicationId { get; set; }
        public bool? IsPublish { get; set; }
        public string? RRULE { get; set; }
        public string? AttendeesInfo { get; set; }
        public List<string>? AttendeesList { get; set; }
        /// <summary>
        /// These object properties share names and types with the [NotMapped] properties of
        /// CalendarEvent.
        /// </summary>
        public Dictionary<string, string>? EventDetailObject { get; set; }
        public List<EventHistory>? EventHistoriesObject { get; set; }
        public List<string>? MetadataContentObjs { get; set; }
        public string? TypeCalendar { get; set; }
        public string? WorkflowState { get; set; }
        public string? WorkflowStatus { get; set; }
    }
}

/*
 * Defines the stored event, its history entry and the workflow status names. Scalar properties are
 * columns. Each [NotMapped] property is a view over a text column, so every read parses the JSON
 * anew and every write replaces the whole column text.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace GALREVAN.BaseCalendar.Entities
{
    /// <summary>
    /// A calendar event row. The [NotMapped] object members read and write their text column as
    /// JSON, so that the text filters of the queries find what the objects hold.
    /// </summary>
    public class CalendarEvent
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ObjectId { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectInfo { get; set; }
        public string? Language { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Location { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// The tests expect StartRecurrence to be the event start. They expect EndRecurrence to be
        /// the rule's UNTIL, or the start plus COUNT times INTERVAL periods, or DateTime.MaxValue
        /// when the rule has neither. For example, DAILY;INTERVAL=2;COUNT=3 from Monday 11:00 gives
        /// the following Sunday 11:00.
        /// </summary>
        public DateTime? StartRecurrence { get; set; }
        public DateTime? EndRecurrence { get; set; }
        public string? RRULE { get; set; }
        public string? ICalString { get; set; }
        public Guid? OwnerId { get; set; }
        public string? Guest { get; set; }
        public string? Attendees { get; set; }
        public List<string>? AttendeesList { get; set; }
        public string? AttendeesInfo { get; set; }
        public string? EventDetail { get; set; }
        public string? EventHistories { get; set; }
        public string? MetadataContent { get; set; }
        public string? TypeCalendar { get; set; }
        public string? WorkflowState { get; set; }
        public string? WorkflowStatus { get; set; }
        public bool? IsPublish { get; set; }
        public bool? IsActive { get; set; }
        /// <summary>
        /// Deleting returns the event with this flag set and DeletedReason filled, and FindAsync no
        /// longer returns it.
        /// </summary>
        public bool IsDeleted { get; set; }
        public string? DeletedReason { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }

        [NotMapped]
        public List<Guid>? AttendeesInfoObj
        {
            // A new list is parsed on every get, so adding to the returned list stores nothing;
            // assign the changed list back to write it.
            get => FromJson<List<Guid>>(AttendeesInfo);
            set => AttendeesInfo = ToJson(value);
        }
        [NotMapped]
        public Dictionary<string, string>? EventDetailObject
        {
            get => FromJson<Dictionary<string, string>>(EventDetail);
            set => EventDetail = ToJson(value);
        }
        [NotMapped]
        public List<EventHistory>? EventHistoriesObject
        {
            get => FromJson<List<EventHistory>>(EventHistories);
            set => EventHistories = ToJson(value);
        }
        [NotMapped]
        public List<string>? MetadataContentObjs
        {
            get => FromJson<List<string>>(MetadataContent);
            set => MetadataContent = ToJson(value);
        }

        /// <summary>
        /// Null text gives default(T), which is null for these reference types. Text that is not
        /// valid JSON for T makes Deserialize throw JsonException.
        /// </summary>
        private static T? FromJson<T>(string? text) => text == null ? default : JsonSerializer.Deserialize<T>(text);
        /// <summary>
        /// A null value sets the column to null rather than to JSON text.
        /// </summary>
        private static string? ToJson<T>(T? value) => value == null ? null : JsonSerializer.Serialize(value);
    }

    /// <summary>
    /// After a first save, the tests find one entry whose ModifiedUser is the creator's id as text.
    /// </summary>
    public class EventHistory
    {
        public DateTime ModifiedDate { get; set; }
        public string? ModifiedUser { get; set; }
        public string? Actions { get; set; }
    }

    /// <summary>
    /// Plain strings compared against WorkflowStatus. They are static readonly rather than const,
    /// so they cannot serve as case labels or attribute arguments.
    /// </summary>
    public static class EventStatusEnum
    {
        public static readonly string Approved = "Approved";
        public static readonly string Initialized = "Initialized";
    }
}

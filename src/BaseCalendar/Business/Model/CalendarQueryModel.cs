/*
 * Holds the query object that CalendarService fills and hands to the repository. It also holds the
 * two right codes that GetAllCalendarEventsPermissionAsync looks for in a user's ListRights. Each
 * service method sets only the fields it needs and leaves the rest at their defaults.
 */
using System;
using System.Collections.Generic;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseCalendar.Business.Model
{
    /// <summary>
    /// These values are compared as plain strings against RequestUser.ListRights.
    /// </summary>
    public static class CalendarPermissionEnum
    {
        public static readonly string SuperVisorRole = "AA065";
        public static readonly string AdminRole = "AA066";
    }
    /// <summary>
    /// Paging fields come from PaginationRequest. The permission-filtered listing overwrites
    /// PageSize.
    /// </summary>
    public class CalendarQueryModel : PaginationRequest
    {
        public Guid? Id { get; set; }
        public Guid? AttendeeId { get; set; }
        public Guid? OwnerId { get; set; }
        /// <summary>
        /// Set by ListByListOfUserAsync with the list of users to match as owners.
        /// </summary>
        public List<Guid>? OwnerIds { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string? Title { get; set; }
        public string? Location { get; set; }
        public string? Attendees { get; set; }
        public bool? UseSearchEngine { get; set; }
        public List<string>? EventTypes { get; set; }
        public List<Guid>? AttendeesInfoIds { get; set; }
        public List<Guid>? AttendeesIds { get; set; }
        public List<string>? MetadataQueryIds { get; set; }
        public string? TypeCalendar { get; set; }
        public bool IsOwner { get; set; }
        /// <summary>
        /// UserId is not nullable, so it stays Guid.Empty unless it is assigned, as the
        /// permission-filtered listing does.
        /// </summary>
        public Guid UserId { get; set; }
        public bool? IsPublish { get; set; }
        public bool? IsListAll { get; set; }
        /// <summary>
        /// filter danh sách sự kiện đặt phòng liên quan đến user hay ko
        /// </summary>
        public bool? IsFilterRelatedUser { get; set; }
        public bool? IsFilterCreatedByUser { get; set; }
        public string? WorkflowStatus { get; set; }
        public string? WorkflowState { get; set; }
        public bool? IsGetOngoingAndUpcoming { get; set; } //Filter only get ongoing and upcoming meeting (not ended meeting)
    }

    public class CalendarFilterUsersModel
    {
        public List<Guid>? AttendeesInfoIds { get; set; }
        public List<Guid>? AttendeesIds { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool? IsPublish { get; set; }
    }
}

/*
 * Stores, queries and caches calendar events through an Entity Framework context, with every
 * operation scoped to one application id. Reads go through BuildQuery, which stacks optional
 * filters from a CalendarQueryModel onto an untracked query of undeleted rows; GetAllAsync pages
 * that query and ListAllAsync returns all of it. PatchAsync, SaveAsync and DeleteAsync first look
 * the event up through the cache-backed FindAsync, then save, then drop the event's cache key and
 * the prefix master key. SaveAsync derives recurrence bounds from the RRULE text with
 * GetEndRecurrenceDate before inserting or updating. HasScheduleConflictAsync reports whether
 * another live event at the same location overlaps in time.
 */
using Ical.Net;
using Ical.Net.DataTypes;
using Itenso.TimePeriod;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System.Linq.Expressions;
using System.Text.Json;
using static Ical.Net.CalendarComponents.CalendarEvent;

namespace GALREVAN.BaseCalendar.Business
{
    public class CalendarRepository : ICalendarRepository
    {
        /// <summary>
        /// Shared by the per-event key and the master key, so changing it changes every key that
        /// FindAsync reads and InvalidCache removes.
        /// </summary>
        private const string CachePrefix = "Calendar";
        private readonly CalendarDbContext _dataContext;
        private readonly ICacheService _cacheService;
        public CalendarRepository(CalendarDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        /// <summary>
        /// Returns untracked events of the application whose Id is in ids; unlike BuildQuery it has
        /// no IsDeleted filter, so soft-deleted events are returned too. An empty list yields an
        /// empty result.
        /// </summary>
        public virtual async Task<IEnumerable<CalendarEvent>> ListByIdsAsync(Guid applicationId, List<Guid> ids)
        {
            return await _dataContext.CalendarEvents.AsNoTracking().Where(e => e.ApplicationId == applicationId && ids.Contains(e.Id)).ToListAsync();
        }
        /// <summary>
        /// The defaults of page 1 and 20 rows are written into the caller's model itself, and the
        /// sort text is normalised by QueryUtils.FormatSortInput before it is compared below.
        /// </summary>
        public virtual async Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel)
        {
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            queryModel.Sort = QueryUtils.FormatSortInput(queryModel.Sort);
            var query = BuildQuery(applicationId, queryModel);
            var sortExpress = string.Empty;
            // No sort, or "-LastModifiedOnDate", both order by LastModifiedOnDate descending, newest
            // first; any other value is handed to GetPagedAsync as a sort expression.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
                query = query.OrderByDescending(x => x.LastModifiedOnDate);
            else
                sortExpress = queryModel.Sort;
            // Value is safe here because both properties were defaulted at the top of the method.
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, sortExpress);
        }
        /// <summary>
        /// Returns every row that BuildQuery matches, unpaged, with no ordering applied by this
        /// method.
        /// </summary>
        public virtual async Task<IList<CalendarEvent>> ListAllAsync(Guid applicationId, CalendarQueryModel queryModel)
        {
            queryModel.PageSize ??= 9999;
            return await BuildQuery(applicationId, queryModel).ToListAsync();
        }
        /// <summary>
        /// Partial update: a field is copied only when the model carries a non-default value
        /// (non-empty string, non-empty Guid, date other than DateTime.MinValue, non-null object),
        /// so a patch can never clear a field back to empty. IsPublish is the exception and is
        /// always copied, so a model left at false unpublishes the event.
        /// </summary>
        public virtual async Task<CalendarEvent> PatchAsync(Guid applicationId, Guid id, CalendarEvent model)
        {
            // FindAsync reads through the cache and returns null for missing, deleted or
            // other-application events, which all surface as the same exception.
            var eventEntity = await FindAsync(applicationId, id);
            if (eventEntity == null)
                throw new Exception("Calendar Not Found");
            if (model.ObjectId != Guid.Empty)
                eventEntity.ObjectId = model.ObjectId;
            if (!string.IsNullOrEmpty(model.ObjectName))
                eventEntity.ObjectName = model.ObjectName;
            if (!string.IsNullOrEmpty(model.ObjectInfo))
                eventEntity.ObjectInfo = model.ObjectInfo;
            if (!string.IsNullOrEmpty(model.Language))
                eventEntity.Language = model.Language;
            if (!string.IsNullOrEmpty(model.Title))
                eventEntity.Title = model.Title;
            if (!string.IsNullOrEmpty(model.Description))
                eventEntity.Description = model.Description;
            if (model.StartTime != DateTime.MinValue)
                eventEntity.StartTime = model.StartTime;
            if (model.EndTime != DateTime.MinValue)
                eventEntity.EndTime = model.EndTime;
            if (model.OwnerId != Guid.Empty)
                eventEntity.OwnerId = model.OwnerId;
            if (model.AttendeesInfoObj != null)
                eventEntity.AttendeesInfoObj = model.AttendeesInfoObj;
            if (model.AttendeesInfo != null)
                eventEntity.AttendeesInfo = model.AttendeesInfo;
            if (!string.IsNullOrEmpty(model.Guest))
                eventEntity.Guest = model.Guest;
            if (model.EventDetailObject is not null)
                eventEntity.EventDetailObject = model.EventDetailObject;
            if (!string.IsNullOrEmpty(model.RRULE))
                eventEntity.RRULE = model.RRULE;
            if (model.AttendeesList is not null)
                eventEntity.AttendeesList = model.AttendeesList;
            if (model.MetadataContent is not null)
                eventEntity.MetadataContent = model.MetadataContent;
            if (!string.IsNullOrEmpty(model.TypeCalendar))
                eventEntity.TypeCalendar = model.TypeCalendar;
            if (!string.IsNullOrEmpty(model.WorkflowState))
                eventEntity.WorkflowState = model.WorkflowState;
            if (!string.IsNullOrEmpty(model.WorkflowStatus))
                eventEntity.WorkflowStatus = model.WorkflowStatus;
            eventEntity.IsPublish = model.IsPublish;

            // The entity came from an untracked read, so Update attaches it and marks every column
            // modified, not just the ones changed above.
            _dataContext.CalendarEvents.Update(eventEntity);
            await _dataContext.SaveChangesAsync();
            // The cache is cleared after saving, so a read during the save cannot cache the old row
            // again.
            InvalidCache(id);
            return eventEntity;
        }
        /// <summary>
        /// Upsert: an event FindAsync cannot return (absent, soft-deleted or in another
        /// application) takes the insert branch; otherwise every listed field is overwritten from
        /// the input.
        /// </summary>
        public virtual async Task<CalendarEvent> SaveAsync(Guid applicationId, CalendarEvent calendarEvent)
        {
            var eventEntity = await FindAsync(applicationId, calendarEvent.Id);
            if (eventEntity == null)
            {
                // An empty Id gets a fresh Guid, so the returned object carries the generated key.
                if (calendarEvent.Id == Guid.Empty)
                    calendarEvent.Id = Guid.NewGuid();
                // StartRecurrence is set to StartTime before GetEndRecurrenceDate runs, so a
                // COUNT-based end is counted from the event's start; a rule with no frequency
                // throws there, before anything is added or saved.
                if (!string.IsNullOrEmpty(calendarEvent.RRULE))
                {
                    calendarEvent.StartRecurrence = calendarEvent.StartTime;
                    calendarEvent.EndRecurrence = GetEndRecurrenceDate(calendarEvent);
                }
                calendarEvent.IsDeleted = false;
                // Any history sent in is replaced by a single creation entry whose user is the
                // text form of CreatedByUserId.
                calendarEvent.EventHistoriesObject = new()
                {
                    new EventHistory
                    {
                        ModifiedDate = DateTime.Now,
                        ModifiedUser = calendarEvent.CreatedByUserId.ToString(),
                        Actions = $"The event \"{calendarEvent.Title}\" was created at {DateTime.Now}."
                    }
                };

                await _dataContext.CalendarEvents.AddAsync(calendarEvent);
            }
            else
            {
                if (!string.IsNullOrEmpty(calendarEvent.RRULE))
                {
                    calendarEvent.StartRecurrence = calendarEvent.StartTime;
                    calendarEvent.EndRecurrence = GetEndRecurrenceDate(calendarEvent);
                }

                // The row is read again untracked and overwritten field by field, so unlike
                // PatchAsync, null or empty input values do replace stored ones. Fields not copied
                // here, such as OwnerId, CreatedByUserId, MetadataContent and DeletedReason, keep
                // their stored values.
                var eventItem = await _dataContext.CalendarEvents.AsNoTracking()
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == calendarEvent.Id);
                if (eventItem == null)
                    throw new Exception("Calendar Not Found");

                eventItem.ObjectId = calendarEvent.ObjectId;
                eventItem.ObjectName = calendarEvent.ObjectName;
                eventItem.ObjectInfo = calendarEvent.ObjectInfo;
                eventItem.Attendees = calendarEvent.Attendees;
                eventItem.AttendeesList = calendarEvent.AttendeesList;
                eventItem.AttendeesInfo = calendarEvent.AttendeesInfo;
                eventItem.AttendeesInfoObj = calendarEvent.AttendeesInfoObj;
                eventItem.Description = calendarEvent.Description;
                eventItem.EndRecurrence = calendarEvent.EndRecurrence;
                eventItem.EndTime = calendarEvent.EndTime;
                eventItem.EventDetail = calendarEvent.EventDetail;
                eventItem.EventDetailObject = calendarEvent.EventDetailObject;
                eventItem.EventHistoriesObject = calendarEvent.EventHistoriesObject;
                eventItem.ICalString = calendarEvent.ICalString;
                eventItem.IsDeleted = calendarEvent.IsDeleted;
                eventItem.IsPublish = calendarEvent.IsPublish;
                eventItem.Language = calendarEvent.Language;
                eventItem.Location = calendarEvent.Location;
                eventItem.Guest = calendarEvent.Guest;
                // Stamped with local time on every update; this column is the default newest-first
                // sort key in GetAllAsync.
                eventItem.LastModifiedOnDate = DateTime.Now;
                eventItem.RRULE = calendarEvent.RRULE;
                eventItem.StartRecurrence = calendarEvent.StartRecurrence;
                eventItem.StartTime = calendarEvent.StartTime;
                eventItem.Title = calendarEvent.Title;
                eventItem.WorkflowState = calendarEvent.WorkflowState;
                eventItem.WorkflowStatus = calendarEvent.WorkflowStatus;
                // Taken from the input event, not from the applicationId argument, so an update
                // can move the row to another application.
                eventItem.ApplicationId = calendarEvent.ApplicationId;
                eventItem.TypeCalendar = calendarEvent.TypeCalendar;
                eventItem.MetadataContentObjs = calendarEvent.MetadataContentObjs;
                _dataContext.CalendarEvents.Update(eventItem);
            }
            await _dataContext.SaveChangesAsync();
            InvalidCache(calendarEvent.Id);
            // Returns the input object rather than eventItem, so on update the caller does not see
            // the LastModifiedOnDate set above.
            return calendarEvent;
        }
        /// <summary>
        /// Soft delete: the row stays but is flagged with a reason, after which FindAsync returns
        /// null for it and BuildQuery excludes it, so deleting twice throws Calendar Not Found.
        /// </summary>
        public virtual async Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason)
        {
            var eventEntity = await FindAsync(applicationId, id);
            if (eventEntity == null)
                throw new Exception("Calendar Not Found");
            eventEntity.IsDeleted = true;
            eventEntity.DeletedReason = deleteReason;
            _dataContext.CalendarEvents.Update(eventEntity);
            await _dataContext.SaveChangesAsync();
            InvalidCache(id);
            return eventEntity;
        }
        /// <summary>
        /// Builds but does not run the query; each filter present on the model is ANDed onto a base
        /// that keeps only this application's undeleted rows.
        /// </summary>
        private IQueryable<CalendarEvent> BuildQuery(Guid applicationId, CalendarQueryModel queryModel)
        {
            // The user-related filters below run only when this text is non-empty.
            string userId = queryModel.UserId.ToString();
            var query = _dataContext.CalendarEvents.AsNoTracking().Where(x => x.ApplicationId == applicationId && x.IsDeleted == false);
            if (queryModel.Id.HasValue)
                query = query.Where(x => x.Id == queryModel.Id);

            // One Where per id, so an event must contain every metadata id, not just one of them.
            if (queryModel.MetadataQueryIds != null && queryModel.MetadataQueryIds.Any())
            {
                foreach (var id in queryModel.MetadataQueryIds)
                {
                    query = query.Where(x => x.MetadataContent.Contains(id));
                }
            }

            // Published events pass for everyone; unpublished ones pass only when the user id
            // appears as text inside Attendees or AttendeesInfo.
            if (queryModel.IsFilterRelatedUser.GetValueOrDefault() && !string.IsNullOrEmpty(userId))
            {
                query = query.Where(q => q.IsPublish == true
                || q.IsPublish == false && ((q.Attendees != null && q.Attendees.Contains(userId))
                || (q.AttendeesInfo != null && q.AttendeesInfo.Contains(userId))));
            }

            // Approved events pass for everyone; events in any other status pass only for the user
            // who created them.
            if (queryModel.IsFilterCreatedByUser.GetValueOrDefault() && !string.IsNullOrEmpty(userId))
            {
                query = query.Where(x => x.WorkflowStatus == EventStatusEnum.Approved
                    || (x.WorkflowStatus != EventStatusEnum.Approved && x.CreatedByUserId == queryModel.UserId));
            }

            // Both bounds are checked against each event's start and end, so only events lying
            // wholly inside the window pass: with a window start of 10:00, an event from 9:00 to
            // 11:00 is excluded.
            if (queryModel.StartTime.HasValue)
                query = query.Where(x => x.StartTime >= queryModel.StartTime && x.EndTime >= queryModel.StartTime);
            if (queryModel.EndTime.HasValue)
                query = query.Where(x => x.StartTime <= queryModel.EndTime && x.EndTime <= queryModel.EndTime);
            // Matches events the attendee owns or whose Attendees text contains the attendee id.
            if (queryModel.AttendeeId != null)
                query = query.Where(x => x.OwnerId == (queryModel.AttendeeId) || x.Attendees.Contains(queryModel.AttendeeId.Value.ToString()));
            if (queryModel.OwnerId != null)
                query = query.Where(x => x.OwnerId.Equals(queryModel.OwnerId));
            // Passes events owned by any listed user or whose AttendeesList shares at least one
            // element with the ids as strings.
            if (queryModel.OwnerIds != null && queryModel.OwnerIds.Any())
            {
                var listOfUserString = queryModel.OwnerIds.Select(x => x.ToString());
                query = query.Where(x => queryModel.OwnerIds.Contains(x.OwnerId.Value) || x.AttendeesList.Intersect(listOfUserString).Any());
            }
            if (!string.IsNullOrEmpty(queryModel.Title))
                query = query.Where(x => x.Title.Contains(queryModel.Title));
            if (!string.IsNullOrEmpty(queryModel.Location))
                query = query.Where(x => x.Location.Contains(queryModel.Location));
            if (!string.IsNullOrEmpty(queryModel.Attendees))
                query = query.Where(x => x.Attendees.Contains(queryModel.Attendees));
            if (!string.IsNullOrEmpty(queryModel.WorkflowState))
                query = query.Where(x => x.WorkflowState == queryModel.WorkflowState);
            if (!string.IsNullOrEmpty(queryModel.WorkflowStatus))
                query = query.Where(x => x.WorkflowStatus == queryModel.WorkflowStatus);
            if (queryModel.ListId != null && queryModel.ListId.Any())
                query = query.Where(x => queryModel.ListId.Contains(x.Id));
            if (!string.IsNullOrEmpty(queryModel.FullTextSearch))
            {
                var fullTextSearch = queryModel.FullTextSearch;
                query = query.Where(q => q.Title.Contains(fullTextSearch) || q.Location.Contains(fullTextSearch) || q.Attendees.Contains(fullTextSearch));
            }
            // Each term adds its own Where, so every term must appear in the title, unlike
            // FullTextSearch, which matches one phrase against any of three fields.
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var item in queryModel.ListTextSearch)
                {
                    query = query.Where(x => x.Title.Contains(item));
                }
            }

            // The per-type predicates are ORed with LinqKit's Or, so an event passes when its
            // EventDetail contains any listed type; Aggregate is safe because the Any guard rules
            // out an empty list.
            if (queryModel.EventTypes != null && queryModel.EventTypes.Any())
            {
                var filters = queryModel.EventTypes.Select(type => (Expression<Func<CalendarEvent, bool>>)(x => x.EventDetail.Contains(type))).ToList();
                var combinedFilter = filters.Aggregate((current, next) => current.Or(next));
                query = query.Where(combinedFilter);
            }

            // Both id lists feed one OR group, so an event passes when any single id appears in
            // its matching field, AttendeesInfo for the first list and Attendees for the second.
            if ((queryModel.AttendeesInfoIds != null && queryModel.AttendeesInfoIds.Any()) || (queryModel.AttendeesIds != null && queryModel.AttendeesIds.Any()))
            {
                var filters = new List<Expression<Func<CalendarEvent, bool>>>();

                if (queryModel.AttendeesInfoIds != null && queryModel.AttendeesInfoIds.Any())
                {
                    filters.AddRange(queryModel.AttendeesInfoIds.Select(type => (Expression<Func<CalendarEvent, bool>>)(x => x.AttendeesInfo.Contains(type.ToString()))));
                }

                if (queryModel.AttendeesIds != null && queryModel.AttendeesIds.Any())
                {
                    filters.AddRange(queryModel.AttendeesIds.Select(id => (Expression<Func<CalendarEvent, bool>>)(x => x.Attendees.Contains(id.ToString()))));
                }

                var combinedFilter = filters.Aggregate((current, next) => current.Or(next));
                query = query.Where(combinedFilter);
            }
            // Show Only Event belongs to owner (not include xác nhận sẽ tham gia)
            if (queryModel.IsOwner)
                query = query.Where(x => !x.EventDetail.Contains(EventStatusEnum.Initialized)
                || (x.EventDetail.Contains(EventStatusEnum.Initialized) && x.CreatedByUserId == queryModel.UserId));

            if (!string.IsNullOrEmpty(queryModel.TypeCalendar))
                query = query.Where(x => x.TypeCalendar == queryModel.TypeCalendar);
            if (queryModel.IsPublish.HasValue)
                query = query.Where(x => x.IsPublish == queryModel.IsPublish);

            // Cuts at midnight of today in local time, so events that already ended earlier today
            // still count as ongoing.
            if (queryModel.IsGetOngoingAndUpcoming.GetValueOrDefault())
            {
                var today = DateTime.Now.Date;
                query = query.Where(x => x.EndTime >= today);
            }
            return query;
        }
        /// <summary>
        /// Drops the event's own key and the master key; every write path calls this only after
        /// SaveChangesAsync has succeeded.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }
        /// <summary>
        /// Produces keys of the form Calendar-{id}; the key holds no application id, which
        /// FindAsync makes up for by rechecking ApplicationId on the cached row.
        /// </summary>
        private string BuildCacheKey(Guid eventId)
        {
            return $"{CachePrefix}-{eventId}";
        }
        private string BuildCacheMasterKey()
        {
            return $"{CachePrefix}*";
        }
        /// <summary>
        /// Works out when a recurring event stops, from its RRULE text. An UNTIL value wins;
        /// otherwise COUNT is turned into an end by adding Count times Interval frequency units to
        /// StartRecurrence, so COUNT=3 with FREQ=WEEKLY gives start plus 21 days. With neither, the
        /// series is open-ended and DateTime.MaxValue is returned.
        /// </summary>
        private DateTime GetEndRecurrenceDate(CalendarEvent calendarEvent)
        {
            DateTime endRecurrence = DateTime.MinValue;
            var start = calendarEvent.StartTime;
            var end = calendarEvent.EndTime;
            var rule = new RecurrencePattern(calendarEvent.RRULE);
            var calendar = new Ical.Net.CalendarComponents.CalendarEvent
            {
                Start = new CalDateTime(start),
                End = new CalDateTime(end),
                RecurrenceRules = new List<RecurrencePattern> { rule }
            };
            // A rule that parses with no frequency is rejected here, which in SaveAsync aborts the
            // whole save.
            if (calendar.RecurrenceRules.FirstOrDefault().Frequency.ToString() == "None")
                throw new ArgumentException("CustomRecurrenceIsIncorrect.");
            // The list holds just the one rule built above, so Max returns that rule.
            var finalRule = calendar.RecurrenceRules.Max();

            if (finalRule.Until != null)
                endRecurrence = finalRule.Until.Value;
            else if (finalRule.Count > 0)
            {
                // Writes into the caller's event; SaveAsync has already set this value, so this
                // line only matters for other callers.
                if (!calendarEvent.StartRecurrence.HasValue)
                    calendarEvent.StartRecurrence = start;
                // Example: FREQ=DAILY;INTERVAL=2;COUNT=5 from 1 March gives 1 March plus 10 days,
                // 11 March. A frequency not listed here leaves endRecurrence at DateTime.MinValue.
                if (finalRule.Frequency == FrequencyType.Minutely)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddMinutes(finalRule.Count.Value * finalRule.Interval);
                else if (finalRule.Frequency == FrequencyType.Hourly)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddHours(finalRule.Count.Value * finalRule.Interval);
                else if (finalRule.Frequency == FrequencyType.Daily)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddDays(finalRule.Count.Value * finalRule.Interval);
                else if (finalRule.Frequency == FrequencyType.Weekly)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddDays(finalRule.Count.Value * finalRule.Interval * 7);
                else if (finalRule.Frequency == FrequencyType.Monthly)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddMonths(finalRule.Count.Value * finalRule.Interval);
                else if (finalRule.Frequency == FrequencyType.Yearly)
                    endRecurrence = calendarEvent.StartRecurrence.Value.AddYears(finalRule.Count.Value * finalRule.Interval);
            }
            else
                endRecurrence = DateTime.MaxValue;
            return endRecurrence;
        }
        /// <summary>
        /// The cache is keyed by id alone, so the ApplicationId check below keeps a row cached for
        /// one application from being returned to another; deleted and missing rows give null.
        /// </summary>
        public virtual async Task<CalendarEvent> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var eventEntity = await _cacheService.GetOrCreate(cacheKey, async () => await _dataContext.CalendarEvents.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id && x.IsDeleted == false));
            return eventEntity != null && eventEntity.ApplicationId == applicationId ? eventEntity : null;
        }
        /// <summary>
        /// Returns false without querying when there is no event or no location, and also when
        /// isCheckCaseApprove is false and the event's own status differs from
        /// workflowStatusFilter.
        /// </summary>
        public virtual async Task<bool> HasScheduleConflictAsync(CalendarEvent calendarEvent,bool isCheckCaseApprove = true, string workflowStatusFilter = null)
        {
            if (calendarEvent == null || string.IsNullOrWhiteSpace(calendarEvent.Location))
            {
                return false;
            }
            if (!isCheckCaseApprove && calendarEvent.WorkflowStatus != workflowStatusFilter)
            {
                return false;
            }
            // Overlap uses half-open ranges, so back-to-back events from 9:00 to 10:00 and 10:00
            // to 11:00 do not conflict. The event itself is excluded by Id, and a null IsActive
            // counts as active. Only the incoming location is trimmed; stored locations are
            // compared as they are.
            var query = _dataContext.CalendarEvents
                                    .AsNoTracking()
                                    .Where(x => x.ApplicationId == calendarEvent.ApplicationId &&
                                                x.Location == calendarEvent.Location.Trim() &&
                                                x.IsDeleted == false &&
                                                (x.IsActive==null || x.IsActive==true)&&
                                                x.Id != calendarEvent.Id &&
                                                calendarEvent.StartTime < x.EndTime &&
                                                x.StartTime < calendarEvent.EndTime);
            // A blank filter leaves the status unrestricted, so events in any workflow status can
            // conflict.
            if (!string.IsNullOrWhiteSpace(workflowStatusFilter))
            {
                query = query.Where(x => x.WorkflowStatus == workflowStatusFilter);
            }

            // Only existence matters, so the first match is enough to report a conflict.
            var conflictingEvent = await query.FirstOrDefaultAsync();

            return conflictingEvent != null;
        }
    }
}

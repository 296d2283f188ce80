/*
 * Reads, writes and deletes calendar events through the repository, and after every save, patch or
 * delete in the actor-taking methods it runs the registered interceptors with the result. Most
 * list methods only fill a CalendarQueryModel and pass it to the repository's ListAllAsync. The
 * busy check and the time suggestion call ListByAppAndTime first. That method expands recurring
 * events into one copy per occurrence inside the window. GetListOfFreeTime then subtracts the
 * events from the window. The injected interceptor sequences are shared by every write method.
 */
using Itenso.TimePeriod;
using Microsoft.Extensions.Configuration;
using GALREVAN.BaseCalendar.Business.Model;
using GALREVAN.BaseCalendar.Business.Intercepter;
using GALREVAN.BaseCalendar.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Linq.Expressions;
using GALREVAN.Framework.Business;
using Ical.Net;
using Ical.Net.DataTypes;

namespace GALREVAN.BaseCalendar.Business
{
    public class CalendarService : ICalendarService
    {
        private const string CachePrefix = "Calendar";
        private readonly ICalendarRepository _calendarRepository;
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Interceptors run one after another in the order this sequence yields them. Each one is
        /// awaited before the next starts.
        /// </summary>
        private readonly IEnumerable<ICalendarAfterSavedInterceptor> _calendarAfterSavedInterceptors;
        private readonly IEnumerable<ICalendarAfterDeleteInterceptors> _calendarAfterDeleteInterceptors;

        public CalendarService(ICalendarRepository calendarRepository,
            IEnumerable<ICalendarAfterDeleteInterceptors> calendarAfterDeleteInterceptors,
            IEnumerable<ICalendarAfterSavedInterceptor> calendarAfterSavedInterceptors,
            ICacheService cacheService)
        {
            _calendarRepository = calendarRepository;
            _cacheService = cacheService;
            _calendarAfterSavedInterceptors = calendarAfterSavedInterceptors;
            _calendarAfterDeleteInterceptors = calendarAfterDeleteInterceptors;
        }

        public virtual async Task<CalendarEvent?> FindAsync(Guid applicationId, Guid id)
        {
            return await _calendarRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<IList<CalendarEvent>> ListByAttendeeMonthAsync(Guid applicationId, Guid attendeeId, int year, int month)
        {
            // Month bounds run from the first day at midnight to the last millisecond of the
            // month. For month 2 of a leap year that is day 1 00:00:00.000 through day 29
            // 23:59:59.999. A month outside 1..12 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            var startTime = new DateTime(year, month, 1);
            var endTime = startTime.AddMonths(1).AddMilliseconds(-1);

            var queryModel = new CalendarQueryModel
            {
                AttendeeId = attendeeId,
                StartTime = startTime,
                EndTime = endTime
            };
            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }


        public virtual async Task<IList<CalendarEvent>> ListByAttendeeDayAsync(Guid applicationId, Guid attendeeId, int year, int month, int day)
        {
            // The day window ends one millisecond before the next midnight, so the end stays
            // inside the same day. A day that does not exist in the month throws before the
            // repository is reached.
            var startTime = new DateTime(year, month, day);
            var endTime = startTime.AddDays(1).AddMilliseconds(-1);

            var queryModel = new CalendarQueryModel
            {
                AttendeeId = attendeeId,
                StartTime = startTime,
                EndTime = endTime
            };
            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }



        public virtual async Task<IList<CalendarEvent>> ListByAttendeeAsync(Guid applicationId, Guid attendeeId, DateTime start, DateTime end)
        {
            var queryModel = new CalendarQueryModel
            {
                AttendeeId = attendeeId,
                StartTime = start,
                EndTime = end
            };
            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// ownerId may be null and is passed into the query as is.
        /// </summary>
        public virtual async Task<IList<CalendarEvent>> ListByOwnerDaysAsync(Guid applicationId, Guid? ownerId, DateTime start, DateTime end)
        {
            var queryModel = new CalendarQueryModel
            {
                OwnerId = ownerId,
                StartTime = start,
                EndTime = end
            };

            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        public virtual async Task<IList<CalendarEvent>> ListByOwnerMonthAsync(Guid applicationId, Guid? ownerId, int year, int month)
        {
            var startTime = new DateTime(year, month, 1);
            var endTime = startTime.AddMonths(1).AddMilliseconds(-1);

            var queryModel = new CalendarQueryModel
            {
                OwnerId = ownerId,
                StartTime = startTime,
                EndTime = endTime
            };

            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        public virtual async Task<CalendarEvent> SaveAsync(Guid applicationId, CalendarEvent calendarEvent, RequestUser actor)
        {
            // The stored state is read before the write so interceptors can compare old and new.
            // For an event that is not stored yet, oldExist comes back null.
            var oldExist = await _calendarRepository.FindAsync(applicationId, calendarEvent.Id);

            var res = await _calendarRepository.SaveAsync(applicationId, calendarEvent);

            // If an interceptor throws, the later ones are skipped and the exception reaches the
            // caller, even though the save has already happened.
            if (_calendarAfterSavedInterceptors != null)
            {
                foreach (var intercept in _calendarAfterSavedInterceptors)
                {
                    await intercept.Intercept(applicationId, oldExist, res, actor);
                }
            }

            return res;
        }

        public virtual async Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason, RequestUser actor)
        {
            // The repository deletes first, and the event it returns is what each interceptor
            // receives.
            var res = await _calendarRepository.DeleteAsync(applicationId, id, deleteReason);

            if (_calendarAfterDeleteInterceptors != null)
            {
                foreach (var intercept in _calendarAfterDeleteInterceptors)
                {
                    await intercept.Intercept(applicationId, res, actor);
                }
            }

            return res;
        }

        /// <summary>
        /// Each id is deleted and its interceptors finish before the next id is processed. A
        /// failure partway leaves the earlier ids deleted and returns no list. The returned list is
        /// never null.
        /// </summary>
        public virtual async Task<List<CalendarEvent>?> DeleteManyAsync(Guid applicationId, List<Guid> ids, string deleteReason, RequestUser actor)
        {
            var deletedEvents = new List<CalendarEvent>();

            foreach (var id in ids)
            {
                var res = await _calendarRepository.DeleteAsync(applicationId, id, deleteReason);
                deletedEvents.Add(res);

                if (_calendarAfterDeleteInterceptors != null)
                {
                    foreach (var intercept in _calendarAfterDeleteInterceptors)
                    {
                        await intercept.Intercept(applicationId, res, actor);
                    }
                }
            }
            return deletedEvents;
        }

        public virtual async Task<CalendarEvent?> PatchAsync(Guid applicationId, Guid id, CalendarEvent calendarEvent, RequestUser actor)
        {
            // The old state is looked up by the id argument, the event the patch changes.
            var oldExist = await _calendarRepository.FindAsync(applicationId, id);

            var res = await _calendarRepository.PatchAsync(applicationId, id, calendarEvent);

            if (_calendarAfterSavedInterceptors != null)
            {
                foreach (var intercept in _calendarAfterSavedInterceptors)
                {
                    await intercept.Intercept(applicationId, oldExist, res, actor);
                }
            }

            return res;
        }

        public virtual async Task<List<CalendarEvent>?> PatchManyAsync(Guid applicationId, List<CalendarEvent> calendarEvents, RequestUser actor)
        {
            var updatedEvents = new List<CalendarEvent>();

            foreach (var calendarEvent in calendarEvents)
            {
                // Old state and the patch target are both keyed by each event's own Id. Per event,
                // the same read, patch and intercept order as PatchAsync applies.
                var oldExist = await _calendarRepository.FindAsync(applicationId, calendarEvent.Id);

                var res = await _calendarRepository.PatchAsync(applicationId, calendarEvent.Id, calendarEvent);
                updatedEvents.Add(res);

                if (_calendarAfterSavedInterceptors != null)
                {
                    foreach (var intercept in _calendarAfterSavedInterceptors)
                    {
                        await intercept.Intercept(applicationId, oldExist, res, actor);
                    }
                }
            }

            return updatedEvents;
        }

        public virtual async Task<IList<CalendarEvent>> ListByListOfUserAsync(Guid applicationId, List<Guid> listOfUser, DateTime start, DateTime end)
        {
            var queryModel = new CalendarQueryModel
            {
                OwnerIds = listOfUser,
                StartTime = start,
                EndTime = end
            };
            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Uses the expanded event list, so one occurrence of a recurring event inside the window
        /// is enough to mark a user busy. The event with eventId is ignored, so an event being
        /// rescheduled does not clash with itself.
        /// </summary>
        public virtual async Task<IList<Guid>?> ListBusyByListOfUserAsync(Guid applicationId, Guid eventId, List<Guid> dataUsers, DateTime start, DateTime end)
        {
            var allEvents = await ListByAppAndTime(applicationId, start, end);
            var listBusy = new List<Guid>();
            foreach (var uid in dataUsers)
            {
                // A user counts as busy when they own the event or when Attendees contains
                // uid.ToString(), the lowercase hyphenated form of the Guid.
                var firstEvent = allEvents.FirstOrDefault(x => x.Id != eventId && (x.OwnerId == uid || (x.Attendees != null && x.Attendees.Contains(uid.ToString()))));
                if (firstEvent != null)
                {
                    listBusy.Add(uid);
                }
            }
            return listBusy;
        }

        public virtual async Task<IList<DateTime>?> SuggestionTimeByListOfUsersAsync(Guid applicationId, List<Guid> dataUsers, DateTime start, DateTime end)
        {
            //Get event
            var allEvents = await ListByAppAndTime(applicationId, start, end);
            //Get events join with users
            var listOfUserString = dataUsers.Select(x => x.ToString());
            // The prefilter keeps only events that involve at least one of the users, either as
            // owner or through AttendeesList. This narrows the list before the per-user pass.
            var filterEvents = allEvents.Where(x => (x.OwnerId.HasValue && dataUsers.Contains(x.OwnerId.Value)) || (x.AttendeesList != null && x.AttendeesList.Intersect(listOfUserString).Any())).ToList();
            var listFree = new List<DateTime>();
            foreach (var uid in dataUsers)
            {
                // The per-user pass matches on Attendees, while the prefilter used AttendeesList.
                var events = filterEvents.Where(x => x.OwnerId == uid || (x.Attendees != null && x.Attendees.Contains(uid.ToString()))).ToList();
                var eventFree = GetListOfFreeTime(events, start, end);
                foreach (var rTime in eventFree)
                {
                    // Free start times from all users are merged without duplicates, in the order
                    // they are first met. So a time is returned when it is free for at least one
                    // user, not for all of them.
                    if (!listFree.Any(x => x == rTime))
                    {
                        listFree.Add(rTime);
                    }
                }
            }
            return listFree;
        }

        public virtual async Task<IList<CalendarEvent>> ListByFilterAsync(Guid applicationId, string? title, string? location, string? attendees)
        {
            var queryModel = new CalendarQueryModel
            {
                Title = title,
                Location = location,
                Attendees = attendees
            };

            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Returns single events first, then one copy per occurrence of each recurring event. The
        /// recurring source rows themselves are not in the result.
        /// </summary>
        public virtual async Task<IList<CalendarEvent>?> ListByAppAndTime(Guid applicationId, DateTime start, DateTime end)
        {
            var queryModel = new CalendarQueryModel
            {
                StartTime = start,
                EndTime = end
            };

            var allEvents = await _calendarRepository.ListAllAsync(applicationId, queryModel);
            //Get event single
            var listOfSingle = allEvents.Where(x => string.IsNullOrEmpty(x.RRULE)).ToList();
            var listOfRecurrence = new List<CalendarEvent>();
            foreach (var recurringEvent in allEvents.Where(x => !string.IsNullOrEmpty(x.RRULE)))
            {
                // The event is serialized once and then deserialized once per occurrence. Each
                // copy is a separate object, so setting its times does not touch the other copies.
                // For a weekly rule and a two-week window, this yields two copies with the same Id
                // and RRULE.
                var eventString = JsonSerializer.Serialize(recurringEvent);
                var eventRecs = GetOccurrenceCalendar(recurringEvent, start, end);
                foreach (var eventRec in eventRecs)
                {
                    var newEvent = JsonSerializer.Deserialize<CalendarEvent>(eventString);
                    // Only StartTime and EndTime differ between copies, taken from the
                    // occurrence's period.
                    newEvent!.StartTime = eventRec.Period.StartTime.Value;
                    newEvent.EndTime = eventRec.Period.EffectiveEndTime.Value;
                    listOfRecurrence.Add(newEvent);
                }
            }
            listOfSingle.AddRange(listOfRecurrence);
            return listOfSingle;
        }

        /// <summary>
        /// Wraps the stored start, end and RRULE text in a one-event Ical.Net calendar so the
        /// library can evaluate the rule. RRULE must be text the RecurrencePattern constructor can
        /// parse.
        /// </summary>
        private HashSet<Occurrence> GetOccurrenceCalendar(CalendarEvent calEvent, DateTime searchStart, DateTime searchEnd)
        {
            var start = calEvent.StartTime;
            var end = calEvent.EndTime;
            var rr = new RecurrencePattern(calEvent.RRULE);
            var e = new Ical.Net.CalendarComponents.CalendarEvent
            {
                Start = new CalDateTime(start),
                End = new CalDateTime(end),
                RecurrenceRules = new List<RecurrencePattern>() { rr },
            };
            var cal = new Ical.Net.Calendar();
            cal.Events.Add(e);
            // Occurrences are read from searchStart and cut off at searchEnd. The cut-off is what
            // stops a rule with no end from being enumerated forever. The HashSet drops repeated
            // occurrences.
            return cal.GetOccurrences(new CalDateTime(searchStart)).TakeWhileBefore(new CalDateTime(searchEnd)).ToHashSet();
        }

        /// <summary>
        /// The result is where free stretches start, not how long they last.
        /// </summary>
        private List<DateTime> GetListOfFreeTime(List<CalendarEvent> listEvent, DateTime start, DateTime end)
        {
            var allPeriodFilter = new CalendarPeriodCollectorFilter();
            // An hour range of 0 to 24 lets every hour of the day be collected, so only the
            // excluded event blocks reduce the free time.
            allPeriodFilter.CollectingHours.Add(new HourRange(0, 24));

            var calendar = new CalendarTimeRange(start, end);
            var listFree = new List<DateTime>();
            foreach (var ievent in listEvent)
            {
                // Each event becomes an excluded block from its StartTime to its EndTime.
                // Overlapping events simply exclude the same time twice.
                allPeriodFilter.ExcludePeriods.Add(new TimeBlock(ievent.StartTime, ievent.EndTime));
            }
            var allPeriod = new CalendarPeriodCollector(allPeriodFilter, calendar);
            allPeriod.CollectHours();
            foreach (ITimePeriod period in allPeriod.Periods)
            {
                // Only the start of each free period the collector yields is kept.
                listFree.Add(period.Start);
            }
            return listFree;
        }

        public async Task<IEnumerable<CalendarEvent>> ListByIdsAsync(Guid applicationId, List<Guid> ids)
        {
            return await _calendarRepository.ListByIdsAsync(applicationId, ids);
        }


        public async Task<Pagination<CalendarEvent>> GetAllAsync(Guid applicationId, CalendarQueryModel queryModel)
        {
            return await _calendarRepository.GetAllAsync(applicationId, queryModel);
        }

        public async Task<Pagination<CalendarEvent>> GetAllCalendarEventsPermissionAsync(Guid applicationId, RequestUser user, CalendarQueryModel queryModel)
        {
            // A user holding either of the two right codes sees all events. Anyone else gets the
            // query narrowed to events related to them.
            var hasPermission = user.ListRights.Contains(CalendarPermissionEnum.AdminRole)
                || user.ListRights.Contains(CalendarPermissionEnum.SuperVisorRole);

            // The caller's query model is changed in place: this flag, PageSize and UserId are
            // overwritten before the repository call.
            queryModel.IsFilterRelatedUser = !hasPermission;
            // Any page size the caller asked for is replaced by 9999.
            queryModel.PageSize = 9999;
            queryModel.UserId = user.UserId;
            return await _calendarRepository.GetAllAsync(applicationId, queryModel);
        }


        public async Task<IList<CalendarEvent>> GetListEventByTypeAndStatus(Guid applicationId, CalendarQueryModel queryModel)
        {
            return await _calendarRepository.ListAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// This overload deletes without running any after-delete interceptors, unlike the overload
        /// that takes an actor.
        /// </summary>
        public async Task<CalendarEvent> DeleteAsync(Guid applicationId, Guid id, string deleteReason)
        {
            return await _calendarRepository.DeleteAsync(applicationId, id, deleteReason);
        }

        /// <summary>
        /// Kiem tra lich co bi xung dot hay ko khi gui xet duyet, lap lai
        /// </summary>
        /// <param name="calendarEvent"></param>
        /// <returns></returns>
        public async Task<bool> HasScheduleConflictAsync(CalendarEvent calendarEvent, bool isCheckCaseApprove = true, string workflowStatusFilter = null)
        {
            // isCheckCaseApprove and workflowStatusFilter are forwarded unchanged, so the defaults
            // true and null apply when the caller leaves them out.
            return await _calendarRepository.HasScheduleConflictAsync(calendarEvent, isCheckCaseApprove, workflowStatusFilter);
        }
    }
}

// Stand-in for the Itenso.TimePeriod library, which no registry here serves: only the types and
// members that CalendarService.GetListOfFreeTime calls, written from that caller.
namespace Itenso.TimePeriod
{
    public interface ITimePeriod
    {
        DateTime Start { get; }
        DateTime End { get; }
    }

    public class TimeBlock : ITimePeriod
    {
        public TimeBlock(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }
        public DateTime Start { get; }
        public DateTime End { get; }
    }

    public class CalendarTimeRange : TimeBlock
    {
        public CalendarTimeRange(DateTime start, DateTime end) : base(start, end) { }
    }

    /// <summary>
    /// Hours of the day from StartHour up to EndHour (24 is the end of the day).
    /// </summary>
    public class HourRange
    {
        public HourRange(int startHour, int endHour)
        {
            StartHour = startHour;
            EndHour = endHour;
        }
        public int StartHour { get; }
        public int EndHour { get; }
    }

    public class CalendarPeriodCollectorFilter
    {
        public List<HourRange> CollectingHours { get; } = new();
        public List<ITimePeriod> ExcludePeriods { get; } = new();
    }

    public class CalendarPeriodCollector
    {
        private readonly CalendarPeriodCollectorFilter _filter;
        private readonly ITimePeriod _range;

        public CalendarPeriodCollector(CalendarPeriodCollectorFilter filter, ITimePeriod range)
        {
            _filter = filter;
            _range = range;
        }

        public List<ITimePeriod> Periods { get; } = new();

        /// <summary>
        /// Collects every whole hour inside the range that lies within a collecting hour range and
        /// overlaps no excluded period.
        /// </summary>
        public void CollectHours()
        {
            Periods.Clear();
            var hour = _range.Start.Date.AddHours(Math.Ceiling((_range.Start - _range.Start.Date).TotalHours));
            for (; hour.AddHours(1) <= _range.End; hour = hour.AddHours(1))
            {
                var end = hour.AddHours(1);
                if (_filter.CollectingHours.Any(r => hour.Hour >= r.StartHour && hour.Hour < r.EndHour)
                    && !_filter.ExcludePeriods.Any(p => p.Start < end && hour < p.End))
                    Periods.Add(new TimeBlock(hour, end));
            }
        }
    }
}

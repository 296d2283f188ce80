/*
 * Holds the database connection string, which the example and the tests supply under the
 * CalendarDBSettings:ConnectionString key.
 */
namespace GALREVAN.BaseCalendar.DB.Configs
{
    public class CalendarDBSettings
    {
        public string? ConnectionString { get; set; }
    }
}

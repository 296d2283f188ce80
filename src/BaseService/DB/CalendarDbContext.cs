/*
 * EF Core context with the single CalendarEvents set; the database it uses comes wholly from the
 * options registered for it, which is SQLite in the example and the tests.
 */
using GALREVAN.BaseCalendar.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.DB
{
    public class CalendarDbContext : DbContext
    {
        public CalendarDbContext(DbContextOptions<CalendarDbContext> options) : base(options)
        {
        }

        public DbSet<CalendarEvent> CalendarEvents { get; set; }
    }
}

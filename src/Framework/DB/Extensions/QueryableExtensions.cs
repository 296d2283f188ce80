using GALREVAN.Framework.Business;
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Counts the rows, orders them by the sort text when it is given (comma-separated fields,
        /// a leading "-" for descending), else keeps the query's own order, and takes one page.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int page, int pageSize, string sort)
        {
            var total = await query.CountAsync();
            if (!string.IsNullOrWhiteSpace(sort))
            {
                var ordering = string.Join(", ", sort.Split(',').Select(field => field.Trim()).Select(field =>
                    field.StartsWith('-') ? field[1..] + " desc" : field.TrimStart('+')));
                query = query.OrderBy(ordering);
            }
            var content = await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T> { Content = content, CurrentPage = page, PageSize = pageSize, TotalRecords = total };
        }
    }
}

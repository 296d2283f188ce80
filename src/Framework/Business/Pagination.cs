/*
 * One page of a query: Content holds that page, while TotalRecords counts the whole query.
 */
namespace GALREVAN.Framework.Business
{
    public class Pagination<T>
    {
        public List<T> Content { get; set; } = new();
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
    }
}

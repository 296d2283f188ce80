namespace GALREVAN.Framework.Common
{
    public class PaginationRequest
    {
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public string? Sort { get; set; }
        public string? FullTextSearch { get; set; }
        public List<Guid>? ListId { get; set; }
        public List<string>? ListTextSearch { get; set; }
    }

    public static class QueryUtils
    {
        /// <summary>
        /// Trims the sort text and upper-cases the first letter of each comma-separated field,
        /// after an optional "+" or "-": "-lastModifiedOnDate" gives "-LastModifiedOnDate".
        /// </summary>
        public static string? FormatSortInput(string? sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
                return sort;
            return string.Join(",", sort.Split(',').Select(field =>
            {
                field = field.Trim();
                var sign = field.StartsWith('+') || field.StartsWith('-') ? field[..1] : string.Empty;
                var name = field[sign.Length..].Trim();
                return name.Length == 0 ? field : sign + char.ToUpperInvariant(name[0]) + name[1..];
            }));
        }
    }
}

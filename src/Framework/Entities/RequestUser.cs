/*
 * The acting user: an id plus rights names, empty by default.
 */
namespace GALREVAN.Framework.Entities
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public List<string> ListRights { get; set; } = new();
    }
}

/*
 * Plain data holder for one contact's identifiers, display name and image string.
 */
namespace BelvoTor
{
    public class MetaBusinessContact
    {
        public string Id { get; set; }
        public string IgId { get; set; }
        public string Displayname { get; set; }
        public string Image { get; set; }

    }
}

/*
 * Holds per-page display and access settings: search, breadcrumbs, button style, anonymous access,
 * layout and a hint id. Search options start off and breadcrumbs start on.
 */
namespace Components.Services.Page
{
    public class PageConfig
    {
        public string ConnectionString { get; set; }
        public bool Search { get; set; } = false;
        public bool ServerSearch { get; set; } = false;
        public bool Breadcrumbs { get; set; } = true;
        public bool OutlineButtons { get; set; } = false;
        public bool SmallButtons { get; set; } = false;
        public bool AllowAnonymous { get; set; }
        public string Layout { get; set; }

        public int HintId { get; set; }
    }
}

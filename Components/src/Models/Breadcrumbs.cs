namespace Components.Models
{
    /// <summary>
    /// One link of the navigation line; a list of them goes into ViewData["Breadcrumbs"].
    /// </summary>
    public class Breadcrumbs
    {
        public string Title { get; set; }
        public string Url { get; set; }

        public Breadcrumbs(string title, string url)
        {
            Title = title;
            Url = url;
        }
    }
}

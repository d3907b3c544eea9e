/*
 * Holds a page's content and metadata for one language. This includes a required URL and who
 * created and last modified it.
 */
using ComponentsCommon.Validation.Attributes;

using System;
using System.ComponentModel.DataAnnotations;

namespace Components.Services.Page
{
    public class PageDataModel
    {
        public int Page { get; set; }

        public int Lang { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Descriptions { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// The URL must be supplied. Its display name is the label shown in validation messages.
        /// </summary>
        [Display(Name = "Посилання"), RequiredLocalized]
        public string Url { get; set; }
        public string Content { get; set; }
        public bool Disabled { get; set; }
        public DateTime DateCreate { get; set; }
        public DateTime DateMode { get; set; }
        public long UserIdCreate { get; set; }
        public long UserIdMode { get; set; }
        public string UserNameCreate { get; set; }
        public string UserNameMode { get; set; }
        /// <summary>
        /// Page starts at -1 rather than 0. Both timestamps take local time (DateTime.Now, not UTC)
        /// at the moment the object is constructed.
        /// </summary>
        public PageDataModel()
        {
            Page = -1;
            DateCreate = DateTime.Now;
            DateMode = DateTime.Now;
        }
    }
}

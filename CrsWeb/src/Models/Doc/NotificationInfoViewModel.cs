/*
 * Holds one notification's date, receiver, text and file name; the date is nullable and may be
 * unset.
 */
using System;

namespace CrsWeb.Models.Doc
{
    public class NotificationInfoViewModel
    {
        public DateTime? Date { get; set; }
        public string Receiver { get; set; }
        public string Text { get; set; }
        public string FileName { get; set; }
    }
}

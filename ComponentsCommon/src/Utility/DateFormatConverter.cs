/*
 * Json.NET ISO date converter that reads and writes dates in the format string passed to its
 * constructor.
 */
using Newtonsoft.Json.Converters;

namespace ComponentsCommon.Utility
{
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}

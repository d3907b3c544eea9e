/*
 * Success payload for the API: an optional record id plus a list of non-error warnings as
 * key-value pairs.
 */
using System.Collections.Generic;

namespace CrsWeb.Models.Api
{
    public class ApiSuccessResponse
    {
        /// <summary>
        /// Warnings is never null after construction. For example, new ApiSuccessResponse(5) gives
        /// Id 5 and an empty list.
        /// </summary>
        public ApiSuccessResponse(long? _id = null, List<KeyValuePair<string, string>> warnings = null)
        {
            if (_id != null)
                Id = _id;

            Warnings = warnings ?? new List<KeyValuePair<string, string>>();
        }

        public long? Id { get; set; }

        //Попередження, які не є помилкою, але вимагають уваги. Наприклад, елемент залишився незмінним при PUT
        public List<KeyValuePair<string, string>> Warnings { get; set; }
    }
}

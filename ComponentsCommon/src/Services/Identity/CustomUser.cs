/*
 * User entity keyed by long. It adds profile fields and two checks that decide whether the user
 * must accept the privacy policy again or change their password.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;

namespace ComponentsCommon.Services.Identity.Models
{

    public class CustomUser:IdentityUser<long>
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Job { get; set; }
        public DateTime? PassDateChange { get; set; }
        //остання дата підтвердження користувача з політикою конфіденційності
        public DateTime? AcceptDate { get; set; }
        public string KeySerial { get; set; }
        public string PortalCode { get; set; }
        public object PortalData { get; set; }
        public string Picture { get; set; }

        public List<string> Roles { get; set; }

        /// <summary>
        /// True only when a publish date is given and the user either never accepted or last
        /// accepted before that date.
        /// </summary>
        public bool NeedAcceptPrivacyPolicy(DateTime? privatePolicyPublishDate) =>
            privatePolicyPublishDate != null && (AcceptDate == null || AcceptDate < privatePolicyPublishDate);


        /// <summary>
        /// Always false for users without a password hash, and when the limit is null or
        /// int.MinValue. Days truncates: a change made yesterday at 15:00 counts as 0 days at
        /// today's midnight. With a limit of 90, a change exactly 90 days before today returns
        /// true.
        /// </summary>
        public bool NeedChangedPassword(int? maxPasswordAgeInDay) =>
            !string.IsNullOrEmpty(PasswordHash) &&
            (maxPasswordAgeInDay != null && maxPasswordAgeInDay != int.MinValue) &&
            (PassDateChange == null || (DateTime.Today - PassDateChange.Value).Days >= maxPasswordAgeInDay);
    }
}

/*
 * Settings for the user policies: the password age limit, the privacy policy publish date, the
 * paths of the pages for policy acceptance and password change, and the refresh token lifetime in
 * days.
 */
using System;

namespace ComponentsCommon.Services.Identity.Models
{
    public class CustomUserConfig
    {
        //період (в днях), через який користувач має змінювати пароль
        public int? MaxPasswordAgeInDay { get; set; }
        //дата зміни політики конфіденційності
        public DateTime? PrivatePolicyPublishDate { get; set; }
       
        //шлях до сторінки для першого підтвердження внесення даних
        public string AcceptFirstPrivacyPolicyPath { get; set; }

        //шлях до сторінки для підтвердження внесення даних
        public string AcceptPrivacyPolicyPath { get; set; }
        public string ChangePasswordPath { get; set; }
        public int RefreshTokenExpiresDays { get; set; }
    }
}

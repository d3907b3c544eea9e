using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ComponentsCommon.Models
{
    /// <summary>
    /// Информация об организации - участнице
    /// </summary>
    public class UserContextBaseOrg
    {
        /// <summary>
        /// Согласовательный код
        /// </summary>
        public long Code { get; set; }

        /// <summary>
        /// ЕДРПОУ организации
        /// </summary>
        public string Edrpou { get; set; }

        /// <summary>
        /// Полное наименование организации
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Флаг промо-организации
        /// </summary>
        public bool IsPromo { get; set; }

        /// <summary>
        /// Конструктор по-умолчанию
        /// </summary>
        public UserContextBaseOrg() { }

        /// <summary>
        /// Конструктор для промо
        /// </summary>
        public UserContextBaseOrg(bool isPromo)
        {
            // Only IsPromo is set. Code is 0, and Edrpou and Name are null.
            IsPromo = isPromo;
        }

        /// <summary>
        /// Конструктор со всеми параметрами
        /// </summary>
        public UserContextBaseOrg(long code, string edrpou, string name, bool isPromo)
        {
            Code = code;
            Edrpou = edrpou;
            Name = name;
            IsPromo = isPromo;
        }
    }

    /// <summary>
    /// Базовый класс контекста текущего пользователя
    /// </summary>
    public class UserContextBase
    {
        /// <summary>
        /// Согласовательный код пользователя
        /// </summary>
        public long UserCode { get; set; }

        /// <summary>
        /// Полное имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Список организаций, в которых пользователь является участником
        /// </summary>
        public List<UserContextBaseOrg> Orgs { get; set; }

        /// <summary>
        /// Текущая организация
        /// </summary>
        public long CurrentOrg { get; set; }

        /// <summary>
        /// Текущая организация (или первая/промо)
        /// </summary>
        [JsonIgnore]
        public UserContextBaseOrg Org => GetOrg(CurrentOrg > 0 ? CurrentOrg : Orgs?.FirstOrDefault()?.Code ?? 0);

        /// <summary>
        /// Получение организации по согласовательному коду
        /// </summary>
        /// <param name="code">Код</param>
        /// <returns></returns>
        public UserContextBaseOrg GetOrg(long code)
        {
            // Returns null when Orgs is null or no org has the code. If codes repeat, Find returns
            // the first match. Org calls this with CurrentOrg, or with the first org's Code when
            // CurrentOrg is 0 or negative. With no orgs it looks up code 0, which can still match
            // an org whose Code is 0, such as one built by the promo constructor.
            return Orgs?.Find(o => o.Code == code);
        }

        /// <summary>
        /// Конструктор по-умолчанию
        /// </summary>
        public UserContextBase() { }

        /// <summary>
        /// Конструктор с кодом и именем
        /// </summary>
        public UserContextBase(long userCode, string userName)
        {
            // Orgs stays null with this constructor, so Org and GetOrg return null until it is
            // set.
            UserCode = userCode;
            UserName = userName;
        }
    }
}

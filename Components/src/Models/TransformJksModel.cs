/*
 * Form model for transforming a JKS key. Both the key and its password are required, and the
 * password is marked as password data so editors mask it.
 */
using ComponentsCommon.Validation.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Components.Models
{
    public class TransformJksModel
    {
        [RequiredLocalized()]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.jksKey))]
        public string Jks { get; set; }

        [RequiredLocalized()]
        [DataType(DataType.Password)]
        [DisplayNameLocalized(typeof(ComponentsCommon.Resources.Crypto), nameof(ComponentsCommon.Resources.Crypto.password))]
        public string Password { get; set; }
    }
}

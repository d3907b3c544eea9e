/*
 * Validation attribute that reuses MaxFileSizeAttribute but takes its limit from
 * AppConfig.ImportMaxFileSizeXls each time it validates, so the limit comes from configuration
 * rather than from the attribute.
 */
using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models
{
    public class ImportMaxFileSizeAttribute : MaxFileSizeAttribute
    {
        public ImportMaxFileSizeAttribute() : base(0, false)
        {

        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {

            var config = validationContext.GetService(typeof(IOptions<AppConfig>)) as IOptions<AppConfig>;
            var appConfig = config.Value;
            // Assigned on every call before the base check runs, so the 0 passed to the base
            // constructor never takes effect.
            MaxFileSize = appConfig.ImportMaxFileSizeXls;

            return base.IsValid(value, validationContext);
        }
    }
}

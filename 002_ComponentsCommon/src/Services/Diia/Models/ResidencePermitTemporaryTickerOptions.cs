using System;

namespace ComponentsCommon.Services.Diia.Models
{
    public class ResidencePermitTemporaryTickerOptions
    {
        /// <summary>
        /// Both values must be present for the options to validate.
        /// </summary>
        [Utility.RequiredLocalized]
        public string Type { get; set; }

        [Utility.RequiredLocalized]
        public string Text { get; set; }
    }
}

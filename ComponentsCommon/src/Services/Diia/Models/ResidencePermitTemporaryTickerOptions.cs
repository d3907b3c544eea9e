/*
 * Holds a ticker's type and text, each marked with the RequiredLocalized validation attribute.
 */
using System;

namespace ComponentsCommon.Services.Diia.Models
{
    public class ResidencePermitTemporaryTickerOptions
    {
        [Validation.Attributes.RequiredLocalized]
        public string Type { get; set; }

        [Validation.Attributes.RequiredLocalized]
        public string Text { get; set; }
    }
}

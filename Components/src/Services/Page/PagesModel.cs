/*
 * Describes a page's position in the page tree, with its type, order, menu visibility and content.
 * Validation enforces two rules about parent links.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Components.Services.Page
{
    public class PagesModel : IValidatableObject
    {
        public int Id { get; set; }
        public int Parent { get; set; }
        public int Tp { get; set; }
        public bool Disabled { get; set; }
        public bool ShowInMenu { get; set; }
        public int? Previous { get; set; }

        public PageDataModel PageData { get; set; }

        public bool IsOpen { get; set; }
        public PagesModel()
        {
            // Id defaults to -1, while Parent defaults to 0.
            Id = -1;
        }
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var modelErrors = new List<ValidationResult>();

            // A page with Id 0 must keep Parent -1. For example, Id 0 with Parent 5 fails this
            // check.
            if (Id == 0 && Parent != -1)
            {
                modelErrors.Add(new ValidationResult("Неможливо змінити головну сторінку для корневої сторінки"));
            }

            // Both checks always run, so errors can stack. Id 0 with Parent 0 gets both messages,
            // and Id -1 with Parent -1 fails this check.
            if (Parent == Id)
            {
                modelErrors.Add(new ValidationResult("Сторінка не може бути своїм головним документом"));
            }

            return modelErrors;
        }
    }
}

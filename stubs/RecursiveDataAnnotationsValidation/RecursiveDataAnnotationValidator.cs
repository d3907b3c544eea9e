// Stands in for the RecursiveDataAnnotationsValidation package (not served): validates an object's
// data annotations and those of the objects and collection items its properties hold.
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace RecursiveDataAnnotationsValidation;

public class RecursiveDataAnnotationValidator
{
    public bool TryValidateObjectRecursive(object obj, List<ValidationResult> results)
        => Validate(obj, results, new HashSet<object>(ReferenceEqualityComparer.Instance), string.Empty);

    private static bool Validate(object obj, List<ValidationResult> results, HashSet<object> visited, string prefix)
    {
        if (obj == null || !visited.Add(obj))
        {
            return true;
        }
        var own = new List<ValidationResult>();
        bool valid = Validator.TryValidateObject(obj, new ValidationContext(obj), own, true);
        results.AddRange(own.Select(r => new ValidationResult(r.ErrorMessage, r.MemberNames.Select(m => prefix + m))));

        foreach (var property in obj.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
        {
            var type = property.PropertyType;
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(string))
            {
                continue;
            }
            var value = property.GetValue(obj);
            if (value is IEnumerable items)
            {
                int i = 0;
                foreach (var item in items)
                {
                    if (item != null && !item.GetType().IsValueType && item is not string)
                    {
                        valid &= Validate(item, results, visited, $"{prefix}{property.Name}[{i}].");
                    }
                    i++;
                }
            }
            else
            {
                valid &= Validate(value, results, visited, $"{prefix}{property.Name}.");
            }
        }
        return valid;
    }
}

/*
 * Converts DataAnnotations validation results into an Ardalis Invalid result, with one
 * ValidationError per member name, or one error without an identifier when no member is named.
 */
using Ardalis.Result;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ComponentsCommon.Extensions
{
  public static class ValidationExtension
  {
    public static Result<T> ToInvalidResult<T>(this System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult> validationResults)
    {
      var errors = new List<Ardalis.Result.ValidationError>();
      foreach (var validationResult in validationResults)
      {
        // A result with no member names and an empty message adds no error.
        if (!validationResult.MemberNames.Any() && !string.IsNullOrEmpty(validationResult.ErrorMessage))
        {
          errors.Add(new ValidationError { ErrorMessage = validationResult.ErrorMessage });
        }
        else
        {
          foreach (var memberName in validationResult.MemberNames)
          {
            errors.Add(new ValidationError { Identifier = memberName, ErrorMessage = validationResult.ErrorMessage });
          }
        }
      }
      // The result is Invalid even when the list is empty.
      return Result<T>.Invalid(errors);
    }
  }
}

/*
 * Converts DataAnnotations validation results into an Ardalis.Result Invalid result, with one
 * ValidationError per member name.
 */
using Ardalis.Result;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ComponentsCommon.Utility
{
    public static class ValidationExtension
    {
        public static Result<T> ToInvalidResult<T>(this List<ValidationResult> validationResults)
        {
            List<ValidationError> errorList = new List<ValidationError>();

            foreach (var vr in validationResults)
            {
                // A result with no member names becomes one error without an Identifier, and one
                // with neither names nor a message is dropped. A result naming two members gives
                // two errors with the same message.
                if (!vr.MemberNames.Any() && !string.IsNullOrEmpty(vr.ErrorMessage))
                {
                    errorList.Add(new ValidationError { ErrorMessage = vr.ErrorMessage });
                }
                else
                {
                    foreach (var memberName in vr.MemberNames)
                    {
                        errorList.Add(new ValidationError { Identifier = memberName, ErrorMessage = vr.ErrorMessage });

                    }
                }
            }

            return Result<T>.Invalid(errorList);
        }
    }
}

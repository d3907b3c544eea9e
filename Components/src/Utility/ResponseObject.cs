/*
 * Defines the JSON reply envelope of code, msg and data, and a JsonResult that fills it from plain
 * values, model state or Ardalis results. Code 0 marks success and negative codes mark failures.
 * Each JsonResponse constructor first runs the parameterless one and then replaces Value, except
 * the DataTables form, which returns the grid response unwrapped.
 */
using Ardalis.Result;
using Components.HtmlHelpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Components.Utility
{
    public class ResponseObject
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object? data { get; set; }

        /// <summary>
        /// The default data is an empty object, not null, so it serializes as {}. The
        /// three-argument constructor instead leaves data null when none is given.
        /// </summary>
        public ResponseObject()
        {
            code = 0;
            msg = string.Empty;
            data = new object();
        }

        public ResponseObject(object data) : this()
        {
            this.data = data;
        }

        public ResponseObject(string msg) : this()
        {
            this.msg = msg;
        }

        public ResponseObject(int code, string msg, object? data = null)
        {
            this.code = code;
            this.msg = msg;
            this.data = data;
        }
    }

    public class JsonResponse : JsonResult
    {
        public JsonResponse() : base(null)
        {
            this.Value = new ResponseObject()
            {

            };
        }

        public JsonResponse(object data) : this()
        {
            this.Value = new ResponseObject(data);
        }

        public JsonResponse(string msg) : this()
        {
            this.Value = new ResponseObject(msg);
        }

        public JsonResponse(int code, string msg, object? data = null) : this()
        {
            this.Value = new ResponseObject(code, msg, data);
        }

        public JsonResponse(DataTablesResponse data) : this()
        {
            this.Value = data;
        }

        public JsonResponse(ModelStateDictionary state) : this()
        {
            // Carries -1, the joined message text and the per-field error map, which is null when
            // the state is valid.
            this.Value = new ResponseObject(-1, state.ErrorsMessage(), state.Errors());
        }

        public JsonResponse(IResult result) : this()
        {
            if (result.Status != ResultStatus.Ok)
            {
                // Errors is joined with ", " for the message.
                var errors = string.Join(", ", result.Errors);
                Dictionary<string, List<string>>? validationErrors = null;
                if (result.ValidationErrors != null && result.ValidationErrors.Any())
                {
                    validationErrors = [];
                    // Validation messages are grouped by identifier, with null mapped to "". Two
                    // errors on "Email" become {"Email": [first, second]}.
                    foreach (var error in result.ValidationErrors)
                    {
                        if (!validationErrors.ContainsKey(error.Identifier ?? string.Empty))
                        {
                            validationErrors[error.Identifier ?? string.Empty] = [];
                        }
                        validationErrors[error.Identifier ?? string.Empty].Add(error.ErrorMessage);
                    }

                    // When only validation errors exist, a fixed message fills the otherwise empty
                    // msg.
                    if (string.IsNullOrEmpty(errors))
                    {
                        errors = "Некоректні вхідні параметри";
                    }
                }
                // The code is the negative of the status enum value, so each failing status keeps
                // a distinct negative code.
                Value = new ResponseObject((int)result.Status * -1, errors, validationErrors);
            }
            else
            {
                Value = new ResponseObject(0, string.Empty, result.GetValue());
            }
        }

        /// <summary>
        /// The base IResult path runs first. On success, the string result's success message then
        /// replaces the empty msg.
        /// </summary>
        public JsonResponse(Result<string> result) : this(result as IResult)
        {
            if (result.IsSuccess)
            {
                (this.Value as ResponseObject).msg = result.SuccessMessage;
            }
        }
    }
}

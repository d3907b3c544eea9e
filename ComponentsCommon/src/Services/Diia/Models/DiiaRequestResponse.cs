using System.Text.Json.Serialization;

namespace ComponentsCommon.Services.Diia.Models;

/// <summary>
/// Typical response from any diya method, containing information on operation status and failure, if any.
/// </summary>
public class DiiaResponse
{
    /// <summary>
    /// Operation status indicator. Successful result is '0'.
    /// </summary>
    [JsonPropertyName("artifact")]
    public int Artifact { get; set; }

    /// <summary>
    /// Operation status indicator. Successful result is 'Ok'.
    /// </summary>
    [JsonPropertyName("statusMessage")]
    public string StatusMessage { get; set; } = null!;

    /// <summary>
    /// Text description of the operation status, which is meant to be readable by humans.
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Error details, if any, in a hierarchical structure.
    /// </summary>
    [JsonPropertyName("error")]
    public DiiaResponseError? Error { get; set; }
}

/// <summary>
/// Error object.
/// </summary>
public class DiiaResponseError
{
    /// <summary>
    /// Null when the response carries no field violations.
    /// </summary>
    [JsonPropertyName("fieldViolations")]
    public DiiaFieldViolation[]? FieldViolations { get; set; }
}

/// <summary>
/// Typical structure of a detailed error description provided with failure.
/// Use the 'component' field from the error description to find the actual component, which caused the error.
/// Use the 'code' field to get more info on the error type. Possible values are:'required', 'stringMax', 'stringMin'.
/// Use the 'field' field to see what field caused the error.
/// Use the 'description' field to get human readable error message for you to relay to your end user, if necessary.
/// </summary>
public class DiiaFieldViolation
{
    /// <summary>
    /// Takes one of required, stringMax or stringMin, the codes listed in the class summary.
    /// </summary>
    [JsonPropertyName("code")]
    public DiiaValidationErrorType Code { get; set; }

    /// <summary>
    /// Error source.
    /// </summary>
    [JsonPropertyName("component")]
    public string? Component { get; set; }

    /// <summary>
    /// Field causing the error.
    /// </summary>
    [JsonPropertyName("field")]
    public string? Field { get; set; }

    /// <summary>
    /// Text description of the error, meant to be readable by humans.
    /// </summary>
    /// <seealso cref="Component"/>
    [JsonPropertyName("description")]
    public string? Description { get; set; }
}

/// <summary>
/// Member names match the code strings listed for DiiaFieldViolation, so keep their spelling.
/// </summary>
public enum DiiaValidationErrorType
{
  required,
  stringMax,
  stringMin
}

/// <summary>
/// Error type.
/// </summary>
/// <remarks>
/// For internal use only.
/// </remarks>
public enum DiiaResponseCode
{
  /// <summary>
  /// Ok is 0, the successful Artifact value. Every other member equals the HTTP status code of the
  /// same meaning.
  /// </summary>
  Ok = 0,
  Error = 400,
  UnauthorizedError = 401,
  Forbidden = 403,
  NotFoundError = 404,
  RequestTimeout = 408,
  ValidationError = 422
}

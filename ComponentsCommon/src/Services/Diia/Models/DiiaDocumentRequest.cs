using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ComponentsCommon.Services.Diia.Models;

/// <summary>
/// Metadata for each document type, which shall be passed with each document.
/// </summary>
public class DiiaDocumentRequestAccess
{
    /// <summary>
    /// Document types to request. It starts as null and must be set before the request is
    /// serialized.
    /// </summary>
    [JsonPropertyName("scope")]
    public List<DiiaRequestScope> Scope { get; set; } = null!;

    /// <summary>
    /// Names of the document fields to return. It starts as null and must be set before the request
    /// is serialized.
    /// </summary>
    [JsonPropertyName("fields")]
    public List<string> Fields { get; set; } = null!;
}

/// <summary>
/// Scope model.
/// </summary>
public class DiiaRequestScope
{

    /// <summary>
    /// Takes one of the DiiaDocumentType constants.
    /// </summary>
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    /// <summary>
    /// False lets the user continue without sharing this document type.
    /// </summary>
    [JsonPropertyName("mandatory")]
    public bool Mandatory { get; set; }
}

/// <summary>
/// Represents Diya request statuses.
/// </summary> 
/// 
public enum DiiaDocumentRequestStatus
{
  /// <summary>
  /// Document request is initialized.
  /// </summary>
  initialized,

  /// <summary>
  /// Document request is being processed.
  /// </summary>
  processing,

  /// <summary>
  /// Document processing has been done. All of the documents requested are ready.
  /// </summary>
  done,

  /// <summary>
  /// Sharing documents has been rejected by the user.
  /// </summary>
  refuse,

  /// <summary>
  /// Document request has expired.
  /// </summary>
  notUsed
}

/// <summary>
/// How do we elect to get the outcome of the document request.
/// In future, there will be more delivery methods, including bulk mail, file storage, etc.
/// </summary>
public enum DiiaIdAction
{
  /// <summary>
  /// Default value of OfferRequest's action parameter.
  /// </summary>
  none,

  hashedFilesSigning,

  auth
}

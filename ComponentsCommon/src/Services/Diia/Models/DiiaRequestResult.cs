/*
 * Models the result of a document request: its status, an optional reason, the returned documents
 * and a note, on top of the DiiaDocRequestBase members.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ComponentsCommon.Services.Diia.Models;

/// <summary>
/// Models that handle diya data request callback
/// </summary>
public class DiiaDocRequest: DiiaDocRequestBase
{
  [JsonPropertyName("status")]
  public DiiaDocumentRequestStatus Status { get; set; }

  [JsonPropertyName("reason")]
  public DiiaReasonType? Reason { get; set; }

  [JsonPropertyName("documents")]
  public List<DiiaDocument>? Documents { get; set; }

  [JsonPropertyName("note")]
  public string? Note { get; set; }
}

/// <summary>
/// Its names repeat the refuse and notUsed members of DiiaDocumentRequestStatus.
/// </summary>
public enum DiiaReasonType 
{ 
    refuse, 
    notUsed 
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ComponentsCommon.Services.Diia.Models;

/// <summary>
/// Represents a request to sign a set of files/documents/hashes.
/// </summary>
public class DiiaSignRequest
{
  /// <summary>
  /// List of documents/hashes that must be signed.
  /// </summary>
  [JsonPropertyName("documents")]
  public DiiaDocument[] Documents { get; set; } = null!;

  /// <summary>
  /// This field specifies CAdES format to use. Either ‘cadesBes’, ‘cadesT’, ‘cadesC’, or ‘cadesXLong’. If omitted, ‘cadesBes is implied.
  /// </summary>
  /// <remarks>
  /// Note: Use ‘cadesT’ whenever your users must sign in different time zones and need third party verification by exchange with partners or authors.
  /// This will provide sign time in GMT+0 and let them agree on the time.
  /// Otherwise, use ‘cadesBes’.
  /// </remarks>
  [JsonPropertyName("type")]
  public DiiaSignType? Type { get; set; }

  /// <summary>
  /// This field specifies signature algorithm. Either ‘ECDSA’ or ‘DSTU’. If omitted, ‘DSTU’ is implied.
  /// </summary>
  [JsonPropertyName("algo")]
  public DiiaSignAlgo? Algo { get; set; }

  /// <summary>
  /// Callback URL to receive the callback.
  /// </summary>
  [JsonPropertyName("callbackUrl")]
  public string CallbackUrl { get; set; } = null!;
}

/// <summary>
/// Represents a response containing a key, which has to be presented to ‘Diya.Sign’ with further procession of user signatures.
/// </summary>
public class DiiaSignResponse
{
  /// <summary>
  /// Passes workflow processing state to method ‘dioRequest’.
  /// </summary>
  [JsonPropertyName("requestId")]
  public string RequestId { get; set; } = null!;
}

/// <summary>
/// Represents a CAdES signature format.
/// </summary>
public enum DiiaSignType
{
  /// <summary>
  /// European Telecommunications Standards Institute format with sign.
  /// </summary>
  CAdES_BES = 0x01,
  /// <summary>
  /// European Telecommunications Standards Institute format with timestamp.
  /// </summary>
  CAdES_T = 0x04,
  /// <summary>
  /// European Telecommunications Standards Institute format with timestamps and references to certificates.
  /// </summary>
  CAdES_C = 0x08,
  /// <summary>
  /// European Telecommunications Standards Institute format with timestamps, references, and values.
  /// </summary>
  CAdES_X_LONG = 0x10
}

/// <summary>
/// Represents an explicit signature algorithm.
/// </summary>
public enum DiiaSignAlgo
{
  /// <summary>
  /// Ukrainian DSTU 4145-2002 standard.
  /// </summary>
  DSTU = 0,
  /// <summary>
  /// Elliptic Curve Digital Signature Algorithm.
  /// </summary>
  ECDSA
}

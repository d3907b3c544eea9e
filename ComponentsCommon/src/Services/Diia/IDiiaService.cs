/*
 * Contract for a Diia integration: managing branches and their offers, sending document and offer
 * requests, reading an uploaded request, and retrieving, decoding and removing the documents and
 * signatures stored for it. Calls report their outcome through Ardalis Result, except the
 * document, signature and metadata getters.
 */
using Ardalis.Result;
using ComponentsCommon.Extensions;
using ComponentsCommon.Services.Diia.Models;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Diia;

public interface IDiiaService
{
  string SerializeObject(object value);
  Task<Result<DiiaIdResponse>> CreateBranch(DiiaBranch branch);
  Task<Result<DiiaIdResponse>> UpdateBranch(DiiaBranch branch);
  Task<Result<DiiaIdResponse>> DeleteBranch(string branchId);
  Task<Result<DiiaResponse>> DeleteAllBranches();
  Task<Result<DiiaBranch>> GetBranch(string branchId);
  /// <summary>
  /// skip and limit are optional paging arguments, and null leaves them unset.
  /// </summary>
  Task<Result<DiiaBranches>> GetBranches(int? skip = null, int? limit = null);
  Task<Result<DiiaIdResponse>> CreateOffer(string branchId, DiiaOffer offer);
  Task<Result<DiiaIdResponse>> DeleteOffer(string branchId, string offerId);
  Task<Result<DiiaOffers>> GetOffers(string branchId, int? skip = null, int? limit = null);
  Task<Result<DiiaResponse>> DocumentRequest(
    DiiaDocumentRequest request,
    long? userId = null,
    string? sessionId = null);

  /// <summary>
  /// action and documentType choose the kind of offer request; the default action is none.
  /// </summary>
  Task<Result<DiiaDeeplinkResponse>> OfferRequest(
    string branchId,
    DiiaOfferRequest request,
    long? userId = null,
    string? sessionId = null,
    DiiaIdAction action = DiiaIdAction.none,
    string? documentType = null);

  Task<Result<DiiaDeeplinkResponse>> AuthOfferRequest(
    string branchId,
    DiiaOfferRequest request,
    long? userId = null,
    string? sessionId = null);
  /// <summary>
  /// Builds a DiiaDocRequest, the document request result model, from an incoming HTTP request.
  /// </summary>
  Task<Result<DiiaDocRequest>> Upload(HttpRequest httpRequest);
  /// <summary>
  /// The overloads find documents by user id or by session id.
  /// </summary>
  Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, long userId);

  Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, string? sessionId);

  /// <summary>
  /// Synchronous; decodes metadata from documents that have already been fetched.
  /// </summary>
  DiiaOfferMetadataData DeserializeDocsMetadata(IEnumerable<DiiaDocument> docs);

  Task<byte[]> GetAuthSign(string requestId, string sessionId);
  Task<IEnumerable<DiiaSignedItem>> GetSigns(string requestId, long userId);

  Task<IEnumerable<DiiaSignedItem>> GetSigns(string requestId, string? sessionId);
  /// <summary>
  /// Same signature as IDiiaStore.RemoveRequestAndDocs.
  /// </summary>
  Task<Result> RemoveRequestAndDocs(string requestId);
}

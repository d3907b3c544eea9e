/*
 * Storage contract for Diia requests and their documents: finding a request id, reading request
 * info, saving documents, reading them back by user or session, and deleting a request with its
 * documents.
 */
using ComponentsCommon.Services.Diia.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ardalis.Result;

namespace ComponentsCommon.Services.Diia;

public interface IDiiaStore
{
  /// <summary>
  /// Every lookup argument is optional.
  /// </summary>
  Task<string?> GetRequestId(long? userId = null, string? sessionId = null, string? requestId = null);

  Task<DiiaDocRequest?> GetRequestInfo(string requestId);

  Task<Result> SaveDocs(DiiaDocRequest request, List<DiiaDocument> docs);

  Task<IEnumerable<DiiaDocument>?> GetDocs(string requestId, long userId);

  Task<IEnumerable<DiiaDocument>?> GetDocs(string requestId, string? sessionId = null);

  Task<Result> RemoveRequestAndDocs(string requestId);
}

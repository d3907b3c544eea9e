/*
 * Wraps the Diia acquirer HTTP API and handles the documents the mobile app later posts back.
 * Outbound calls all go through SendAsync. SendAsync gets a cached bearer token from
 * GetSessionToken, sends camel-cased JSON, and turns the reply into an Ardalis Result. Branches
 * and offers are looked up, or created from configured defaults, before a document or offer
 * request is sent. Inbound, Upload picks one of four handlers by header and form fields. The file
 * handlers decrypt with a lazily loaded, cached server key, verify the service signature, attach
 * metadata and optional client signatures, and save each document through IDiiaStore.
 */
using ComponentsCommon.Services.Diia.Models;
using CryptoServices;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CSPLibNET;
using ICSharpCode.SharpZipLib.Zip;
using Ardalis.Result;
using System.IO;

namespace ComponentsCommon.Services.Diia
{
	/// <summary>
	/// Holds three lazily filled caches (session token, current crypt key, previous server keys),
	/// so one instance is meant to be reused across calls; writes to each cache happen under its
	/// own lock object.
	/// </summary>
	public class DiiaService : IDiiaService
	{
		/// <summary>
		/// Form or multipart file name that marks a multi-sharing upload; the archive sent under
		/// this name goes to MultiSharingUpload instead of the single-file or many-file handlers.
		/// </summary>
		private const string MultiSharingName = "multi-sharing";

		private readonly ILogger<DiiaService> _logger;
		private readonly IHttpClientFactory _clientFactory;
		private readonly DiiaConfiguration _config;
		private readonly IDiiaStore _store;
		private readonly ICrypto _crypto;

		/// <summary>
		/// Guards the write of _sessionToken; the expiry check in GetSessionToken reads the field
		/// without taking this lock.
		/// </summary>
		private readonly object _syncSessionToken = new object();
		/// <summary>
		/// Cached acquirer session; its ValidTo is filled from the JWT expiry, not from the JSON
		/// reply, and it is replaced whenever it is within the configured timeout of expiring.
		/// </summary>
		private DiiaSessionToken _sessionToken;

		private readonly object _syncCryptKey = new object();
		/// <summary>
		/// Stays null until GetCryptKey has loaded every certificate and the private key; a failed
		/// load leaves it null, so the next call tries again.
		/// </summary>
		private DiiaCryptKey _cryptKey;

		private readonly object _syncPreviousServerKeys = new object();
		/// <summary>
		/// Keys from earlier server certificates, used only by Decrypt when a message was encrypted
		/// for a certificate other than the current one.
		/// </summary>
		private List<CryptoSecretKey> _previousServerKeys;

		public DiiaService(ILogger<DiiaService> logger,
			IHttpClientFactory clientFactory,
			IOptions<DiiaConfiguration> config,
			IDiiaStore store,
			ICrypto crypto)
		{
			this._logger = logger;
			this._clientFactory = clientFactory;
			// The options value is read once here, so every setting (host, timeouts, key paths,
			// defaults) is fixed for the life of the instance.
			this._config = config.Value;
			this._store = store;
			this._crypto = crypto;
		}

		/// <summary>
		/// Used both for request bodies and for logging: property names become camelCase, enums go
		/// out as their names, and null properties are left out, so an unset optional field never
		/// reaches the server as an explicit null.
		/// </summary>
		public string SerializeObject(object value)
		{
			return JsonConvert.SerializeObject(value, new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				Converters = new List<JsonConverter> { new StringEnumConverter() },
				NullValueHandling = NullValueHandling.Ignore
			});
		}

		/// <summary>
		/// Returns the cached token unless it is missing or about to expire. On any failure
		/// (non-success status, empty token, exception) it logs and returns null, and SendAsync
		/// turns that null into an error result.
		/// </summary>
		private async Task<string> GetSessionToken()
		{
			// Refreshes early: with Timeout 30000 and a token valid until 12:00:00, a call at
			// 11:59:40 checks 12:00:10 > ValidTo and fetches a new token, so a request that runs
			// its full timeout cannot outlive the token.
			if (this._sessionToken == null || this._sessionToken.ValidTo < DateTime.UtcNow.AddMilliseconds(this._config.Timeout))
			{
				try
				{
					var client = this._clientFactory.CreateClient(nameof(IDiiaService));
					client.Timeout = TimeSpan.FromMilliseconds(this._config.Timeout);

					// The acquirer token from configuration is part of the URL path; the Basic
					// header below is added only when AuthAcquirerToken is configured.
					var request = new HttpRequestMessage(HttpMethod.Get, $"https://{this._config.Host}/api/v1/auth/acquirer/{this._config.AcquirerToken}");
					request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
					if (!string.IsNullOrEmpty(this._config.AuthAcquirerToken))
					{
						request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", this._config.AuthAcquirerToken);
					}
					var response = await client.SendAsync(request);
					if (!response.IsSuccessStatusCode)
					{
						this._logger.LogError("Помилка при створення сесії на сервері ДП \"Дія\", відповідь {StatusCode}", response.StatusCode);
					}
					else
					{
						var json = await response.Content.ReadAsStringAsync();
						var obj = JsonConvert.DeserializeObject<DiiaSessionToken>(json);
						if (!string.IsNullOrEmpty(obj?.Token))
						{
							lock (this._syncSessionToken)
							{
								// The JWT is only parsed for its expiry claim here; its signature
								// is not checked by this code.
								var handler = new JsonWebTokenHandler();
								var token = handler.ReadJsonWebToken(obj.Token);
								obj.ValidTo = token.ValidTo;

								this._sessionToken = obj;

								return obj.Token;
							}
						}
					}
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при створення сесії на сервері ДП \"Дія\"");
				}
				return null;
			}
			else
			{
				return this._sessionToken.Token;
			}
		}

		/// <summary>
		/// Only logs; it never rejects a certificate. The logging scope attaches serial number and
		/// key identifier so the messages can be traced to a specific certificate.
		/// </summary>
		private void CheckCert(CryptoGetCertInfoResult ci)
		{
			using (this._logger.BeginScope(new Dictionary<string, object>
			{
				{ "serialNumber", ci.Info.serialNumber },
				{ "subjectKeyIdentifier", ci.Info.subjectKeyIdentifier },
			}))
			{
				// TimeSpan.Days truncates, so 4.9 days left gives 4 and an error log; 20 days
				// gives a warning; 30 or more logs nothing. A missing validBeforeLocal yields 0
				// and is logged as an error.
				int daysLeft = (ci.Info.validBeforeLocal - DateTime.Now)?.Days ?? 0;
				if (daysLeft < 5)
				{
					this._logger.LogError("Дія - сертифікат '{Name}' дійсний до {validBefore}", ci.Info.subject.commonName, ci.Info.validBeforeLocal?.ToShortDateString());
				}
				else if (daysLeft < 30)
				{
					this._logger.LogWarning("Дія - термін дії сертифікату '{Name}' закінчується {validBefore} (залишилось {daysLeft} днів)", ci.Info.subject.commonName, ci.Info.validBeforeLocal?.ToShortDateString(), daysLeft);
				}
			}
		}

		/// <summary>
		/// Loads the server's own certificate and private key plus the service's public signing and
		/// encryption certificates, and caches them as one DiiaCryptKey. Each of the four inputs
		/// may come inline as Base64 or from a file, and all four must be configured or nothing is
		/// tried.
		/// </summary>
		private async Task<DiiaCryptKey> GetCryptKey()
		{
			if (this._cryptKey == null
				&& (!string.IsNullOrEmpty(this._config.Cert) || !string.IsNullOrEmpty(this._config.CertFile))
				&& (!string.IsNullOrEmpty(this._config.Key) || !string.IsNullOrEmpty(this._config.KeyFile))
				&& (!string.IsNullOrEmpty(this._config.PublicSignCert) || !string.IsNullOrEmpty(this._config.PublicSignCertFile))
				&& (!string.IsNullOrEmpty(this._config.PublicCryptCert) || !string.IsNullOrEmpty(this._config.PublicCryptCertFile)))
			{
				try
				{
					// An inline value wins over the file path; the same rule applies to the key
					// and to both public certificates below.
					var certBytes = this._config.Cert != null ? Convert.FromBase64String(this._config.Cert) : await File.ReadAllBytesAsync(this._config.CertFile);
					if (certBytes != null)
					{
						var ci = this._crypto.GetCertificateInfo(certBytes, false);
						if (ci.Code != CPReturnCodes.OK)
						{
							this._logger.LogError("Дія - {Message}", ci.Message);
						}
						else
						{
							this.CheckCert(ci);

							var keyBytes = this._config.Key != null ? Convert.FromBase64String(this._config.Key) : await File.ReadAllBytesAsync(this._config.KeyFile);
							if (keyBytes != null)
							{
								// The container is opened with the configured password and may
								// hold several keys; the one used is the one whose Id equals the
								// certificate's subject key identifier.
								var o = this._crypto.OpenSecretKey(keyBytes, String.Empty, this._config.Password);
								if (o.Code != CPReturnCodes.OK)
								{
									this._logger.LogError("Дія - {Message}", o.Message);
								}
								else
								{
									var k = o.Keys.FirstOrDefault(x => x.Id == ci.Info.subjectKeyIdentifier);
									if (k == null)
									{
										this._logger.LogError("Дія - {Message}", this._crypto.GetCPReturnCodeDescCrypto(CPReturnCodes.NO_KEY));
									}
									else
									{
										var signCertBytes = this._config.PublicSignCert != null ? Convert.FromBase64String(this._config.PublicSignCert) : await File.ReadAllBytesAsync(this._config.PublicSignCertFile);
										var signCi = this._crypto.GetCertificateInfo(signCertBytes, false);
										if (signCi.Code != CPReturnCodes.OK)
										{
											this._logger.LogError("Дія - {Message}", signCi.Message);
										}
										else
										{
											this.CheckCert(signCi);

											var cryptCertBytes = this._config.PublicCryptCert != null ? Convert.FromBase64String(this._config.PublicCryptCert) : await File.ReadAllBytesAsync(this._config.PublicCryptCertFile);
											var cryptCi = this._crypto.GetCertificateInfo(cryptCertBytes, false);
											if (cryptCi.Code != CPReturnCodes.OK)
											{
												this._logger.LogError("Дія - {Message}", cryptCi.Message);
											}
											else
											{
												this.CheckCert(cryptCi);

												// Unwraps the selected key into raw private key
												// bytes pk. The cached key is stored with Password =
												// null because pk no longer needs one.
												var r = this._crypto.LoadKeystorage(k.Key, TextUtil.GetBytes(this._config.Password), out byte[] pk);
												if (r.Code != CPReturnCodes.OK)
												{
													this._logger.LogError(r.Message);
												}
												else
												{
													// Only a fully successful chain reaches this write;
													// any earlier failure only logs and falls through to
													// return the current, possibly null, field.
													lock (this._syncCryptKey)
													{
														this._cryptKey = new DiiaCryptKey
														{
															Id = ci.Info.subjectKeyIdentifier,
															Cert = certBytes,
															Key = pk,
															Password = null,
															Info = ci.Info,
															PublicSignCert = signCertBytes,
															PublicCryptCert = cryptCertBytes,
															PublicSignCertInfo = signCi.Info,
														};
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при завантаженні ключа шифрування");
				}
			}
			return this._cryptKey;
		}

		/// <summary>
		/// Builds the fallback key list from configuration entries using the same steps as
		/// GetCryptKey. An entry that fails at any step is logged and skipped, and the remaining
		/// entries are still tried.
		/// </summary>
		private async Task<List<CryptoSecretKey>> GetPreviousServerKeys()
		{
			if (this._previousServerKeys == null && this._config.PreviousServerKeys != null)
			{
				try
				{
					List<CryptoSecretKey> previousServerKeys = null;
					foreach (var k in this._config.PreviousServerKeys)
					{
						var certBytes = k.Cert != null ? Convert.FromBase64String(k.Cert) : await File.ReadAllBytesAsync(k.CertFile);
						if (certBytes != null)
						{
							var ci = this._crypto.GetCertificateInfo(certBytes, false);
							if (ci.Code != CPReturnCodes.OK)
							{
								this._logger.LogError(ci.Message);
							}
							else
							{
								var keyBytes = k.Key != null ? Convert.FromBase64String(k.Key) : await File.ReadAllBytesAsync(k.KeyFile);
								if (keyBytes != null)
								{
									var o = this._crypto.OpenSecretKey(keyBytes, String.Empty, k.Password);
									if (o.Code != CPReturnCodes.OK)
									{
										this._logger.LogError(o.Message);
									}
									else
									{
										var key = o.Keys.FirstOrDefault(x => x.Id == ci.Info.subjectKeyIdentifier);
										if (key == null)
										{
											this._logger.LogError(this._crypto.GetCPReturnCodeDescCrypto(CPReturnCodes.NO_KEY));
										}
										else
										{
											// The list is created as soon as one entry has a
											// matching key. From then on it gets cached even if
											// every LoadKeystorage fails, and after that
											// configuration is no longer re-read. If no entry gets
											// this far, nothing is cached and the next call
											// retries.
											if (previousServerKeys == null) previousServerKeys = new List<CryptoSecretKey>();

											var r = this._crypto.LoadKeystorage(key.Key, TextUtil.GetBytes(k.Password), out byte[] pk);
											if (r.Code != CPReturnCodes.OK)
											{
												this._logger.LogError(r.Message);
											}
											else
											{
												previousServerKeys.Add(new CryptoSecretKey
												{
													Id = ci.Info.subjectKeyIdentifier,
													Cert = certBytes,
													Key = pk,
													Password = null,
													Info = ci.Info
												});
											}
										}
									}
								}
							}
						}
					}
					if (previousServerKeys != null)
					{
						lock (this._syncPreviousServerKeys)
						{
							this._previousServerKeys = previousServerKeys;
						}
					}
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при завантаженні попередніх серверних ключів");
				}
			}
			return this._previousServerKeys;
		}

		/// <summary>
		/// Single path for every API call. It needs a session token first, then maps the reply: 403
		/// becomes an access-denied Error; a body with field errors becomes Invalid with one
		/// ValidationError per entry; any other failure becomes Error with the server's description
		/// or message; success deserializes the body into T.
		/// </summary>
		private async Task<Result<T>> SendAsync<T>(HttpMethod method, string url, object data = null)
		{
			var token = await this.GetSessionToken();
			if (string.IsNullOrEmpty(token))
			{
				return Result<T>.Error("Помилка при створення сесії на сервері ДП \"Дія\"");
			}
			try
			{
				var client = this._clientFactory.CreateClient(nameof(IDiiaService));
				client.Timeout = TimeSpan.FromMilliseconds(this._config.Timeout);

				var requestUri = $"https://{this._config.Host}/{url}";
				var request = new HttpRequestMessage(method, requestUri);
				string requestJson = null;
				// Only DELETE asks for any content type, since its reply may not be JSON; every
				// other method asks for application/json.
				if (method == HttpMethod.Delete)
				{
					request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));
				}
				else
				{
					request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
				}
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
				if (data != null)
				{
					requestJson = this.SerializeObject(data);
					var content = new StringContent(requestJson);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
					request.Content = content;
				}
				var response = await client.SendAsync(request);

				// The body is read before the status is checked so it can be traced and parsed for
				// error details on failure.
				var responseJson = await response.Content.ReadAsStringAsync();
				// With Trace on, full request and response bodies go to the debug log, including
				// any personal data they carry.
				if (this._config.Trace)
				{
					this._logger.LogDebug("Запит до серверу Дія {RequestUri} - {RequestJson}, \nвідповідь {StatusCode} - {ResponseJson}", requestUri, requestJson, response.StatusCode, responseJson);
				}

				if (!response.IsSuccessStatusCode)
				{
					this._logger.LogError("Помилка при виконанні запиту до серверу ДП \"Дія\", відповідь {StatusCode} {Content}", response.StatusCode, responseJson);
					if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
					{
						return Result<T>.Error("ДП \"Дія\" доступ заборонено!");
					}
					else
					{
						var obj = JsonConvert.DeserializeObject<DiiaResponseBase>(responseJson);
						if (obj?.Data?.Errors?.Count > 0)
						{
							return Result<T>.Invalid(obj.Data.Errors.Select(x =>
								new ValidationError()
								{
									Identifier = x.Field,
									ErrorMessage = x.Message,
									ErrorCode = x.Type,
								})
							.ToList());
						}
						// Falls back in order: Description, then Message, then a generic text,
						// e.g. a 500 whose body has only a message yields that message.
						return Result<T>.Error(obj?.Description ?? obj?.Message ?? $"Помилка при виконанні запиту до серверу ДП \"Дія\"");
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(responseJson))
					{
						var obj = JsonConvert.DeserializeObject<T>(responseJson);
						return Result<T>.Success(obj);
					}
					// An empty 2xx body (typical for DELETE) counts as success with default(T), so
					// callers must allow a null Value.
					return Result<T>.Success(default(T));
				}
			}
			catch (Exception ex)
			{
				// Exceptions (timeouts, network errors, JSON errors) are logged with the
				// serialized request data and end as a generic Error below.
				this._logger.LogError(ex, "Помилка при виконанні запиту до серверу ДП \"Дія\" {Method} {Url}, тіло {Data}", method, url, this.SerializeObject(data));
			}
			return Result<T>.Error("Помилка при виконанні запиту до серверу ДП \"Дія\"");
		}

		/// <summary>
		/// Fetches the archive password for a multi-sharing offer request; MultiSharingUpload needs
		/// it to open the zip.
		/// </summary>
		private async Task<Result<DiiaPasswordResponse>> GetOfferRequestPassword(string offerRequestId)
		{
			var res = await this.SendAsync<DiiaPasswordResponse>(HttpMethod.Get, $"api/v1/acquirers/offer-request/{offerRequestId}/password", new { offerRequestId });
			return res;
		}

		#region branch
		public async Task<Result<DiiaIdResponse>> CreateBranch(DiiaBranch branch)
		{
            // Fills defaults only when the caller left them null: API delivery and dynamic offer
            // requests. The passed object is modified in place.
            branch.DeliveryTypes ??= new List<string>() { "api" };
            branch.OfferRequestType ??= "dynamic";
			var res = await this.SendAsync<DiiaIdResponse>(HttpMethod.Post, $"api/v2/acquirers/branch", branch);
			return res;
		}

		public Task<Result<DiiaIdResponse>> UpdateBranch(DiiaBranch branch)
		{
			branch.DeliveryTypes ??= new List<string>() { "api" };
			branch.OfferRequestType ??= "dynamic";
			return this.SendAsync<DiiaIdResponse>(HttpMethod.Put, $"api/v2/acquirers/branch/{branch.Id}", branch);
		}

		public Task<Result<DiiaIdResponse>> DeleteBranch(string branchId)
		{
			return this.SendAsync<DiiaIdResponse>(HttpMethod.Delete, $"api/v2/acquirers/branch/{branchId}");
		}

		/// <summary>
		/// Deletes only the branches returned by one unpaged GetBranches call and stops at the
		/// first failed delete; branches already deleted stay deleted.
		/// </summary>
		public async Task<Result<DiiaResponse>> DeleteAllBranches()
		{
			var res = await this.GetBranches();
			if (!res.IsSuccess)
			{
				// Map with a null mapper is reached only for failures, so it just carries the
				// status and errors over to the new result type.
				return res.Map((Func<DiiaBranches, DiiaResponse>)null);
			}

			if (res.Value?.Total > 0 && res.Value?.Branches?.Count > 0)
			{
				//delete branch
				foreach (var item in res.Value.Branches)
				{
					var sres = await this.DeleteBranch(item.Id);
					if (!sres.IsSuccess)
					{
						return sres.Map((Func<DiiaIdResponse, DiiaResponse>)null);
					}
				}
			}

			return Result<DiiaResponse>.Success(new DiiaResponse(true));
		}

		public Task<Result<DiiaBranch>> GetBranch(string branchId)
		{
			return this.SendAsync<DiiaBranch>(HttpMethod.Get, $"api/v2/acquirers/branch/{branchId}");
		}

		/// <summary>
		/// skip and limit are appended as query parameters only when given, e.g. skip 20, limit 10
		/// gives api/v2/acquirers/branches?skip=20&amp;limit=10.
		/// </summary>
		public Task<Result<DiiaBranches>> GetBranches(int? skip = null, int? limit = null)
		{
			var url = $"api/v2/acquirers/branches";
			if (skip != null)
			{
				url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, "skip", skip.Value.ToString());
			}
			if (limit != null)
			{
				url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, "limit", limit.Value.ToString());
			}
			return this.SendAsync<DiiaBranches>(HttpMethod.Get, url);
		}
		#endregion

		#region offer
		public Task<Result<DiiaIdResponse>> CreateOffer(string branchId, DiiaOffer offer)
		{
			return this.SendAsync<DiiaIdResponse>(HttpMethod.Post, $"api/v1/acquirers/branch/{branchId}/offer", offer);
		}

		public Task<Result<DiiaIdResponse>> DeleteOffer(string branchId, string offerId)
		{
			return this.SendAsync<DiiaIdResponse>(HttpMethod.Delete, $"api/v1/acquirers/branch/{branchId}/offer/{offerId}");
		}

		/// <summary>
		/// Same paging rule as GetBranches, scoped to one branch.
		/// </summary>
		public Task<Result<DiiaOffers>> GetOffers(string branchId, int? skip = null, int? limit = null)
		{
			var url = $"api/v1/acquirers/branch/{branchId}/offers";
			if (skip != null)
			{
				url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, "skip", skip.Value.ToString());
			}
			if (limit != null)
			{
				url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, "limit", limit.Value.ToString());
			}
			return this.SendAsync<DiiaOffers>(HttpMethod.Get, url);
		}

		/// <summary>
		/// Finds a branch suited to the action, or creates one from configuration. For none it
		/// wants a branch without DiiaId scopes; for auth or signing it wants one whose DiiaId
		/// scopes list the action name.
		/// </summary>
		private async Task<Result<string>> GetDefaultBranchId(DiiaIdAction action = DiiaIdAction.none)
		{
			var bres = await this.GetBranches();
			if (!bres.IsSuccess)
			{
				return bres.Map((Func<DiiaBranches, string>)null);
			}

			DiiaBranch branch = null;
			if (bres.Value?.Total > 0 && bres.Value?.Branches?.Count > 0)
			{
				if (action == DiiaIdAction.none)
				{
					// Only the first page of branches is searched, because GetBranches is called
					// without paging.
					branch = bres.Value.Branches.FirstOrDefault(x => x.Scopes?.DiiaId == null || x.Scopes?.DiiaId.Count == 0);
				}
				else
				{
					branch = bres.Value.Branches.FirstOrDefault(x => x.Scopes?.DiiaId?.Contains(action.ToString()) == true);
				}
			}
			if (branch != null)
			{
				return Result<string>.Success(branch.Id);
			}

			if (this._config.DefaultBranch == null)
			{
				return Result<string>.Error("Відділення для автоматичного створення відсутнє");
			}
			// The JSON round trip clones the configured branch, so the scope changes below never
			// alter the shared configuration object.
			branch = JsonConvert.DeserializeObject<DiiaBranch>(JsonConvert.SerializeObject(this._config.DefaultBranch));
			if (action == DiiaIdAction.auth)
			{
				branch.Scopes = new DiiaBranchScopes() { DiiaId = new List<string>() { DiiaIdAction.auth.ToString() } };
			}
			else if (action == DiiaIdAction.hashedFilesSigning)
			{
				branch.Scopes = new DiiaBranchScopes() { DiiaId = new List<string>() { DiiaIdAction.hashedFilesSigning.ToString() } };
			}
			var cres = await this.CreateBranch(branch);
			if (!cres.IsSuccess)
			{
				return cres.Map((Func<DiiaIdResponse, string>)null);
			}

			return Result<string>.Success(cres.Value.Id);
		}

		/// <summary>
		/// Finds or creates the offer to use in a branch. Plain sharing offers are matched by
		/// document scope; auth and signing offers are matched by DiiaId scope and by the name of
		/// the configured default offer.
		/// </summary>
		private async Task<Result<string>> GetDefaultOfferId(string branchId, DiiaIdAction action = DiiaIdAction.none, string documentType = null)
		{
			var ofres = await this.GetOffers(branchId);
			if (!ofres.IsSuccess)
			{
				return ofres.Map((Func<DiiaOffers, string>)null);
			}

			DiiaOffer offer = null;
			if (ofres.Value?.Total > 0 && ofres.Value?.Offers?.Count > 0)
			{
				if (action == DiiaIdAction.none)
				{
					// Without a document type, any offer with no DiiaId scope qualifies. With one,
					// the offer's Sharing must be exactly that single type. Among candidates, the
					// one sharing the most types wins: offers sharing [internal-passport,
					// taxpayer-card] and [internal-passport] give the first when no type is asked.
					offer = ofres.Value.Offers
						.FindAll(x => (x.Scopes?.DiiaId == null || x.Scopes?.DiiaId.Count == 0)
							&& ((!string.IsNullOrEmpty(documentType) && x.Scopes?.Sharing?.Contains(documentType) == true && x.Scopes?.Sharing?.Count == 1)
								|| string.IsNullOrEmpty(documentType)))
						.OrderByDescending(x => x.Scopes?.Sharing?.Count ?? 0)
						.FirstOrDefault();
				}
				else if (action == DiiaIdAction.auth)
				{
					// A missing DefaultAuthOffer compares against null, so only offers whose Name
					// is also null can match.
					offer = ofres.Value.Offers.FirstOrDefault(x => x.Scopes?.DiiaId?.Contains(action.ToString()) == true && x.Name == this._config.DefaultAuthOffer?.Name);
				}
				else if (action == DiiaIdAction.hashedFilesSigning)
				{
					offer = ofres.Value.Offers.FirstOrDefault(x => x.Scopes?.DiiaId?.Contains(action.ToString()) == true && x.Name == this._config.DefaultSignOffer?.Name);
				}
			}
			if (offer != null)
			{
				return Result<string>.Success(offer.Id);
			}

			if (action == DiiaIdAction.auth)
			{
				if (this._config.DefaultAuthOffer != null)
				{
					// The configured offer is cloned through JSON before its scopes are
					// overwritten, so the configuration is not mutated.
					offer = JsonConvert.DeserializeObject<DiiaOffer>(JsonConvert.SerializeObject(this._config.DefaultAuthOffer));
					offer.Scopes = new DiiaOfferScopes() { DiiaId = new List<string>() { DiiaIdAction.auth.ToString() } };
				}
			}
			else if (action == DiiaIdAction.hashedFilesSigning)
			{
				if (this._config.DefaultSignOffer != null)
				{
					offer = JsonConvert.DeserializeObject<DiiaOffer>(JsonConvert.SerializeObject(this._config.DefaultSignOffer));
					offer.Scopes = new DiiaOfferScopes() { DiiaId = new List<string>() { DiiaIdAction.hashedFilesSigning.ToString() } };
				}
			}
			else
			{
				offer = JsonConvert.DeserializeObject<DiiaOffer>(JsonConvert.SerializeObject(this._config.DefaultOffer));
				if (!string.IsNullOrEmpty(documentType))
				{
					offer.Scopes = new DiiaOfferScopes() { Sharing = new List<string>() { documentType } };
				}
			}
			// Reached for auth or signing when no matching offer exists and no default for that
			// action is configured.
			if (offer == null)
			{
				return Result<string>.Error("Послуга для автоматичного створення відсутня");
			}

			var cres = await this.CreateOffer(branchId, offer);
			if (!cres.IsSuccess)
			{
				return cres.Map((Func<DiiaIdResponse, string>)null);
			}

			return Result<string>.Success(cres.Value.Id);
		}
		#endregion

		/// <summary>
		/// Fills the branch from the default branch when missing, then asks the store for the
		/// request id, which may reuse the id passed in, before posting. The id is copied onto the
		/// response so the caller can later fetch the uploaded documents with it.
		/// </summary>
		public async Task<Result<DiiaResponse>> DocumentRequest(DiiaDocumentRequest request, long? userId = null, string sessionId = null)
		{
			if (string.IsNullOrEmpty(request.BranchId))
			{
				var result = await this.GetDefaultBranchId();
				if (!result.IsSuccess)
				{
					return result.Map((Func<string, DiiaResponse>)null);
				}
				request.BranchId = result.Value;
			}

			request.RequestId = await this._store.GetRequestId(userId, sessionId, request.RequestId);

			var response = await this.SendAsync<DiiaResponse>(HttpMethod.Post, $"api/v1/acquirers/document-request", request);
			if (response?.Value != null)
			{
				response.Value.RequestId = request.RequestId;
			}
			return response;
		}

		/// <summary>
		/// Resolves branch and offer as needed for the action and document type, registers a
		/// request id, and posts a dynamic offer request. The deeplink reply is then extended with
		/// a proxy link and the polling timeouts from configuration for the client.
		/// </summary>
		public async Task<Result<DiiaDeeplinkResponse>> OfferRequest(string branchId, DiiaOfferRequest request, long? userId = null, string sessionId = null, DiiaIdAction action = DiiaIdAction.none, string documentType = null)
		{
			if (string.IsNullOrEmpty(branchId))
			{
				var result = await this.GetDefaultBranchId(action);
				if (!result.IsSuccess)
				{
					return result.Map((Func<string, DiiaDeeplinkResponse>)null);
				}
				branchId = result.Value;
			}

			if (string.IsNullOrEmpty(request.OfferId))
			{
				var result = await this.GetDefaultOfferId(branchId, action, documentType);
				if (!result.IsSuccess)
				{
					return result.Map((Func<string, DiiaDeeplinkResponse>)null);
				}
				request.OfferId = result.Value;
			}

			request.RequestId = await this._store.GetRequestId(userId, sessionId, request.RequestId);
			// A store that cannot produce an id stops the call here; DocumentRequest has no such
			// check.
			if (request.RequestId == null)
			{
				return Result<DiiaDeeplinkResponse>.Error("Помилка при створенні нового запиту");
			}

			var response = await this.SendAsync<DiiaDeeplinkResponse>(HttpMethod.Post, $"api/v2/acquirers/branch/{branchId}/offer-request/dynamic", request);
			if (response?.Value != null)
			{
				response.Value.Proxylink = this._config.BuildProxylink(response.Value.Deeplink);
				response.Value.RequestId = request.RequestId;
				response.Value.DeeplinkTimeout = this._config.DeeplinkTimeout;
				response.Value.MaxSleepTimeout = this._config.MaxSleepTimeout;
				response.Value.MinSleepTimeout = this._config.MinSleepTimeout;
			}
			return response;
		}

		/// <summary>
		/// The request id sent to the service is the Base64 hash of the caller's id, or of a new
		/// GUID when none is given. ActionUpload later saves the auth signature under the id echoed
		/// back, and GetAuthSign looks it up by that same value.
		/// </summary>
		public async Task<Result<DiiaDeeplinkResponse>> AuthOfferRequest(string branchId, DiiaOfferRequest request, long? userId = null, string sessionId = null)
		{
			var requestId = request.RequestId ?? Guid.NewGuid().ToString();
			var hash = CSPLibNET.CSP.HashBlockData(System.Text.Encoding.UTF8.GetBytes(requestId));
			request.RequestId = Convert.ToBase64String(hash);

			// A null branch forces the default branch lookup for the auth scope.
			return await this.OfferRequest(null, request, userId, sessionId, DiiaIdAction.auth);
		}

		/// <summary>
		/// Decrypts a service envelope with the current server key, or with a previous server key
		/// when the message was encrypted for an older certificate. The current key's public
		/// encryption certificate is always passed as the sender certificate.
		/// </summary>
		public async Task<CryptoDecryptResult> Decrypt(byte[] data, DiiaCryptKey cryptKey)
		{
			int envelopeType = this._crypto.GetEnvelopeType(data);
			// Only envelope type 2 is decrypted; any other type is returned unchanged in Data with
			// no error code set.
			if (envelopeType == 2)
			{
				var r = this._crypto.GetCryptInfo(data, out List<UACertificateInfo> cryptInfoList);
				if (r.Code != CPReturnCodes.OK)
				{
					return new CryptoDecryptResult
					{
						Code = r.Code,
						Message = r.Message
					};
				}
				// When the recipient list is null, the current key is used without checking it.
				if (cryptInfoList != null && !cryptInfoList.Any(x => this._crypto.IsCryptCert(cryptKey.Info, x)))
				{
					var previousServerKeys = await this.GetPreviousServerKeys();
					// Picks the first previous key whose certificate appears among the envelope's
					// recipients.
					var key = previousServerKeys?.FirstOrDefault(x => cryptInfoList.Any(y => this._crypto.IsCryptCert(x.Info, y)));
					if (key == null)
					{
						return new CryptoDecryptResult
						{
							Code = CPReturnCodes.NO_KEY,
							Message = "Ключ на який зашифроване повідомлення відсутній в системі",
						};
					}
					else
					{
						return this._crypto.CadesDecrypt(data, key.Cert, key.Key, key.Password, cryptKey.PublicCryptCert);
					}
				}
				else
				{
					return this._crypto.CadesDecrypt(data, cryptKey.Cert, cryptKey.Key, cryptKey.Password, cryptKey.PublicCryptCert);
				}
			}
			else
			{
				return new CryptoDecryptResult
				{
					Data = data
				};
			}
		}

		/// <summary>
		/// Verifies a CAdES signature and returns the signed content in outBuf. It also requires
		/// that one embedded certificate match publicCert on subject key identifier, serial number
		/// and issuer, so a valid signature by anyone else still fails with INVALID_ARGUMENT.
		/// </summary>
		private CryptoResult CheckSign(byte[] inBuf, UACertificateInfo publicCert, out byte[] outBuf)
		{
			var r = this._crypto.CadesCheckSign(inBuf, true,
				out List<byte[]> certificates,
				out UATSInfo tSInfo,
				out List<UATSInfo> listTSInfo,
				out List<UAOCSPCertInfo> listOCSP_Info,
				out outBuf);
			if (r.Code != CPReturnCodes.OK)
			{
				return r;
			}
			else if (certificates == null || outBuf == null)
			{
				return new CryptoResult(CPReturnCodes.INVALID_ARGUMENT, this._crypto.GetCPReturnCodeDescCrypto(CPReturnCodes.INVALID_ARGUMENT));
			}
			else
			{
				foreach (var c in certificates)
				{
					var ci = this._crypto.GetCertificateInfo(c, false);
					// A certificate that cannot be parsed aborts the check at once, even if a
					// later certificate would have matched.
					if (ci.Code != CPReturnCodes.OK)
					{
						return new CryptoResult(ci);
					}
					else if (ci.Info.subjectKeyIdentifier == publicCert.subjectKeyIdentifier
						&& ci.Info.serialNumber == publicCert.serialNumber
						&& ci.Info.issuerID == publicCert.issuerID)
					{
						return r;
					}
				}

				return new CryptoResult(CPReturnCodes.INVALID_ARGUMENT, this._crypto.GetCPReturnCodeDescCrypto(CPReturnCodes.INVALID_ARGUMENT));
			}
		}

		/// <summary>
		/// Generic failure result returned by every upload path; a fresh Result is built on each
		/// access.
		/// </summary>
		private static Result<DiiaDocRequest> UploadError => Result<DiiaDocRequest>.Error("Помилка при обробці запиту від ДП \"Дія\"");

		/// <summary>
		/// Handles auth and signing callbacks, where encodeData is Base64 JSON and not an encrypted
		/// envelope. An action other than the two known ones saves nothing and still returns the
		/// request as success.
		/// </summary>
		private async Task<Result<DiiaDocRequest>> ActionUpload(DiiaDocRequest request, string action, string encodeData)
		{
			try
			{
				var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodeData));
				if (string.Equals(action, DiiaIdAction.hashedFilesSigning.ToString()))
				{
					var data = JsonConvert.DeserializeObject<DiiaSignedItems>(json);
					if (data?.SignedItems?.Count > 0)
					{
						// Each signed item is saved in its own store call, so a failure partway
						// leaves the earlier items saved.
						foreach (var item in data.SignedItems)
						{
							var doc = new DiiaDocument
							{
								Type = action,
								FileName = item.Name,
								FileData = Convert.FromBase64String(item.Signature),
								Metadata = JsonConvert.SerializeObject(new { }),
							};
							await this._store.SaveDocs(request, new List<DiiaDocument> { doc });
							this._logger.LogInformation("Збережено запит на підпис з мобільному застосунку Дія {FileName}", doc.FileName);
						}
					}
				}
				else if (string.Equals(action, DiiaIdAction.auth.ToString()))
				{
					var data = JsonConvert.DeserializeObject<DiiaAuth>(json);
					if (data != null)
					{
						var doc = new DiiaDocument
						{
							Type = action,
							FileName = data.RequestId,
							FileData = Convert.FromBase64String(data.Signature),
							Metadata = JsonConvert.SerializeObject(new { }),
						};
						await this._store.SaveDocs(request, new List<DiiaDocument> { doc });
						this._logger.LogInformation("Збережено запит на авторизацію з мобільному застосунку Дія {FileName}", doc.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Помилка при завантаженні з мобільному застосунку Дія, {EncodeData}", encodeData);
				return UploadError;
			}
			// Converted implicitly into a successful Result carrying the stored request info.
			return request;
		}

		/// <summary>
		/// Single-document upload. The order is: decrypt and verify the metadata, decrypt and
		/// verify the document, attach the metadata section for its type, optionally merge the
		/// client's detached signature, then save. Any failure returns UploadError.
		/// </summary>
		private async Task<Result<DiiaDocRequest>> FileUpload(DiiaDocRequest request, string encodeData, string encryptedFileName, byte[] encryptedFile, byte[] p7sFile)
		{
			try
			{
				var cryptKey = await this.GetCryptKey();
				if (cryptKey == null)
				{
					this._logger.LogError("Помилка при завантаженні ключа для розшифрування документів з мобільному застосунку Дія");
					return UploadError;
				}
				var cd = await this.Decrypt(Convert.FromBase64String(encodeData), cryptKey);
				if (cd.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при розшифруванні метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cd.Message, encodeData);
					return UploadError;
				}
				// The metadata must be signed by the configured public signing certificate; origin
				// receives the unsigned JSON.
				var cs = this.CheckSign(cd.Data, cryptKey.PublicSignCertInfo, out byte[] origin);
				if (cs.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при перевірці підпису метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cs.Message, Convert.ToBase64String(cd.Data));
					return UploadError;
				}
				var json = System.Text.Encoding.UTF8.GetString(origin);
				DiiaMetadata metadata;
				try
				{
					metadata = JsonConvert.DeserializeObject<DiiaMetadata>(json);
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при десеріалізації метаданих з мобільному застосунку Дія {Message}, {Json}", cd.Message, json);
					return UploadError;
				}

				//Документ, який користувач підписав на мобільному пристрої
				cd = await this.Decrypt(encryptedFile, cryptKey);
				if (cd.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при розшифруванні документа {FileName} з мобільному застосунку Дія {Message}", encryptedFileName, cd.Message);
					return UploadError;
				}
				cs = this.CheckSign(cd.Data, cryptKey.PublicSignCertInfo, out byte[] _);
				if (cs.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при перевірці підпису на документі {FileName} з мобільному застосунку Дія {Message}", encryptedFileName, cs.Message);
					return UploadError;
				}

				// Only the first listed document type is used. Its metadata section gets the
				// encrypted file name so the saved metadata refers to the stored file; an unknown
				// type saves the document with null Metadata.
				var type = metadata.DocumentTypes.FirstOrDefault();
				object meta = null;
				switch (type)
				{
					case "internal-passport":
						metadata.Data.InternalPassport.FileName = encryptedFileName;
						meta = metadata.Data.InternalPassport;
						break;
					case "foreign-passport":
						metadata.Data.ForeignPassport.FileName = encryptedFileName;
						meta = metadata.Data.ForeignPassport;
						break;
					case "taxpayer-card":
						metadata.Data.TaxPayerCard.FileName = encryptedFileName;
						meta = metadata.Data.TaxPayerCard;
						break;
					case "residence-permit-permanent":
						metadata.Data.ResidencePermitPermanent.FileName = encryptedFileName;
						meta = metadata.Data.ResidencePermitPermanent;
						this._logger.LogInformation("Метадані е-посвідка на постійне проживання з мобільному застосунку Дія {Json}", json);
						break;
					case "residence-permit-temporary":
						metadata.Data.ResidencePermitTemporary.FileName = encryptedFileName;
						meta = metadata.Data.ResidencePermitTemporary;
						this._logger.LogInformation("Метадані е-посвідка на тимчасове проживання з мобільному застосунку Дія {Json}", json);
						break;
				}
				var dd = new DiiaDocument
				{
					Type = type,
					FileName = encryptedFileName,
					FileData = cd.Data,
					Metadata = meta != null ? JsonConvert.SerializeObject(meta) : null,
				};

				// The service-signed document is split into content and signatures, the client
				// signature is appended, and the merged container replaces FileData. The client
				// signature is not checked against any certificate here.
				if (p7sFile != null)
				{
					var p7s = this._crypto.P7SFromCades(dd.FileData);
					if (p7s.Code != CPReturnCodes.OK)
					{
						this._logger.LogError("Помилка при конвертації клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", dd.FileName, p7s.Message);
						return UploadError;
					}
					p7s.P7SList.Add(p7sFile);
					var merge = this._crypto.MergeSignedData(p7s.Origin, p7s.P7SList, true);
					if (merge.Code != CPReturnCodes.OK)
					{
						this._logger.LogError("Помилка при додаванні клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", dd.FileName, merge.Message);
						return UploadError;
					}
					dd.FileData = merge.Data;
				}

				await this._store.SaveDocs(request, new List<DiiaDocument> { dd });

				this._logger.LogInformation("Збережено документ з мобільному застосунку Дія {FileName}", dd.FileName);
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Помилка при завантаженні документів з мобільному застосунку Дія");
				return UploadError;
			}
			return request;
		}

		/// <summary>
		/// Multi-document upload. Files ending in .p7e are the encrypted documents, files ending in
		/// .p7s are client signatures, and files with other endings are ignored. Each .p7e is
		/// decrypted, verified, matched to its metadata and saved on its own, so an error on a
		/// later file leaves earlier files stored.
		/// </summary>
		private async Task<Result<DiiaDocRequest>> FilesUpload(DiiaDocRequest request, string encodeData, List<DiiaDocument> docs)
		{
			try
			{
				var cryptKey = await this.GetCryptKey();
				if (cryptKey == null)
				{
					this._logger.LogError("Помилка при завантаженні ключа для розшифрування документів з мобільному застосунку Дія");
					return UploadError;
				}
				var cd = await this.Decrypt(Convert.FromBase64String(encodeData), cryptKey);
				if (cd.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при розшифруванні метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cd.Message, encodeData);
					return UploadError;
				}
				var cs = this.CheckSign(cd.Data, cryptKey.PublicSignCertInfo, out byte[] origin);
				if (cs.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при перевірці підпису метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cs.Message, Convert.ToBase64String(cd.Data));
					return UploadError;
				}
				var json = System.Text.Encoding.UTF8.GetString(origin);
				DiiaOfferMetadata metadata;
				try
				{
					metadata = JsonConvert.DeserializeObject<DiiaOfferMetadata>(json);
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при десеріалізації метаданих з мобільному застосунку Дія {Message}, {Json}", cd.Message, json);
					return UploadError;
				}

				if (docs == null || docs.Count == 0)
				{
					this._logger.LogError("Помилка при імпорті документів з мобільному застосунку Дія. Документи відсутні {EncodeData}", Convert.ToBase64String(origin));
					return UploadError;
				}

				//p7s
				var p7sList = docs.FindAll(x => x.FileName.EndsWith(".p7s", StringComparison.InvariantCultureIgnoreCase));

				//документи, які користувач підписав на мобільному пристрої
				foreach (var doc in docs.FindAll(x => x.FileName.EndsWith(".p7e", StringComparison.InvariantCultureIgnoreCase)))
				{
					cd = await this.Decrypt(doc.FileData, cryptKey);
					if (cd.Code != CPReturnCodes.OK)
					{
						this._logger.LogError("Помилка при розшифруванні документа {FileName} з мобільному застосунку Дія {Message}", doc.FileName, cd.Message);
						return UploadError;
					}
					cs = this.CheckSign(cd.Data, cryptKey.PublicSignCertInfo, out _);
					if (cs.Code != CPReturnCodes.OK)
					{
						this._logger.LogError("Помилка при перевірці підпису на документі {FileName} з мобільному застосунку Дія {Message}", doc.FileName, cs.Message);
						return UploadError;
					}
					else
					{
						// From here on FileData holds the decrypted, still service-signed content,
						// which is what gets stored.
						doc.FileData = cd.Data;
					}
					object meta = null;
					switch (doc.Type)
					{
						case "internal-passport":
							// Metadata entries are matched by the encrypted file name within the
							// list for the form field's type; a missing entry saves an empty JSON
							// object.
							meta = metadata.Data.InternalPassport?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "foreign-passport":
							meta = metadata.Data.ForeignPassport?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "taxpayer-card":
							meta = metadata.Data.TaxPayerCard?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "residence-permit-permanent":
							meta = metadata.Data.ResidencePermitPermanent?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "residence-permit-temporary":
							meta = metadata.Data.ResidencePermitTemporary?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
					}
					doc.Metadata = JsonConvert.SerializeObject(meta ?? new { });

					// p7s клієнта
					var p7sSign = p7sList.FirstOrDefault(x => doc.FileName.StartsWith(x.FileName));
					if (p7sSign != null)
					{
						if (this._config.Trace)
						{
							this._logger.LogDebug("Підпис клієнта {FileName}, {Type}", p7sSign.FileName, p7sSign.Type);
						}
						var p7s = this._crypto.P7SFromCades(doc.FileData);
						if (p7s.Code != CPReturnCodes.OK)
						{
							this._logger.LogError("Помилка при конвертації клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", doc.FileName, p7s.Message);
							return UploadError;
						}
						p7s.P7SList.Add(p7sSign.FileData);
						var merge = this._crypto.MergeSignedData(p7s.Origin, p7s.P7SList, true);
						if (merge.Code != CPReturnCodes.OK)
						{
							this._logger.LogError("Помилка при додаванні клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", doc.FileName, merge.Message);
							return UploadError;
						}
						doc.FileData = merge.Data;
					}

					await this._store.SaveDocs(request, new List<DiiaDocument> { doc });

					this._logger.LogInformation("Збережено документ з мобільному застосунку Дія {FileName}", doc.FileName);
				}
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Помилка при завантаженні документів з мобільному застосунку Дія");
				return UploadError;
			}
			return request;
		}

		/// <summary>
		/// Archive upload. The signed encodeData yields the offer request id, which is used to
		/// fetch the zip password. Inside the zip, metadata.json* holds signed metadata and every
		/// other .p7s entry is a document or a client signature for it. Entries are grouped by name
		/// and saved one group at a time.
		/// </summary>
		private async Task<Result<DiiaDocRequest>> MultiSharingUpload(DiiaDocRequest request, string encodeData, byte[] zipFile)
		{
			try
			{
				var cryptKey = await this.GetCryptKey();
				if (cryptKey == null)
				{
					this._logger.LogError("Помилка при завантаженні ключа для розшифрування документів з мобільному застосунку Дія");
					return UploadError;
				}
				var cd = await this.Decrypt(Convert.FromBase64String(encodeData), cryptKey);
				if (cd.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при розшифруванні метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cd.Message, encodeData);
					return UploadError;
				}
				var cs = this.CheckSign(cd.Data, cryptKey.PublicSignCertInfo, out byte[] origin);
				if (cs.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при перевірці підпису метаданих з мобільному застосунку Дія {Message}, {EncodeData}", cs.Message, Convert.ToBase64String(cd.Data));
					return UploadError;
				}
				var json = System.Text.Encoding.UTF8.GetString(origin);
				// Only the offer request id is needed from this first metadata; the per-document
				// metadata comes from the archive below.
				var mt = JsonConvert.DeserializeObject<DiiaMultiSharingMetadata>(json);

				var pwd = await this.GetOfferRequestPassword(mt.OfferRequestId);
				if (!pwd.IsSuccess)
				{
					this._logger.LogError("Помилка при запиті паролю на архів з мобільному застосунку Дія, {OfferRequestId}", mt.OfferRequestId);
					return UploadError;
				}
				byte[] metadataData = null;
				var docs = new List<DiiaDocument>();
				// Entries that are neither directories nor .p7s files are skipped.
				using (var zip = new ZipFile(new MemoryStream(zipFile)) { Password = pwd.Value.Password })
				{
					foreach (ZipEntry entry in zip)
					{
						if (entry.IsDirectory)
						{
						}
						else if (entry.Name.EndsWith(".p7s", StringComparison.InvariantCultureIgnoreCase))
						{
							using (var reader = new StreamReader(zip.GetInputStream(entry)))
							{
								if (entry.Name.StartsWith("metadata.json", StringComparison.InvariantCultureIgnoreCase))
								{
									// The metadata entry is stored as Base64 text and decoded
									// here, while the document entries are copied as raw bytes.
									metadataData = Convert.FromBase64String(await reader.ReadToEndAsync());
								}
								else
								{
									using (var ms = new MemoryStream())
									{
										await reader.BaseStream.CopyToAsync(ms);

										var doc = new DiiaDocument
										{
											FileName = entry.Name,
											FileData = ms.ToArray()
										};
										// The document type comes from the entry name prefix; a
										// name matching none of the prefixes keeps a null Type and
										// therefore gets empty metadata later.
										if (doc.FileName.StartsWith("internal-passport"))
											doc.Type = "internal-passport";
										else if (doc.FileName.StartsWith("foreign-passport"))
											doc.Type = "foreign-passport";
										else if (doc.FileName.StartsWith("taxpayer-card"))
											doc.Type = "taxpayer-card";
										else if (doc.FileName.StartsWith("residence-permit-permanent"))
											doc.Type = "residence-permit-permanent";
										else if (doc.FileName.StartsWith("residence-permit-temporary"))
											doc.Type = "residence-permit-temporary";

										docs.Add(doc);
									}
								}
							}
						}
					}
				}
				if (metadataData == null)
				{
					this._logger.LogError("Відсутній файл з метаданими в архіві з мобільного застосунку Дія, {Zip}", Convert.ToBase64String(zipFile));
					return UploadError;
				}
				if (docs.Count == 0)
				{
					this._logger.LogError("Відстуні файли p7s в архіві з мобільного застосунку Дія, {Zip}", Convert.ToBase64String(zipFile));
					return UploadError;
				}

				// The archive metadata is signed but not encrypted, so it is verified directly
				// without Decrypt.
				cs = this.CheckSign(metadataData, cryptKey.PublicSignCertInfo, out origin);
				if (cs.Code != CPReturnCodes.OK)
				{
					this._logger.LogError("Помилка при перевірці підпису метаданих в архіві з мобільного застосунку Дія {Message}, {Zip}", cs.Message, Convert.ToBase64String(zipFile));
					return UploadError;
				}
				json = System.Text.Encoding.UTF8.GetString(origin);
				DiiaOfferMetadata metadata;
				try
				{
					metadata = JsonConvert.DeserializeObject<DiiaOfferMetadata>(json);
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при десеріалізації метаданих з мобільному застосунку Дія {Message}, {Json}", cd.Message, json);
					return UploadError;
				}

				foreach (var group in docs.GroupBy(x => x.FileName))
				{
					DiiaDocument doc = null;
					CryptoP7SResult p7s = null;
					// Entries sharing one name are ordered by size. The first one becomes the
					// stored document and must carry the service signature; each smaller one is
					// appended as a client signature.
					foreach (var item in group.OrderByDescending(x => x.FileData.Length)) //найбільший - приватний
					{
						if (doc == null)
						{
							doc = item;
							cs = this.CheckSign(doc.FileData, cryptKey.PublicSignCertInfo, out _);
							if (cs.Code != CPReturnCodes.OK)
							{
								this._logger.LogError("Помилка при перевірці підпису на документі {FileName} з мобільному застосунку Дія {Message}", doc.FileName, cs.Message);
								return UploadError;
							}

							p7s = this._crypto.P7SFromCades(item.FileData);
							if (p7s.Code != CPReturnCodes.OK)
							{
								this._logger.LogError("Помилка при конвертації клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", doc.FileName, p7s.Message);
								return UploadError;
							}
						}
						else // p7s клієнта
						{
							if (this._config.Trace)
							{
								this._logger.LogDebug("Підпис клієнта {FileName}, {Type}", item.FileName, item.Type);
							}
							p7s.P7SList.Add(item.FileData);
						}
					}
					if (p7s == null)
					{
						this._logger.LogError("Помилка при додаванні клієнтського підпису до документу {FileName} з мобільному застосунку Дія", group.Key);
						return UploadError;
					}

					// Merging happens only when the list holds more than one signature, whether
					// from the document itself or from added client entries; otherwise the
					// service-signed bytes are stored as they are.
					if (p7s.P7SList.Count > 1)
					{
						var merge = this._crypto.MergeSignedData(p7s.Origin, p7s.P7SList, true);
						if (merge.Code != CPReturnCodes.OK)
						{
							this._logger.LogError("Помилка при додаванні клієнтського підпису до документу {FileName} з мобільному застосунку Дія {Message}", doc.FileName, merge.Message);
							return UploadError;
						}
						doc.FileData = merge.Data;
					}

					object meta = null;
					switch (doc.Type)
					{
						case "internal-passport":
							meta = metadata.Data.InternalPassport?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "foreign-passport":
							meta = metadata.Data.ForeignPassport?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "taxpayer-card":
							meta = metadata.Data.TaxPayerCard?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "residence-permit-permanent":
							meta = metadata.Data.ResidencePermitPermanent?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
						case "residence-permit-temporary":
							meta = metadata.Data.ResidencePermitTemporary?.FirstOrDefault(x => x.FileName == doc.FileName);
							break;
					}
					doc.Metadata = JsonConvert.SerializeObject(meta ?? new { });
					await this._store.SaveDocs(request, new List<DiiaDocument> { doc });
					this._logger.LogInformation("Збережено документ з мобільному застосунку Дія {FileName} за сценарієм Мультишеринг", doc.FileName);
				}
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Помилка при завантаженні документів з мобільному застосунку Дія за сценарієм Мультишеринг");
				return UploadError;
			}
			return request;
		}

		/// <summary>
		/// Form files carry Base64 text, not raw bytes; the decoded bytes are returned, or null
		/// when no file was sent.
		/// </summary>
		private static async Task<byte[]> GetFileData(IFormFile file)
		{
			if (file == null) return null;
			using (var stream = file.OpenReadStream())
			using (var reader = new StreamReader(stream))
			{
				return Convert.FromBase64String(await reader.ReadToEndAsync());
			}
		}

		/// <summary>
		/// Entry point for the service's callbacks. The request must carry a trace id that the
		/// store knows. The handler is then chosen in fixed order: action header, multi-sharing
		/// archive, single encrypted file, or all remaining files. Every failure ends as
		/// UploadError, and the caller gets no exception.
		/// </summary>
		public async Task<Result<DiiaDocRequest>> Upload(HttpRequest httpRequest)
		{
			try
			{
				// When the header is absent, FirstOrDefault yields a default pair whose Value is
				// empty, so the check below catches it.
				var requestId = httpRequest.Headers
					?.FirstOrDefault(x => string.Equals(x.Key, "X-Document-Request-Trace-Id", StringComparison.InvariantCultureIgnoreCase))
					.Value;

				if (string.IsNullOrEmpty(requestId))
				{
					this._logger.LogWarning("Несанкціонований запит від ДП \"Дія\". X-Document-Request-Trace-Id (requestId) відсутній в запиті");
					return Result<DiiaDocRequest>.Error("Ідентифікатор запиту відсутній!");
				}

				// Only ids created earlier through DocumentRequest or OfferRequest are found here;
				// unknown ids are rejected as unauthorized.
				var request = await this._store.GetRequestInfo(requestId);
				if (request == null)
				{
					this._logger.LogWarning("Несанкціонований запит від ДП \"Дія\". {RequestId} відсутній в системі", requestId);
					return Result<DiiaDocRequest>.Error("Ідентифікатор запиту відсутній в системі!");
				}

				var action = httpRequest.Headers
					?.FirstOrDefault(x => string.Equals(x.Key, "X-Diia-Id-Action", StringComparison.InvariantCultureIgnoreCase))
					.Value;


				var scope = new Dictionary<string, object>()
				{
					{ "RequestId", requestId },
					{ "Action", action },
					{ "ContentType", httpRequest.ContentType },
				};
				string encodeData = null;
				// With Trace on, every form field except encodeData and a description of every
				// file go into the logging scope; encodeData is left out, possibly because of its
				// size.
				if (this._config.Trace && httpRequest.HasFormContentType)
				{
					foreach (var item in httpRequest.Form)
					{
						if (item.Key != "encodeData")
						{
							scope.Add($"Form_{item.Key}", item.Value);
						}
					}
					if ((httpRequest.Form.Files?.Count ?? 0) > 0)
					{
						scope.Add($"FilesCount", httpRequest.Form.Files?.Count);
						for (int i = 0; i < httpRequest.Form.Files.Count; i++)
						{
							scope.Add($"File_{i}", $"Name={httpRequest.Form.Files[i].Name}, FileName={httpRequest.Form.Files[i].FileName}, Length={httpRequest.Form.Files[i].Length}, ContentType={httpRequest.Form.Files[i].ContentType}");
						}
					}
				}

				using (this._logger.BeginScope(scope))
				{
					this._logger.LogInformation("Запит від ДП \"Дія\" {RequestId}", requestId);

					try
					{
						// Form content types are parsed by ASP.NET Core; any other content type is
						// read section by section as multipart, with the same dispatch order.
						if (httpRequest.HasFormContentType)
						{
							encodeData = httpRequest.Form["encodeData"];
							if (!string.IsNullOrEmpty(action))
							{
								// An action header takes priority over any files in the request.
								return await this.ActionUpload(request, action, encodeData); //hashedFilesSigning or auth
							}

							var multiSharingFile = httpRequest.Form.Files[MultiSharingName];
							if (multiSharingFile != null)
							{
								return await this.MultiSharingUpload(request, encodeData, await GetFileData(multiSharingFile));
							}
							else if (httpRequest.Form.ContainsKey("encryptedFileName"))
							{
								string encryptedFileName = httpRequest.Form["encryptedFileName"];
								var encryptedFile = await GetFileData(httpRequest.Form.Files["encryptedFile"]);
								byte[] p7sFile = null;
								// The client signature is a file whose name is a proper prefix of
								// the encrypted file's name; the encrypted file itself is excluded
								// by the equality test.
								var file = httpRequest.Form.Files.FirstOrDefault(x => encryptedFileName.StartsWith(x.FileName) && !encryptedFileName.Equals(x.FileName));
								if (file != null)
								{
									p7sFile = await GetFileData(file);
								}

								return await this.FileUpload(request, encodeData, encryptedFileName, encryptedFile, p7sFile);
							}
							else
							{
								var docs = new List<DiiaDocument>();
								foreach (var file in httpRequest.Form.Files)
								{
									// The form field name without [] becomes the document type,
									// e.g. internal-passport[] gives internal-passport, which
									// FilesUpload uses to select metadata.
									docs.Add(new DiiaDocument { Type = file.Name.Replace("[]", ""), FileName = file.FileName, FileData = await GetFileData(file) });
								}
								return await this.FilesUpload(request, encodeData, docs);
							}
						}
						else
						{
							byte[] zipFile = null;

							byte[] encryptedFile = null;
							string encryptedFileName = null;
							List<DiiaDocument> docs = null;

							// The boundary comes from the Content-Type header; the body stream is
							// read in order exactly once.
							var boundary = httpRequest.GetMultipartBoundary();
							var multipartReader = new MultipartReader(boundary, httpRequest.Body);
							// Loop through each part
							while (true)
							{
								var section = await multipartReader.ReadNextSectionAsync();
								if (section == null)
								{
									break;
								}
								var formData = section.AsFormDataSection();
								if (formData != null)
								{
									if (formData.Name.Equals("encodeData", StringComparison.InvariantCultureIgnoreCase))
									{
										encodeData = await formData.GetValueAsync();
									}
									else if (formData.Name.Equals("encryptedFileName", StringComparison.InvariantCultureIgnoreCase))
									{
										string v = await formData.GetValueAsync();
										encryptedFileName = v;
									}
									else
									{
										// Unknown text fields are logged and ignored, not
										// rejected.
										this._logger.LogWarning("Невідоме поле {Name} в запиті від ДП \"Дія\"", formData.Name);
									}
								}
								else
								{
									var file = section.AsFileSection();

									if (file?.FileStream != null)
									{
										byte[] d;
										using (var reader = new StreamReader(file.FileStream))
										{
											// As with form files, each file section is Base64 text
											// and is decoded before its name is checked.
											d = Convert.FromBase64String(await reader.ReadToEndAsync());
										}

										if (file.Name.Equals(MultiSharingName, StringComparison.InvariantCultureIgnoreCase))
										{
											zipFile = d;
										}
										else if (file.Name.Equals("encryptedFile", StringComparison.InvariantCultureIgnoreCase))
										{
											encryptedFile = d;
										}
										else
										{
											// Files other than the archive and the encrypted file
											// are collected for FilesUpload, or used to find the
											// client signature for FileUpload.
											if (docs == null) docs = new List<DiiaDocument>();
											docs.Add(new DiiaDocument { Type = file.Name.Replace("[]", ""), FileName = file.FileName, FileData = d });
										}
									}
								}
							}

							if (!string.IsNullOrEmpty(action))
							{
								return await this.ActionUpload(request, action, encodeData); //hashedFilesSigning or auth
							}

							if (zipFile != null)
							{
								return await this.MultiSharingUpload(request, encodeData, zipFile);
							}
							else if (!string.IsNullOrEmpty(encryptedFileName))
							{
								return await this.FileUpload(request, encodeData, encryptedFileName, encryptedFile, docs?.FirstOrDefault(x => encryptedFileName.StartsWith(x.FileName) && !encryptedFileName.Equals(x.FileName))?.FileData);
							}
							else
							{
								return await this.FilesUpload(request, encodeData, docs);
							}
						}
					}
					catch (Exception ex)
					{
						// Handler exceptions are logged inside the request scope; control then
						// falls through to UploadError.
						this._logger.LogError(ex, "Помилка при обробці запиту від ДП \"Дія\"");
					}
				}
			}
			catch (Exception ex)
			{
				// Errors before the scope exists, such as reading headers or the store lookup, are
				// logged with all request headers as scope.
				using (this._logger.BeginScope(httpRequest.Headers))
				{
					this._logger.LogError(ex, "Помилка при аналізі запиту від ДП \"Дія\"");
				}
			}
			return UploadError;
		}

		public Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, long userId)
		{
			return this._store.GetDocs(requestId, userId);
		}

		public Task<IEnumerable<DiiaDocument>> GetDocs(string requestId, string sessionId)
		{
			return this._store.GetDocs(requestId, sessionId);
		}

		/// <summary>
		/// Rebuilds the per-type metadata lists from stored documents. Documents without metadata
		/// or of an unknown type are skipped, and one unreadable metadata string makes the whole
		/// result null.
		/// </summary>
		public DiiaOfferMetadataData DeserializeDocsMetadata(IEnumerable<DiiaDocument> docs)
		{
			var metadata = new DiiaOfferMetadataData();
			foreach (var doc in docs)
			{
				if (string.IsNullOrEmpty(doc.Metadata))
				{
					continue;
				}
				try
				{
					switch (doc.Type)
					{
						case "internal-passport":
							metadata.InternalPassport ??= new List<InternalPassportMetadata>();
							metadata.InternalPassport.Add(JsonConvert.DeserializeObject<InternalPassportMetadata>(doc.Metadata));
							break;
						case "foreign-passport":
							metadata.ForeignPassport ??= new List<ForeignPassportMetadata>();
							metadata.ForeignPassport.Add(JsonConvert.DeserializeObject<ForeignPassportMetadata>(doc.Metadata));
							break;
						case "taxpayer-card":
							metadata.TaxPayerCard ??= new List<TaxPayerCardMetadata>();
							metadata.TaxPayerCard.Add(JsonConvert.DeserializeObject<TaxPayerCardMetadata>(doc.Metadata));
							break;
						case "residence-permit-temporary":
							metadata.ResidencePermitTemporary ??= new List<ResidencePermitTemporaryMetadata>();
							metadata.ResidencePermitTemporary.Add(JsonConvert.DeserializeObject<ResidencePermitTemporaryMetadata>(doc.Metadata));
							break;
						case "residence-permit-permanent":
							metadata.ResidencePermitPermanent ??= new List<ResidencePermitPermanentMetadata>();
							metadata.ResidencePermitPermanent.Add(JsonConvert.DeserializeObject<ResidencePermitPermanentMetadata>(doc.Metadata));
							break;
					}
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "Помилка при десеріалізації метаданих документа {FileName}", doc.FileName);
					return null;
				}
			}
			return metadata;
		}

		/// <summary>
		/// Returns the auth signature saved by ActionUpload for this request, then deletes the
		/// request and its documents, so a second call for the same id returns null.
		/// </summary>
		public async Task<byte[]> GetAuthSign(string requestId, string sessionId)
		{
			var docs = await this.GetDocs(requestId, sessionId);
			var doc = docs.FirstOrDefault(x => string.Equals(x.Type, DiiaIdAction.auth.ToString(), StringComparison.InvariantCultureIgnoreCase) && x.FileName == requestId);
			if (doc != null)
			{
				await this.RemoveRequestAndDocs(requestId);
				return doc.FileData;
			}
			return null;
		}

		/// <summary>
		/// Keeps only signing documents, turning each stored signature back into Base64 under its
		/// file name; other document types are dropped.
		/// </summary>
		private static IEnumerable<DiiaSignedItem> DocsToSigns(IEnumerable<DiiaDocument> docs)
		{
			if (docs.Any())
			{
				var signedItems = new List<DiiaSignedItem>();
				foreach (var doc in docs)
				{
					if (string.Equals(doc.Type, DiiaIdAction.hashedFilesSigning.ToString(), StringComparison.InvariantCultureIgnoreCase))
					{
						signedItems.Add(new DiiaSignedItem { Name = doc.FileName, Signature = Convert.ToBase64String(doc.FileData) });
					}
				}
				return signedItems;
			}
			return Enumerable.Empty<DiiaSignedItem>();
		}

		/// <summary>
		/// Reads the user's stored documents for the request and returns only the signing results;
		/// nothing is deleted.
		/// </summary>
		public async Task<IEnumerable<DiiaSignedItem>> GetSigns(string requestId, long userId)
		{
			var docs = await this._store.GetDocs(requestId, userId);
			return DocsToSigns(docs);
		}

		/// <summary>
		/// Same as the user overload, but looks documents up by anonymous session id.
		/// </summary>
		public async Task<IEnumerable<DiiaSignedItem>> GetSigns(string requestId, string sessionId)
		{
			var docs = await this._store.GetDocs(requestId, sessionId);
			return DocsToSigns(docs);
		}

		/// <summary>
		/// Deletes the request record and all its stored documents; GetAuthSign calls this after
		/// reading the signature.
		/// </summary>
		public Task<Result> RemoveRequestAndDocs(string requestId)
		{
			return this._store.RemoveRequestAndDocs(requestId);
		}
	}
}

/*
 * Manages organisation licences kept in the LICENCES table and checks them against their encrypted
 * keys. Activation decodes a base64 key with LicenceCryptService and requires exactly one allowed
 * module in it with an end date not before today. It rejects the key if an unexpired stored
 * licence of that module already runs as long or longer, and otherwise inserts rows in one
 * transaction. The read paths load unexpired rows with GetLicences and re-check every stored key
 * with GetValidLicenceFromKey, keeping only rows whose module and end date agree with the key. A
 * separate HTTP path fetches licence lists from a configured API and parses their JSON into
 * LicItem objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsLicence;
using CrsWeb.Models;
using Dapper;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace CrsWeb.Services.CRS.Licence
{
	public class LicenceManager : ILicenceManager {

		private readonly AppConfig _appConfig;
		private readonly ILogger<LicenceManager> _logger;
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IDb _db;
		/// <summary>
		/// Module codes that SaveLicence may write; a price with any other code is skipped without
		/// error. The set is fixed in the constructor: 401, 402 and 403 when cloud, 400 and 405
		/// otherwise.
		/// </summary>
		private readonly List<int> _priceCodes;
		public LicenceManager(IOptions<AppConfig> appConfig, ILogger<LicenceManager> logger, IHttpClientFactory httpClientFactory,
									 IDb db) {
			_appConfig = appConfig.Value;
			_logger = logger;
			_httpClientFactory = httpClientFactory;
			_db = db;
			if (_appConfig.IsCloud) {
				_priceCodes = [401, 402, 403];
			} else {
				_priceCodes = [400, 405];
			}
		}

		/// <summary>
		/// Builds the organisation's verified licence list and then, in cloud mode, the lists of
		/// its sub-organisations. A failure while loading is logged rather than thrown, so
		/// ctxOrg.Licences then ends up as the entries verified before the failure, or empty.
		/// </summary>
		public async Task SetOrgLicence(BratavexContextOrg ctxOrg, BratavexContext ctx, bool reload = false) {
			List<BratavexContextLicence> mainOrgLicences = [];

			try {
				List<LicItem> items = await GetLicences(ctxOrg.Edrpou, null);

				if (items.Count > 0) {
					foreach (LicItem item in items) {
						// The stored MODULE is passed as the only module to look for, so the key
						// is searched just for that code. Prices[0] exists because GetLicences
						// builds each item with a single price.
						Result<LicItem> licItemCk = GetValidLicenceFromKey(ctxOrg.Edrpou, null, item.Key, (PriceListModule)item.Prices[0].Code);

						// A stored row counts only if the key still yields the same module and
						// exactly the same end date. If the stored end date is one day earlier
						// than the latest valid date for that module in the key, the row is logged
						// and dropped.
						if (licItemCk.IsSuccess && licItemCk.Value.Prices[0].EndDate == item.Prices[0].EndDate && licItemCk.Value.Prices[0].Code == item.Prices[0].Code) {
							BratavexContextLicence licInfo = new BratavexContextLicence((PriceListModule)item.Prices[0].Code, item.Prices[0].EndDate);
							mainOrgLicences.Add(licInfo);
						} else {
							_logger.LogError(ctxOrg, $"Збережена інформація про ліцензію ЄДРПОУ {ctxOrg.Edrpou}, дата до {item.EndDate}, модуль {item.Prices[0].Code} не відповідає інформації з ключа: " + licItemCk.Errors.FirstOrDefault());
						}
					}
				}
			} catch (Exception ex) {
				_logger.LogError(ctxOrg, ex, "Помилка завантаження списку ліцензій");
			}

			await SetOrgPFULicences(ctxOrg);
			// Assigned after the sub-organisation pass, so the main list is replaced even when
			// that pass logged errors.
			ctxOrg.Licences = mainOrgLicences;
		}

		/// <summary>
		/// Exactly one of edrpou and dept should be given. When both are empty the checks pass, and
		/// the call fails in SaveLicence, whose exception is returned as the save error.
		/// </summary>
		public async Task<Result<LicItem>> ActivateLic(string edrpou, string dept, string key) {
			if (!string.IsNullOrWhiteSpace(edrpou) && !string.IsNullOrWhiteSpace(dept)) {
				return Result<LicItem>.Error("Можна заповнити лише один з параметрів ЄДРПОУ або Реєстраційний номер в переліку ПФУ.");
			}

			if (!_appConfig.IsCloud && !string.IsNullOrWhiteSpace(dept)) {
				return Result<LicItem>.Error("На серверному рішенні активація ліцензій передбачена лише для головних організацій.");
			}

			if (string.IsNullOrWhiteSpace(key)) {
				return Result<LicItem>.Error("Ключ ліцензії не вказано.");
			}

			// Candidate modules depend on the deployment and on which identifier was given. Server
			// mode uses ProAdditional and Pro, cloud with edrpou uses CloudMainOrg and
			// CloudAdditional, and cloud with dept uses CloudSubOrg only.
			List<PriceListModule> possibleModules;
			if (!_appConfig.IsCloud) {
				possibleModules = new List<PriceListModule>() { PriceListModule.ProAdditional, PriceListModule.Pro };
			} else if (!string.IsNullOrWhiteSpace(edrpou)) {
				possibleModules = new List<PriceListModule>() { PriceListModule.CloudMainOrg, PriceListModule.CloudAdditional };
			} else {
				possibleModules = new List<PriceListModule>() { PriceListModule.CloudSubOrg };
			}

			List<LicItem> dbLic = await GetLicences(edrpou, dept);
			List<LicItem> licsFromKeys = [];
			// Each candidate is tried separately against the same key. A failure for one candidate
			// is only a warning, because a valid key normally matches just one of them.
			foreach (PriceListModule module in possibleModules) {
				Result<LicItem> licItemCk = GetValidLicenceFromKey(edrpou, dept, key, module);
				if (licItemCk.IsSuccess) {
					licsFromKeys.Add(licItemCk.Value);
				} else {
					_logger.LogWarning("Помилка при активації ліцензії. " + (licItemCk.Errors.FirstOrDefault() ?? ""));
				}
			}

			// Zero matches means the key is invalid, expired or for another organisation. Two
			// matches means the key covers both candidate modules, and that case is refused too.
			// Past this point licsFromKeys has exactly one element.
			if (licsFromKeys.Count == 0) {
				return Result<LicItem>.Error("При активації ключа виникла помилка. Переконайтеся, що ключ дійсний на дату активації і належить організації. У разі виникнення питань, зверніться до технічної підтримки.");
			} else if (licsFromKeys.Count > 1) {
				return Result<LicItem>.Error("В ключі більше ніж одна ліцензія, зверніться до технічної підтримки.");
			}

			var licFromKey = new LicItem() { Key = key, Prices = [], EndDate = licsFromKeys[0].EndDate };
			foreach (var lic in licsFromKeys) {
				// Blocks re-activation when the organisation already has an unexpired stored
				// licence of the same module ending on or after the key's date. A key that ends
				// later than every stored row passes, and its row is added beside the older ones.
				if (dbLic.Any(al => (al.EndDate >= lic.Prices[0].EndDate && al.Prices[0].Code == lic.Prices[0].Code))) {
					_logger.LogWarning($"Помилка при активації ліцензії. В системі вже є активна ліцензія з кодом продукта {lic.Prices[0].Code}, що має дату закінчення таку саму або більшу за дату {lic.Prices[0].EndDate.ToShortDateString()} в ключі активації");
					return Result<LicItem>.Error("В системі вже є активована ліцензія до " + dbLic.Where(al => (al.EndDate >= lic.Prices[0].EndDate && al.Prices[0].Code == lic.Prices[0].Code)).First().Prices[0].EndDate.ToShortDateString() + ".");
				}
				licFromKey.Prices.Add(new() { Code = lic.Prices[0].Code, EndDate = lic.Prices[0].EndDate });
			}

			try {
				// SaveLicence writes nothing for a module code outside _priceCodes or a date
				// before today, and success is still returned in that case.
				await SaveLicence(licFromKey, edrpou, dept);
				return Result.Success(licFromKey);
			} catch (Exception ex) {
				_logger.LogError(ex, "Помилка при збереженні ліцензії в ЦБД ЄДРПОУ/DEPT = {edrpou}", edrpou ?? dept);
				return Result<LicItem>.Error("Сталася помилка при збереженні ліцензії в ЦБД.");
			}
		}

		/// <summary>
		/// Runs the same stored-row verification as SetOrgLicence but returns it as a Result. An
		/// empty list means no verified unexpired licence, while a database exception becomes an
		/// Error result.
		/// </summary>
		public async Task<Result<List<BratavexContextLicence>>> GetOrgLicences(string edrpou, string dept) {
			if (!string.IsNullOrWhiteSpace(edrpou) && !string.IsNullOrWhiteSpace(dept)) {
				return Result<List<BratavexContextLicence>>.Error("Можна заповнити лише один з параметрів ЄДРПОУ або Реєстраційний номер в переліку ПФУ.");
			}

			List<BratavexContextLicence> licences = [];
			try {
				List<LicItem> items = await GetLicences(edrpou, dept);
				if (items.Count > 0) {
					foreach (LicItem item in items) {
						Result<LicItem> licItemCk = GetValidLicenceFromKey(edrpou, dept, item.Key, (PriceListModule)item.Prices[0].Code);
						if (licItemCk.IsSuccess && licItemCk.Value.Prices[0].EndDate == item.Prices[0].EndDate && licItemCk.Value.Prices[0].Code == item.Prices[0].Code) {
							BratavexContextLicence licInfo = new((PriceListModule)item.Prices[0].Code, item.Prices[0].EndDate);
							licences.Add(licInfo);
						} else {
							_logger.LogError($"Збережена інформація про ліцензію ЄДРПОУ/DEPT = {edrpou ?? dept}, дата до {item.EndDate}, модуль {item.Prices[0].Code} не відповідає інформації з ключа: " + licItemCk.Errors.FirstOrDefault());
						}
					}
				}
				return Result<List<BratavexContextLicence>>.Success(licences);
			} catch (Exception ex) {
				_logger.LogError(ex, "Помилка при отриманні ліцензії в ЦБД ЄДРПОУ/DEPT = {edrpou}", edrpou ?? dept);
				return Result<List<BratavexContextLicence>>.Error("Сталася помилка при отриманні ліцензії в ЦБД.");
			}
		}

		/// <summary>
		/// Finds organisations with unexpired MODULE 400 rows and returns true at the first one
		/// whose verified list contains PriceListModule.Pro. An organisation with several such rows
		/// is re-verified once per row, and a database error is logged and yields false.
		/// </summary>
		public async Task<bool> CheckActive400Presence() {
			bool isPresent = false;
			using (IDbConnection con = await _db.ConnectAsync()) {
				var sql = @"SELECT EDRPOU FROM LICENCES
                      WHERE END_DATE >= " + _db.Param("END_DATE") + @" AND EDRPOU IS NOT NULL AND MODULE = " + _db.Param("MODULE");
				var param = new DynamicParameters();
				param.Add("END_DATE", DateTime.Now.Date);
				param.Add("MODULE", 400);
				try {
					IEnumerable<string> rows = await con.QueryAsync<string>(sql, param);
					foreach (string row in rows) {
						Result<List<BratavexContextLicence>> licences = await GetOrgLicences(row, null);
						if (licences.IsSuccess) {
							List<BratavexContextLicence> l = licences.Value;
							if (l.Exists(p => p.Module == PriceListModule.Pro)) {
								isPresent = true;
								return isPresent;
							}
						}
					}
				} catch (Exception ex) {
					_logger.LogError(ex, "Помилка при перевірці наявності ліцензії 400 в БД.");
				}
			}
			return isPresent;
		}

		/// <summary>
		/// Cloud only: fills each entry of ctxOrg.OrgsPFU from rows stored under its dept. Each
		/// entry has its own try block, so one failure does not stop the rest.
		/// </summary>
		private async Task SetOrgPFULicences(BratavexContextOrg ctxOrg) {
			if (!_appConfig.IsCloud) {
				return;
			}
			foreach (var orgPfu in ctxOrg.OrgsPFU) {
				try {
					List<LicItem> items = await GetLicences(null, orgPfu.Dept);

					if (items.Count > 0) {
						List<BratavexContextLicence> pfuLicences = [];
						foreach (LicItem item in items) {
							Result<LicItem> licItemCk = GetValidLicenceFromKey(null, orgPfu.Dept, item.Key, (PriceListModule)item.Prices[0].Code);
							if (licItemCk.IsSuccess && licItemCk.Value.Prices[0].EndDate == item.Prices[0].EndDate && licItemCk.Value.Prices[0].Code == item.Prices[0].Code) {
								BratavexContextLicence licInfo = new BratavexContextLicence((PriceListModule)item.Prices[0].Code, item.Prices[0].EndDate);
								pfuLicences.Add(licInfo);
							} else {
								_logger.LogError(ctxOrg, $"Збережена інформація про ліцензію ЄДРПОУ {orgPfu.Dept}, дата до {item.EndDate}, модуль {item.Prices[0].Code} не відповідає інформації з ключа: " + licItemCk.Errors.FirstOrDefault());
							}
						}
						// Replaced only when at least one row was stored, so a sub-organisation
						// without unexpired rows keeps the list it already had.
						orgPfu.Licences = pfuLicences;
					}
				} catch (Exception ex) {
					_logger.LogError(ctxOrg, ex, "Помилка завантаження списку ліцензій");
				}
			}
		}



		/// <summary>
		/// Decodes the key and returns one LicItem for possibleModule whose end date is the latest
		/// one in the key that is not before today. The organisation check is skipped for whichever
		/// of edrpou and dept is empty. The final Error carries errMsg from whichever step failed.
		/// </summary>
		private Result<LicItem> GetValidLicenceFromKey(string edrpou, string dept, string key, PriceListModule possibleModule) {
			bool pass = true;
			byte[] keyBytes = null;
			string errMsg = string.Empty;
			try {
				keyBytes = Convert.FromBase64String(key);
			} catch {
				errMsg = "Помилка декодування ключа ліцензії з base64";
				pass = false;
			}

			if (pass) {
				LicModel model = null;
				try {
					model = LicenceCryptService.GetInfo(keyBytes);
					// Because && binds tighter than ||, this runs when both identifiers are
					// missing or when Price is missing. It decodes up to five more times and stops
					// early only on a result with an identifier, a price and an Edrpou equal to
					// edrpou; otherwise the last attempt is used.
					if (model.Edrpou == null && model.Dept == null || model.Price == null) {
						for (int i = 0; i < 5; i++) {
							model = LicenceCryptService.GetInfo(keyBytes);
							if ((model.Edrpou != null || model.Dept != null) && model.Price != null) {
								if (model.Edrpou == edrpou) {
									break;
								}
							}
						}
					}
				} catch {
					errMsg = "Помилка виклику бібліотеки розшифрування ліцензійного ключа";
					pass = false;
				}

				if (pass) {
					// The comparison is ordinal and case-sensitive, so leading zeros or spaces in
					// the key's identifier make it differ.
					if (!string.IsNullOrWhiteSpace(edrpou) && !edrpou.Equals(model.Edrpou)) {
						errMsg = $"ЄДРПОУ \"{model.Edrpou}\" ключа ліцензії не дорівнює ЄДРПОУ \"{edrpou}\" поточної організації";
						return Result<LicItem>.Error(errMsg);
					}
					if (!string.IsNullOrWhiteSpace(dept) && !dept.Equals(model.Dept)) {
						errMsg = $"Реєстраційний № в Переліку ПФУ \"{model.Dept}\" ключа ліцензії не дорівнює реєстраційному номеру в Переліку ПФУ \"{dept}\" поточної підзвітної організації";
						return Result<LicItem>.Error(errMsg);
					}
					if (model.Price == null || model.Price.Length == 0) {
						errMsg = "Масив Price ключа ліцензії пустий";
						return Result<LicItem>.Error(errMsg);
					}

					bool exists = false;
					// checkDate starts at today and only moves forward. With two matching entries,
					// one ending yesterday and one in a year, the first is ignored and the second
					// becomes the result.
					DateTime checkDate = DateTime.Now.Date;
					foreach (LicPrice prc in model.Price) {
						if (prc.Num == (int)possibleModule) {
							// Builds a yyyy-MM-dd string: EndMonth 3 and EndDay 7 become "03" and
							// "07". Any matching entry that does not parse, such as month 13,
							// fails the whole key, even if another entry is valid.
							if (DateTime.TryParse(prc.EndYear.ToString() + "-" + prc.EndMonth.ToString("D2") + "-" + prc.EndDay.ToString("D2"), out DateTime valDate)) {
								if (valDate >= checkDate) {
									exists = true;
									checkDate = valDate;
								}
							} else {
								errMsg = $"Невалідне значення кінцевої дати в ключі ліцензії " + (string.IsNullOrEmpty(dept) ? "ЄДРПОУ = " + edrpou : "DEPT = " + dept) + ".";
								return Result<LicItem>.Error(errMsg);
							}
						}
					}
					if (!exists) {
						errMsg = $"В масиві Price ключа ліцензії не знайдено елемента з можливим кодом продукта {(int)possibleModule} та датою закінчення більшою за поточну дату.";
					} else {
						// The item has exactly one price, for the requested module, which lets
						// callers read Prices[0].
						var retitem = new LicItem() {
							EndDate = checkDate,
							Key = key,
							Prices = [new() {
								Code = (int)possibleModule,
								EndDate = checkDate
							}]
						};
						return Result<LicItem>.Success(retitem);
					}
				}
			}
			return Result<LicItem>.Error(errMsg);
		}

		/// <summary>
		/// Requires exactly one non-empty identifier, otherwise it throws ArgumentException. All
		/// inserts share one transaction, so a failure on any price rolls back the others and the
		/// exception reaches the caller.
		/// </summary>
		private async Task SaveLicence(LicItem item, string edrpou, string dept) {
			if (string.IsNullOrEmpty(edrpou) && string.IsNullOrEmpty(dept)) {
				throw new ArgumentException("Edrpou and Dept cannot both be empty.");
			}
			if (!string.IsNullOrEmpty(edrpou) && !string.IsNullOrEmpty(dept)) {
				throw new ArgumentException("Edrpou and Dept cannot both be filled.");
			}
			using (IDbConnection con = await _db.ConnectAsync()) {
				using var trn = con.BeginTransaction();
				try {
					foreach (LicPriceItem priceItem in item.Prices) {
						if (_priceCodes.Any(c => c == priceItem.Code)) {
							// Prices already expired are not stored, which matches GetLicences
							// never reading rows with END_DATE before today.
							if (priceItem.EndDate >= DateTime.Now.Date) {
								string sql = @$"INSERT INTO LICENCES (EDRPOU, DEPT, MODULE, END_DATE, LKEY)
									  				VALUES({_db.Param("EDRPOU")}, {_db.Param("DEPT")}, {_db.Param("MODULE")}, {_db.Param("END_DATE")}, {_db.Param("LKEY")})";
								await con.ExecuteAsync(sql, new { EDRPOU = edrpou?.ToString(), DEPT = dept?.ToString(), MODULE = priceItem.Code, END_DATE = priceItem.EndDate, LKEY = item.Key }, trn);
							}
						}
					}
					trn.Commit();
				} catch {
					trn.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Returns unexpired rows for one organisation, filtering on DEPT when edrpou is null or
		/// empty and on EDRPOU otherwise. Each row becomes a LicItem whose EndDate equals its
		/// single price's end date.
		/// </summary>
		private async Task<List<LicItem>> GetLicences(string edrpou, string dept) {
			List<LicItem> licences = [];
			using (IDbConnection con = await _db.ConnectAsync()) {
				string orgParam = string.IsNullOrEmpty(edrpou) ? "DEPT = " + _db.Param("dept") : "EDRPOU = " + _db.Param("edrpou");
				var sql = @$"SELECT MODULE, END_DATE AS ENDDATE, LKEY FROM LICENCES
                      WHERE END_DATE >= " + _db.Param("END_DATE") + " AND " + orgParam;
				var param = new DynamicParameters();
				param.Add("END_DATE", DateTime.Now.Date);
				if (string.IsNullOrEmpty(edrpou)) {
					param.Add("dept", dept);
				} else {
					param.Add("edrpou", edrpou);
				}
				IEnumerable<(int MODULE, DateTime? ENDDATE, string LKEY)> rows = await con.QueryAsync<(int, DateTime?, string)>(sql, param);
				foreach ((int MODULE, DateTime? ENDDATE, string LKEY) row in rows) {
					var lic = new LicItem() {
						EndDate = row.ENDDATE.Value,
						Key = row.LKEY,
						Prices = [new() {
							Code = row.MODULE,
							EndDate = row.ENDDATE.Value
						}]
					};
					licences.Add(lic);
				}
			}
			return licences;
		}



		#region Запит ліцензії XOR
		/// <summary>
		/// XORs each byte with the key bytes, repeating the key cyclically: a five-byte text with a
		/// three-byte key uses key bytes 0, 1, 2, 0, 1. Text and result use windows-1251 while the
		/// key uses UTF-8, and the same call both encodes and decodes.
		/// </summary>
		private static string xOrDecode(string text, string pKey) {
			return xOrDecode(Encoding.GetEncoding("windows-1251").GetBytes(text), pKey);
		}

		private static string xOrDecode(byte[] pText, string pKey) {
			byte[] tmp = new byte[pText.Length];
			byte[] textByte = Encoding.UTF8.GetBytes(pKey);
			for (int i = 0; i < pText.Length; i++) {
				tmp[i] = (byte)(pText[i] ^ textByte[i % (textByte.Length)]);
			}
			return Encoding.GetEncoding("windows-1251").GetString(tmp);
		}
		#endregion

		/// <summary>
		/// Asks the licence API for an organisation's licences, setting the timeout on the client
		/// taken from the factory. It returns null on a non-success status or an exception, and an
		/// empty list when the body is empty.
		/// </summary>
		private async Task<List<LicItem>> GetLicList(string edrpou, int? timeout = null, string expiredAt = "", bool all = false) {
			var client = _httpClientFactory.CreateClient("base");
			System.Text.StringBuilder url = new();
			if (timeout.HasValue) {
				client.Timeout = TimeSpan.FromSeconds(timeout.Value);
			}

			url.Append($"{_appConfig.LicKeyApiUrl}?edrpo={edrpou}&type=json");
			if (!string.IsNullOrEmpty(expiredAt)) {
				url.Append("&expired_at=" + expiredAt);
			}
			if (all) {
				url.Append("&all");
			}
			try {
				var request = new HttpRequestMessage(HttpMethod.Get, url.ToString());
				var httpResp = await client.SendAsync(request);

				if (httpResp.IsSuccessStatusCode) {
					var stream = await httpResp.Content.ReadAsStreamAsync();
					// Code page 1251 on .NET Core needs the code-pages encoding provider
					// registered, otherwise GetEncoding throws and the catch below returns null.
					using (var reader = new StreamReader(stream, Encoding.GetEncoding(1251))) {
						string responseBody = await reader.ReadToEndAsync();
						if (!string.IsNullOrEmpty(responseBody)) {
							// A body starting with this fixed 12-character marker is XOR-decoded
							// after the marker before it is parsed as JSON.
							if (responseBody.StartsWith("100464541611")) {
								responseBody = xOrDecode(responseBody.Substring(12), "XOR_KEY_PLACEHOLDER");
							}
						}
						return ExtractLicense(responseBody);
					}
				} else {
					_logger.LogDebug("Помилка виклику ліцензійного сервісу {url} відповідь {status}", url, httpResp.StatusCode);
				}
			} catch (Exception ex) {
				_logger.LogError(ex, "Помилка виклику ліцензійного сервісу {url}", url);
			}
			return null;
		}

		/// <summary>
		/// Expects a JSON array. The top-level date is parsed as dd.MM.yyyy and price dates as
		/// dd/MM/yyyy, and a date that does not parse stays DateTime.MinValue. Prices stays null
		/// when Lic_TypeR is missing or empty, and a price without module gets Code 0.
		/// </summary>
		private List<LicItem> ExtractLicense(string responseBody) {
			List<LicItem> listLic = new();
			if (!string.IsNullOrEmpty(responseBody)) {
				LicResponce[] responce = JsonConvert.DeserializeObject<LicResponce[]>(responseBody);
				if (responce != null) {
					foreach (LicResponce resp in responce) {
						LicItem lic = new LicItem();
						lic.Key = resp.LIC_SNumber;
						if (!string.IsNullOrEmpty(resp.LIC_EndDate) && DateTime.TryParseExact(resp.LIC_EndDate, @"dd\.MM\.yyyy", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime date)) {
							lic.EndDate = date;
						}

						if (resp.Lic_TypeR != null && resp.Lic_TypeR.Length > 0) {
							lic.Prices = [];
							foreach (LicPriceResponce price in resp.Lic_TypeR) {
								LicPriceItem i = new LicPriceItem();
								if (price.module.HasValue) {
									i.Code = price.module.Value;
								}
								if (!string.IsNullOrEmpty(price.end_date) && DateTime.TryParseExact(price.end_date, @"dd\/MM\/yyyy", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date)) {
									i.EndDate = date;
								}
								lic.Prices.Add(i);
							}
						}
						listLic.Add(lic);
					}
				}
			}
			return listLic;
		}
	}


	[Serializable]
	public class LicPriceItem {
		public int Code { get; set; }
		public DateTime EndDate { get; set; }
	}

	[Serializable]
	public class LicItem {
		public string Key { get; set; }
		public DateTime EndDate { get; set; }
		public List<LicPriceItem> Prices { get; set; }
	}

	[Serializable]
	class LicPriceResponce {
		public int? module;
		public string name_module = string.Empty;
		public string end_date = string.Empty;
		public int? count_doc;
	}

	[Serializable]
	class LicResponce {
		public int? LIC_Type;
		public string LIC_SNumber = string.Empty;
		public string LIC_EndDate = string.Empty;
		public long? RegKey;
		public int? Lic_PriceItem;
		public int? Lic_PriceList;
		public string LIC_Id = string.Empty;
		public string LIC_DealerId = string.Empty;
		public int? Quantity;
		public LicPriceResponce[] Lic_TypeR;
		public int? Lic_Discount;
		public int? count_doc;
	}
}

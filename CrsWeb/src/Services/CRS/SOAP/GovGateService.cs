/*
 * Fetches receipts from government SOAP gateways, stores them as files in per-EDRPOU folders, and
 * later applies them to reports, statements, attachments and decisions in the database.
 * GetReceiptsAsync is the polling job: in cloud mode it signs one sender email and polls every
 * enabled gate, otherwise it polls each sender with a signed email stored in the database.
 * GetFilesListAsync and GetNotificationsAsync scan an organisation's folder and match each file
 * name against database rows. BeginProcMessageAsync unwraps a file's crypto layers and either asks
 * the caller to decrypt or passes the file to ProcMessageAsync, which records the receipt, moves
 * statuses forward and deletes the file. Files that cannot be parsed are copied to a Debug folder.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Data;
using CrsWeb.Models;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS.SOAP;
using Dapper;
using govgate;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Npgsql;
using System;
using System.Data;
using System.Text;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS.SOAP
{
	public class GovGateService : IGovGateService
	{
		IDb _db;
		private readonly ILogger<GovGateService> _logger;
		private readonly CryptoServices.ICrypto _crypto;
		private readonly IDocService _docService;
		private readonly IConfiguration _config;
		private readonly IOptions<AppConfig> _appConfig;
		private readonly IStatementService _statementService;
		private readonly IOrgStore _orgStore;
		/// <summary>
		/// Folder name used under the working directory for receipts and, in both storage modes, as
		/// the parent of the Debug folder for rejected files. Receipts stored under LocalStorageDir
		/// do not get this extra level.
		/// </summary>
		private readonly string _receiptsDir = "Receipts";
		/// <summary>
		/// Subfolder of the receipts folder that MoveToDebugDirAndDelete writes rejected files
		/// into, split further by EDRPOU when one is known.
		/// </summary>
		private readonly string _debugDir = "Debug";

		/// <summary>
		/// Only stores the injected services. No I/O happens until a method is called, and every
		/// method that touches the database opens and disposes its own connection through _db.
		/// </summary>
		public GovGateService(IDb db, ILogger<GovGateService> logger, CryptoServices.ICrypto crypto, IDocService docService, IConfiguration config, IOptions<AppConfig> appConfig, IStatementService statementService, IOrgStore orgStore)
		{
			_db = db;
			_logger = logger;
			_crypto = crypto;
			_docService = docService;
			_config = config;
			_appConfig = appConfig;
			_statementService = statementService;
			_orgStore = orgStore;
		}

		/// <summary>
		/// In cloud mode the address comes from AppConfig.SenderEmail and the database is not
		/// touched. Otherwise it is the SENDER column of the first SMTP row, and Dapper's
		/// QueryFirstAsync throws if that table is empty.
		/// </summary>
		public async Task<string?> GetSenderEmail()
		{
			if (_config.GetValue<bool>("App:IsCloud")) // для хмарного
			{
				return _appConfig.Value.SenderEmail;
			}
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				string? ret = await connect.QueryFirstAsync<string?>("SELECT SENDER FROM SMTP");
				return ret;
			}
		}

		/// <summary>
		/// Returns the gateway URL of one GATES row. QueryFirstAsync throws when no row has that
		/// ID, so callers must pass an existing gate id.
		/// </summary>
		public async Task<string?> GetGateUrlAsync(int id)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				string? ret = await connect.QueryFirstAsync<string?>($"SELECT GATE FROM GATES WHERE ID = {_db.Param("id")}", new {id});
				return ret;
			}
		}

		/// <summary>
		/// Same lookup as GetGateUrlAsync, but for the stored certificate data of the gate, and it
		/// throws the same way on a missing ID.
		/// </summary>
		public async Task<string?> GetGateCertAsync(int id)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				string? ret = await connect.QueryFirstAsync<string?>($"SELECT CERTDATA FROM GATES WHERE ID = {_db.Param("id")}", new { id });
				return ret;
			}
		}

		/// <summary>
		/// Loads the listed GATES columns into a GateInfo by column name. The escaped tabs and line
		/// breaks inside the SQL text are only whitespace.
		/// </summary>
		public async Task<GateInfo?> GetGateInfoAsync(int id)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				GateInfo? ret = await connect.QueryFirstAsync<GateInfo?>($"SELECT \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tID,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tNAME,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tEMAIL,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tGATE,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tDISABLED,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tCERTSERIAL\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM GATES WHERE ID = {_db.Param("id")}", new { id });
				return ret;
			}
		}

		/// <summary>
		/// Returns an empty string on success or when no default connection string is configured.
		/// It returns a message text when the cloud job is switched off or fails before polling,
		/// that is on a missing sender email, a failed gate query or a failed signature. Problems
		/// with a single gate or a single file are only logged. Local installations hand everything
		/// to GetReceiptsInternalAsync.
		/// </summary>
		public async Task<string> GetReceiptsAsync()
		{
			// Without a DefaultConnection string the whole job, cloud or local, is skipped and the
			// empty string returned.
			if (!string.IsNullOrEmpty(_config.GetConnectionString(DbConnectionName.DefaultConnection.ToString())))
			{
				if (_appConfig.Value.IsCloud)
				{
					if (_appConfig.Value.RunGovGateJob)
					{
						_logger.LogInformation("Запкск джоба отримання квитанцій");
						// The signed sender email is the argument ReceiveAll is polled with, so
						// the job stops here when the address is missing.
						if (string.IsNullOrEmpty(_appConfig.Value.SenderEmail))
						{
							_logger.LogError("Не вказаний email відправника для відправки звітів");
							return "Не вказаний email відправника для відправки звітів";
						}
						List<string> gates = new List<string>();
						try
						{
							gates = await GetEnabledGates();
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Помилка отримання шлюзів");
							return "Помилка отримання шлюзів";
						}
						byte[] signedEmail;
						try
						{
							// The address is encoded in code page 1251 and signed once through
							// ServerSign. The same signed bytes are reused for every gate in the
							// loop below.
							CryptoServices.CryptoSignResult signResult = _crypto.ServerSign(Encoding.GetEncoding(1251).GetBytes(_appConfig.Value.SenderEmail), false);
							if (signResult.Code != CryptoServices.CPReturnCodes.USCRV_E_OK)
							{
								_logger.LogError("Помилка підпису email: {code}", signResult.Code.ToString());
								return "Помилка підпису email: " + signResult.Code.ToString();
							}
							signedEmail = signResult.Data;
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Помилка підпису email");
							return "Помилка підпису email";
						}
						foreach (string gate in gates)
						{
							// A new SOAP client is created for each gate URL with the SOAP 1.2
							// endpoint binding. An exception from one gate is logged and the loop
							// moves on to the next gate.
							GateSoapClient client = new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, gate);
							ReceiveAllResponse? response = null;
							try
							{
								response = await client.ReceiveAllAsync(signedEmail, 1);
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Шлюз недоступний при отриманні квитанцій методом ReceiveAll для email {email}, шлюз {gate}", _appConfig.Value.SenderEmail, gate);
							}
							if (response != null)
							{
								_logger.LogInformation("Відповідь шлюза {gate} = {status}", gate, response.Body.ReceiveAllResult.ToString());
								// A status other than OK is only logged above, and the messages in
								// that response are not read.
								if (response.Body.ReceiveAllResult == Status.OK)
								{
									foreach (govgate.Message message in response.Body.messages)
									{
										// The body is copied before RemoveLeadEMail and header
										// parsing so that message.body stays untouched. The
										// untouched body, leading email included, is what gets
										// written to disk.
										byte[] file = new byte[message.body.Length];
										Array.Copy(message.body, file, message.body.Length);
										file = RemoveLeadEMail(file);
										CryptoServices.USCBuffType bufType = _crypto.BufferGetType(file);
										bool error = false;
										bool headerExists = false;
										MailHeader mailHeader = new MailHeader();
										// Only a transport header is accepted as the first block.
										// A header that parses ends the loop with headerExists
										// set, and a failed parse or any other block type sets
										// error. If the first type is already BUF_ERROR the loop
										// never runs, and the file goes on to the EDRPOU check
										// with a header that was never parsed.
										while (bufType != CryptoServices.USCBuffType.BUF_ERROR && !error && !headerExists)
										{
											if (bufType == CryptoServices.USCBuffType.BUF_MAILHEADER)
											{
												if (mailHeader.ParseBlock(file, out file))
												{
													headerExists = true;
												}
												else
												{
													_logger.LogError("Відсутній або некорректний транспортний заголовок файлу {fileName}", message.fileName);
													error = true;
												}
											}
											else
											{
												_logger.LogError("Неправильний тип блоку {bufType} в файлі {fileName}, має бути транспортний заголовок", bufType.ToString(), message.fileName);
												error = true;
											}
											bufType = _crypto.BufferGetType(file);
										}
										if (!error)
										{
											// The receiving EDRPOU from the header decides which
											// organisation folder the receipt goes into. Without
											// it the file cannot be routed, so it is copied to the
											// Debug folder with no original path to delete.
											string? edrpou = mailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU);
											if (string.IsNullOrEmpty(edrpou))
											{
												_logger.LogError("Відсутній ЕДРПОУ в транспортному заголовку квитанції {fileName}", message.fileName);
												await MoveToDebugDirAndDelete(null, $"{message.id}-{message.fileName}", null, message.body);
											}
											else // зберегти квитанцію у файл
											{
												string receiptsDir;
												// Storage root is LocalStorageDir/edrpou when that
												// setting is filled, otherwise Receipts/edrpou under
												// the working directory. GetFilesListAsync,
												// BeginProcMessageAsync and DeleteReceipt build
												// their paths the same way.
												if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
												{
													receiptsDir = Path.Combine(_appConfig.Value.LocalStorageDir, edrpou);
												}
												else
												{
													receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, edrpou);
												}
												// A failure to create the folder is only logged. The
												// write that follows then fails and is logged as
												// well.
												if (!Directory.Exists(receiptsDir))
												{
													try
													{
														Directory.CreateDirectory(receiptsDir);
													}
													catch (Exception ex)
													{
														_logger.LogError(ex, "Помилка створення папки для квитанції {receiptsDir}", receiptsDir);
													}
												}
												// The gate's message id becomes a prefix of the file
												// name, for example id 105 and name ABC.RPL give
												// 105-ABC.RPL. Readers sort by the numeric prefix
												// and turn the part after the dash into the XML
												// name.
												string messagePath = Path.Combine(receiptsDir, $"{message.id}-{message.fileName}");
												try
												{
													await File.WriteAllBytesAsync(messagePath, message.body);
													_logger.LogInformation("Файл квитанції збережено {messagePath}", messagePath);
												}
												catch (Exception ex)
												{
													_logger.LogError(ex, "Помилка запису файлу отриманої квитанції {messagePath}", messagePath);
												}
											}
										}
										else
										{
											// A file whose first block is not a well-formed
											// transport header is kept only in the Debug folder,
											// without an EDRPOU subfolder.
											await MoveToDebugDirAndDelete(null, $"{message.id}-{message.fileName}", null, message.body);
										}
									}
								}
							}
							else
							{
								_logger.LogError("Відповідь від шлюза = null {gate}", gate);
							}
							response = null;
						}
					}
					else
					{
						_logger.LogInformation("Джоб отримання квитанцій не запускався, RunGovGateJob=false");
						return "Джоб отримання квитанцій не запускався, RunGovGateJob=false";
					}
				}
				else // локально
				{
					// Local mode polls per sender, using the report and statement tables instead
					// of the gate list.
					string answer = await GetReceiptsInternalAsync();
					return answer;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// A gate counts as enabled when DISABLED is NULL or 0. The URLs come back in database
		/// order, and duplicate URLs are returned as often as they occur.
		/// </summary>
		private async Task<List<string>> GetEnabledGates()
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				IEnumerable<string> gates = await connect.QueryAsync<string>("SELECT GATE FROM GATES WHERE DISABLED IS NULL OR DISABLED = 0");
				return gates.AsList();
			}
		}

		/// <summary>
		/// Each (EDRPOU, gate, signed email) combination of reports and statements that still wait
		/// for a receipt is polled with its own stored signed email. Every returned message is
		/// saved into that sender's folder without inspecting its header.
		/// </summary>
		private async Task<string> GetReceiptsInternalAsync()
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				// check if tables exists
				bool tablesExists = false;
				try
				{
					// The count itself is discarded, because the query only checks that
					// CRS_REPORTS and SIGNED_EMAILS can be queried. Any exception leaves
					// tablesExists false, and the method then returns an empty string without
					// polling.
					await connect.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM CRS_REPORTS r " +
						"LEFT JOIN SIGNED_EMAILS se ON se.EDRPOU = r.EDRPOU_SENDER");
					tablesExists = true;
				}
				catch { }
				if (tablesExists)
				{
					// SELECT DISTINCT бо можуть бути дублі коли вмерла репортуюча установа
					int status1 = (int)CrsWeb.Models.Docs.ReportStatus.EnRoute;
					int status2 = (int)CrsWeb.Models.Docs.ReportStatus.Waiting1;
					int status3 = (int)CrsWeb.Models.Docs.ReportStatus.Waiting2;
					// Both halves read the sender EDRPOU and the gate, one from reports and one
					// from J13087_MAIN statements, and join the signed email stored for that
					// EDRPOU. The LEFT JOIN keeps senders without a SIGNED_EMAILS row, and their
					// SignedEmail is then null. On Oracle DISTINCT is left out and UNION ALL is
					// used, so duplicates are removed in memory below.
					IEnumerable<SendInfo> sendInfo = await connect.QueryAsync<SendInfo>($"SELECT {(!_db.IsDbOracle ? "DISTINCT" : string.Empty)} \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tr.EDRPOU_SENDER AS Edrpou, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tr.GATE_ID AS GateId,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tse.SIGNED_EMAIL AS SignedEmail,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tse.EMAIL\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM CRS_REPORTS r \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tLEFT JOIN SIGNED_EMAILS se ON se.EDRPOU = r.EDRPOU_SENDER\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE r.STATUS IN({_db.Param("status1")}, {_db.Param("status2")}, {_db.Param("status3")})\r\n                                                                                            UNION {(_db.IsDbOracle ? "ALL" : string.Empty)}\r\n                                                                                            SELECT {(!_db.IsDbOracle ? "DISTINCT" : string.Empty)} \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\ts.EDRPOU_SENDER AS Edrpou, \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\ts.GATE_ID AS GateId,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tse.SIGNED_EMAIL AS SignedEmail,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tse.EMAIL\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM J13087_MAIN s \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tLEFT JOIN SIGNED_EMAILS se ON se.EDRPOU = s.EDRPOU_SENDER\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE s.STATUS IN({_db.Param("status1")}, {_db.Param("status2")}, {_db.Param("status3")})", 
						new { status1 = status1, status2 = status2, status3 = status3 });
					// Duplicates are removed with LINQ Distinct, so which items count as equal
					// depends on how SendInfo compares.
					if (_db.IsDbOracle)
					{
						sendInfo = sendInfo.Distinct().ToList();
					}
					foreach (SendInfo item in sendInfo)
					{
						// GetGateUrlAsync throws when a GATE_ID has no GATES row. The exception
						// leaves the whole method, and the remaining senders are not polled.
						string? gateUrl = await GetGateUrlAsync(item.GateId);
						GateSoapClient client = new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, gateUrl);
						ReceiveAllResponse? response = null;
						try
						{
							response = await client.ReceiveAllAsync(item.SignedEmail, 1);
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Шлюз недоступний при отриманні квитанцій методом ReceiveAll для ЕДРПОУ {edrpou}, email {email}, шлюз {gateUrl}", item.Edrpou, item.Email, gateUrl);
						}
						if (response != null)
						{
							_logger.LogInformation("Відповідь шлюза {gateUrl} = {status}", gateUrl, response.Body.ReceiveAllResult.ToString());
							if (response.Body.ReceiveAllResult == Status.OK)
							{
								// Unlike the cloud job, the folder comes from the row's EDRPOU
								// rather than from a parsed header, and the bodies are saved
								// exactly as received.
								string receiptsDir;
								if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
								{
									receiptsDir = Path.Combine(_appConfig.Value.LocalStorageDir, item.Edrpou);
								}
								else
								{
									receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, item.Edrpou);
								}
								if (!Directory.Exists(receiptsDir))
								{
									try
									{
										Directory.CreateDirectory(receiptsDir);
									}
									catch (Exception ex)
									{
										_logger.LogError(ex, "Помилка створення папки для квитанції {receiptsDir}", receiptsDir);
									}
								}
								foreach (govgate.Message message in response.Body.messages)
								{
									// Same id-dash-name pattern as the cloud job, so both modes
									// produce files the readers can sort and match.
									string messagePath = Path.Combine(receiptsDir, $"{message.id}-{message.fileName}");
									try
									{
										await File.WriteAllBytesAsync(messagePath, message.body);
										_logger.LogInformation("Файл квитанції збережено {messagePath}", messagePath);
									}
									catch (Exception ex)
									{
										_logger.LogError(ex, "Помилка запису файлу отриманої квитанції {messagePath}", messagePath);
									}
								}
							}
						}
						else
						{
							_logger.LogError("Відповідь від шлюза = null {gate}", gateUrl);
						}
						response = null;
					}
					return string.Empty;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Lists the receipt files in the organisation's folder that belong to it, lowest gate id
		/// first. A file counts when its XML name matches a report of the main org or one of its
		/// PFU orgs, or a statement or attachment of the main org. Failing those, it counts when
		/// the name itself carries this EDRPOU and the type J1408701. Unmatched files stay on disk
		/// but are not listed.
		/// </summary>
		public async Task<List<IncommingMailMessage>> GetFilesListAsync(BratavexContextOrg mainOrg)
		{
			List<IncommingMailMessage> ret = new List<IncommingMailMessage>();
			string receiptsDir;
			// The job writes receipts to LocalStorageDir in both modes, so they are read from there.
			if (_appConfig.Value.IsCloud || !string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				// Both branches resolve to LocalStorageDir/edrpou when that setting is filled and
				// to Receipts/edrpou under the working directory otherwise.
				if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
				{
					receiptsDir = Path.Combine(_appConfig.Value.LocalStorageDir, mainOrg.Edrpou);
				}
				else
				{
					receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, mainOrg.Edrpou);
				}
			}
			else
			{
				receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, mainOrg.Edrpou);
			}
			if (Directory.Exists(receiptsDir))
			{
				string[] files = Directory.GetFiles(receiptsDir);
				// A report can belong to the main organisation or to any of its PFU organisations,
				// so all their codes go into the IN list. Statements and attachments are matched
				// only on the main code.
				List<long> orgs = new List<long>() { mainOrg.Code };
				orgs.AddRange(mainOrg.OrgsPFU.Select(o => { return o.Code; }));
				if (files != null)
				{
					// Sorting by the numeric prefix keeps gate order, for example 9-X.RPL comes
					// before 10-Y.RPL, which a plain string sort would reverse. Every file in the
					// folder must start with digits and a dash, or Convert.ToInt64 throws.
					files = files.OrderBy(f => { return Convert.ToInt64(Path.GetFileName(f).Split("-")[0]); }).ToArray();
					using (IDbConnection connect = await _db.ConnectAsync())
					{
						foreach (string file in files)
						{
							// The segment between the first and second dash, with .RPL replaced by
							// .XML, names the document the receipt answers, for example
							// 105-ABC.RPL gives ABC.XML.
							string xmlFileName = Path.GetFileName(file).Split("-")[1].Replace(".RPL", ".XML");
							string reportSql = $"SELECT COUNT (*)\r\n\t\t\t\t\t\t\t\t\t\t\t\tFROM CRS_REPORTS\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE XML_NAME = {_db.Param("xmlFileName")} AND ORG_PFU_CODE {_db.InParam("orgs")}";
							long ReportCount = await connect.ExecuteScalarAsync<long>(reportSql, new { xmlFileName, orgs });
							if (ReportCount > 0)
							{
								IncommingMailMessage incommingMailMessage = new IncommingMailMessage();
								incommingMailMessage.IdOrg = mainOrg.Code;
								incommingMailMessage.Edrpou = mainOrg.Edrpou;
								incommingMailMessage.FileName = Path.GetFileName(file);
								ret.Add(incommingMailMessage);
							}
							else
							{
								// Statements and their attachments are tied to the organisation
								// through ORG_MAIN_CODE alone, so a PFU code never matches here.
								string decisionSql = $"SELECT COUNT(*) FROM J13087_MAIN WHERE FILE_NAME = {_db.Param("xmlFileName")} AND ORG_MAIN_CODE = {_db.Param("Code")}";
								long decisionCount = await connect.ExecuteScalarAsync<long>(decisionSql, new { xmlFileName, mainOrg.Code });
								if (decisionCount > 0)
								{
									IncommingMailMessage incommingMailMessage = new IncommingMailMessage();
									incommingMailMessage.IdOrg = mainOrg.Code;
									incommingMailMessage.Edrpou = mainOrg.Edrpou;
									incommingMailMessage.FileName = Path.GetFileName(file);
									ret.Add(incommingMailMessage);
								}
								else
								{
									string attachmentSql = $@"SELECT 
                                                COUNT(*) 
                                            FROM J13087_ATTACHMENTS a
                                            JOIN J13087_MAIN m ON a.PARENT_CODE = m.ID
                                            WHERE a.FILE_NAME = {_db.Param("xmlFileName")} AND m.ORG_MAIN_CODE = {_db.Param("Code")}";
									long attachmentCount = await connect.ExecuteScalarAsync<long>(attachmentSql, new { xmlFileName, mainOrg.Code });
									if (attachmentCount > 0)
									{
										IncommingMailMessage incommingMailMessage = new IncommingMailMessage();
										incommingMailMessage.IdOrg = mainOrg.Code;
										incommingMailMessage.Edrpou = mainOrg.Edrpou;
										incommingMailMessage.FileName = Path.GetFileName(file);
										ret.Add(incommingMailMessage);
									}
									else
									{
										// This fallback is for decision files that have no
										// database row yet. Characters 4 to 13 of the name hold a
										// zero-padded EDRPOU and characters 14 to 21 the document
										// type. For example, 0012345678 at index 4 gives 12345678
										// after TrimStart. Both values must match for the file to
										// be listed.
										string edrpou = xmlFileName.Substring(4, 10).TrimStart('0');
										string docTypeId = xmlFileName.Substring(14, 8);
										if (edrpou == mainOrg.Edrpou && docTypeId == "J1408701")
										{
											IncommingMailMessage incommingMailMessage = new IncommingMailMessage();
											incommingMailMessage.IdOrg = mainOrg.Code;
											incommingMailMessage.Edrpou = mainOrg.Edrpou;
											incommingMailMessage.FileName = Path.GetFileName(file);
											ret.Add(incommingMailMessage);
										}
									}
								}
							}
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Counts, per organisation, the same receipt files that GetFilesListAsync lists, and
		/// returns the name of every file in the folder. A report match is credited to the report's
		/// ORG_PFU_CODE, and the first time a code appears it gets a new entry named from the org
		/// table. Statement, attachment and name-based decision matches all go to the main
		/// organisation's entry, which is created first as Orgs[0].
		/// </summary>
		public async Task<NotificationsViewModel> GetNotificationsAsync(BratavexContextOrg mainOrg)
		{
			NotificationsViewModel ret = new NotificationsViewModel()
			{
				Orgs = new List<NotificationsOrgViewModel>()
				{
					new NotificationsOrgViewModel()
					{
						Code = mainOrg.Code,
						Name = mainOrg.Name
					}

				}
			};

			string receiptsDir;
			// The job writes receipts to LocalStorageDir in both modes, so they are read from there.
			if (_appConfig.Value.IsCloud || !string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
				{
					receiptsDir = Path.Combine(_appConfig.Value.LocalStorageDir, mainOrg.Edrpou);
				}
				else
				{
					receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, mainOrg.Edrpou);
				}
			}
			else
			{
				receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, mainOrg.Edrpou);
			}
			if (Directory.Exists(receiptsDir))
			{
				string[] files = Directory.GetFiles(receiptsDir);
				// Same numeric ordering as in GetFilesListAsync, with the same requirement that
				// every name starts with digits and a dash.
				files = files.OrderBy(f => { return Convert.ToInt64(Path.GetFileName(f).Split("-")[0]); }).ToArray();
				if (files != null)
				{
					List<long> orgs = new List<long>() { mainOrg.Code };
					orgs.AddRange(mainOrg.OrgsPFU.Select(o => { return o.Code; }));
					using (IDbConnection connect = await _db.ConnectAsync())
					{
						foreach (string file in files)
						{
							string xmlFileName = Path.GetFileName(file).Split("-")[1].Replace(".RPL", ".XML");
							string reportSql = $"SELECT\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tORG_PFU_CODE\r\n\t\t\t\t\t\t\t\t\t\t\t\tFROM CRS_REPORTS\r\n\t\t\t\t\t\t\t\t\t\t\t\tWHERE XML_NAME = {_db.Param("xmlFileName")} AND ORG_PFU_CODE {_db.InParam("orgs")}";
							// QueryFirstOrDefaultAsync returns the first matching ORG_PFU_CODE or
							// null, so a file is counted once even when several report rows share
							// its XML name.
							long? orgCode = await connect.QueryFirstOrDefaultAsync<long?>(reportSql, new { xmlFileName, orgs });
							if (orgCode.HasValue)
							{
								ret.TotalCount++;
								// When the report belongs to the main organisation itself, this
								// finds Orgs[0]. A PFU organisation gets its own entry the first
								// time it appears, so two files for code 7 give one entry with
								// Count 2.
								IEnumerable<NotificationsOrgViewModel> orgs1 = ret.Orgs.Where(o => o.Code == orgCode.Value);
								if (orgs1.Count() > 0)
								{
									orgs1.First().Count++;
								}
								else
								{
									string? orgName = await connect.QueryFirstOrDefaultAsync<string?>($"SELECT Name FROM org WHERE code = {_db.Param("orgCode")}", new { orgCode });
									ret.Orgs.Add(new NotificationsOrgViewModel()
									{
										Code = orgCode.Value,
										Count = 1,
										Name = orgName
									});
								}
							}
							else
							{
								string decisionSql = $"SELECT ORG_MAIN_CODE FROM J13087_MAIN WHERE FILE_NAME = {_db.Param("xmlFileName")} AND ORG_MAIN_CODE = {_db.Param("Code")}";
								orgCode = await connect.QueryFirstOrDefaultAsync<long?>(decisionSql, new { xmlFileName, mainOrg.Code });
								if (orgCode.HasValue)
								{
									ret.TotalCount++;
									// Statement matches are limited to the main code by the query,
									// so they always belong to Orgs[0].
									ret.Orgs[0].Count++;
								}
								else
								{
									string attachmentSql = $@"SELECT 
                                                COUNT(*) 
                                            FROM J13087_ATTACHMENTS a
                                            JOIN J13087_MAIN m ON a.PARENT_CODE = m.ID
                                            WHERE a.FILE_NAME = {_db.Param("xmlFileName")} AND m.ORG_MAIN_CODE = {_db.Param("Code")}";
									long attachmentCount = await connect.ExecuteScalarAsync<long>(attachmentSql, new { xmlFileName, mainOrg.Code });
									if (attachmentCount > 0)
									{
										ret.TotalCount++;
										ret.Orgs[0].Count++;
									}
									else
									{
										string edrpou = xmlFileName.Substring(4, 10).TrimStart('0');
										string docTypeId = xmlFileName.Substring(14, 8);
										if (edrpou == mainOrg.Edrpou && docTypeId == "J1408701")
										{
											ret.TotalCount++;
											ret.Orgs[0].Count++;
										}
									}
								}
							}
							// Every file is listed here, matched or not, while TotalCount only
							// grows for matched files.
							ret.Files.Add(Path.GetFileName(file));
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// First step of processing one stored receipt. It reads the file and peels transport
		/// header, signature, packing and private-encryption layers in whatever order BufferGetType
		/// reports them, and it stops at the first block encrypted for recipients. The result tells
		/// the caller to show an error or to decrypt, with the certificate list and the encrypted
		/// data, or it carries ProcMessageAsync's outcome.
		/// </summary>
		public async Task<IncommingMailMessageInfo> BeginProcMessageAsync(IncommingMailMessageModel message)
		{
			IncommingMailMessageInfo ret = new IncommingMailMessageInfo();
			string filePath;
			if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				filePath = Path.Combine(_appConfig.Value.LocalStorageDir, message.Edrpou, message.FileName);
			}
			else
			{
				filePath = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, message.Edrpou, message.FileName);
			}
			// The XML name is computed before the existence check because the "already processed"
			// message also uses it.
			string xmlFileName = message.FileName.Split("-")[1].Replace(".RPL", ".XML");
			// ProcMessageAsync and DeleteReceipt remove the file when they are done, so a missing
			// file is reported as already processed.
			if (File.Exists(filePath))
			{
				byte[] fileData = File.ReadAllBytes(filePath);
				// The leading email and its zero terminator are cut so that BufferGetType sees the
				// first crypto block. fileData keeps the raw bytes for any copy to the Debug
				// folder.
				byte[] file = RemoveLeadEMail(fileData);
				byte[]? dataToProcess = null;
				// oldBuffer is the working buffer that each case replaces with its inner content.
				// file keeps the de-prefixed bytes for the non-notification path.
				byte[] oldBuffer = new byte[file.Length];
				Array.Copy(file, oldBuffer, file.Length);
				CryptoServices.USCBuffType bufType = _crypto.BufferGetType(oldBuffer);
				bool error = false;
				string? errorString = null;
				List<CSPLibNET.UACertificateInfo>? encryptCerts = null;
				// The loop runs until BufferGetType returns BUF_ERROR, a case sets errorString, or
				// the encrypted-for-recipients block sets error.
				while ((bufType != CryptoServices.USCBuffType.BUF_ERROR) && string.IsNullOrEmpty(errorString) && !error)
				{
					switch (bufType)
					{
						case CryptoServices.USCBuffType.BUF_MAILHEADER:
							// транспортний заголовок
							MailHeader mailHeader = new MailHeader();
							// ParseBlock hands back the bytes after the header as the new working
							// buffer. dataToProcess keeps a copy of those post-header bytes as the
							// input for a later decryption. A header that does not parse leaves
							// message.MailHeader unset, and the check after the loop reports that.
							if (mailHeader.ParseBlock(oldBuffer, out oldBuffer))
							{
								message.MailHeader = mailHeader;
								dataToProcess = new byte[oldBuffer.Length];
								Array.Copy(oldBuffer, dataToProcess, oldBuffer.Length);
							}
							break;
						case CryptoServices.USCBuffType.BUF_UNI_SIGN:
							// знімаємо підпис
							try
							{
								// DfsCheckSign verifies and strips one signature layer and returns
								// the signed content through the last out parameter into
								// oldBuffer. The timestamp, signing time and OCSP outputs are not
								// used here.
								CryptoServices.CryptoResult unsignResult = _crypto.DfsCheckSign(oldBuffer, out byte[] buffer, out CSPLibNET.UATSInfo tSInfo, out CSPLibNET.UATSInfo signTime, out CSPLibNET.UAOCSPCertInfo ocspInfo, out oldBuffer);
								if (unsignResult.Code != CryptoServices.CPReturnCodes.USCRV_E_OK)
								{
									_logger.LogError("Помилка зняття підпису файлу {fileName} code = {code}, message = {message}", message.FileName, unsignResult.Code.ToString(), unsignResult.Message);
									errorString = $"Помилка зняття підпису файлу {message.FileName}";
								}
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Помилка зняття підпису файлу {fileName}", message.FileName);
								errorString = $"Помилка зняття підпису файлу {message.FileName}";
							}
							break;
						case CryptoServices.USCBuffType.BUF_PACKED_XML:
							// розпаковка
							try
							{
								// The unpacked result replaces the working buffer, and the next
								// loop pass classifies it.
								oldBuffer = CryptoPackedXml.PackedXml.UnPackSignBuffIfNeeded(oldBuffer);
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Помилка розпакування файлу {fileName}", message.FileName);
								errorString = $"Помилка розпакування файлу {message.FileName}";
							}
							break;
						case CryptoServices.USCBuffType.BUF_PRV_ENCRYPT:
							// підготовка до розшифрування, формування списку сертифікатів шифрування
							try
							{
								// GetCryptCert works on oldBuffer by reference. The symmetric key
								// it returns is not used further in this method.
								CryptoServices.CPReturnCodes errorCode = _crypto.GetCryptCert(ref oldBuffer, out byte[] symKey);
								if (errorCode != CryptoServices.CPReturnCodes.USCRV_E_OK)
								{
									_logger.LogError("Помилка отримання сертифікату яким було зашифровано {fileName}, code = {code}", message.FileName, errorCode.ToString());
									errorString = $"Помилка отримання сертифікату яким було зашифровано {message.FileName}";
								}
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Помилка отримання сертифікату яким було зашифровано {fileName}", message.FileName);
								errorString = $"Помилка отримання сертифікату яким було зашифровано {message.FileName}";
							}
							break;
						case CryptoServices.USCBuffType.BUF_UNI_ENCRYPT:
							// error is set before the call, so the loop stops after this block
							// whether or not the certificate list can be read. Here the flag means
							// the file needs decryption, not that it failed.
							error = true;
							// отримання інформації щодо зашифрування
							try
							{
								CryptoServices.CryptoResult decryptResult = _crypto.GetCryptInfo(oldBuffer, out encryptCerts);
								if (decryptResult.Code != CryptoServices.CPReturnCodes.USCRV_E_OK)
								{
									_logger.LogError("Помилка отримання сертифікатів на які було зашифровано {fileName} code = {code}, message = {message}", message.FileName, decryptResult.Code.ToString(), decryptResult.Message);
									errorString = $"Помилка отримання сертифікатів на які було зашифровано {message.FileName}";
								}
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Помилка отримання сертифікатів на які було зашифровано {fileName}", message.FileName);
								errorString = $"Помилка отримання сертифікатів на які було зашифровано {message.FileName}";
							}
							break;
						// Any other block type, BUF_CADES_SIGN included, ends processing with an
						// unknown-block message.
						default:
							errorString = $"Невідомий тип блоку {bufType.ToString()} в файлі {message.FileName}";
							break;
					}
					bufType = _crypto.BufferGetType(oldBuffer);
				}
				// The variable edrpou holds characters 14 to 21 of the XML name, the document-type
				// span. Only J1408701 files may lack KVTNUM.
				string edrpou = xmlFileName.Substring(14, 8);
				// A header with SUBJECT, RCV_EDRPOU and FILENAME is required, and KVTNUM is also
				// required unless the type span is J1408701. This check runs before errorString is
				// looked at, so a missing header is reported in place of a crypto error.
				if (message.MailHeader == null || message.MailHeader.GetValue(MailHeader.HeaderKeys.SUBJECT) == null || message.MailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU) == null || message.MailHeader.GetValue(MailHeader.HeaderKeys.FILENAME) == null || (message.MailHeader.GetValue(MailHeader.HeaderKeys.KVTNUM) == null && edrpou != "J1408701"))
				{
					_logger.LogError("Відсутній або некорректний транспортний заголовок файлу {fileName}", message.FileName);
					ret.Action = IncommingMailMessageAction.ShowError;
					ret.Data = new { Error = $"Відсутній або некорректний транспортний заголовок файлу {message.FileName}." };
					string? rcvEdrpou = null;
					if (message.MailHeader != null && message.MailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU) != null)
					{
						rcvEdrpou = message.MailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU);
					}
					// The RCV_EDRPOU, when present, picks the Debug subfolder. The original is
					// deleted only after its copy has been written.
					await MoveToDebugDirAndDelete(filePath, message.FileName, rcvEdrpou, fileData);
				}
				else
				{
					if (!string.IsNullOrEmpty(errorString))
					{
						ret.Action = IncommingMailMessageAction.ShowError;
						ret.Data = new { Error = errorString };
						// MailHeader is non-null here because the header check above passed.
						await MoveToDebugDirAndDelete(filePath, message.FileName, message.MailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU), fileData);
					}
					else
					{
						// Повернути сертифікати шифрування. Коли відкриються всі сертифікати з файлу,
						// треба повторно викликати метод обробки файлу message.FileName
						if (error)
						{
							// Reaching this branch means GetCryptInfo returned OK, because every
							// failure sets errorString, so encryptCerts is filled. Each
							// certificate's issuer, serial number and subject key identifier are
							// passed on so the caller can find a matching key.
							message.CryptInfoList = new List<IncommingMailMessageCertInfo>();
							foreach (CSPLibNET.UACertificateInfo item in encryptCerts!)
							{
								IncommingMailMessageCertInfo certInfo = new IncommingMailMessageCertInfo();
								certInfo.IssuerSN = item.issuerID;
								certInfo.SN = item.serialNumber;
								certInfo.Serial = item.subjectKeyIdentifier;
								message.CryptInfoList.Add(certInfo);
							}
							// EncryptedDoc is the buffer as it stood right after the transport
							// header was removed, not the innermost encrypted block, so any
							// wrapping layers are sent along with it.
							message.EncryptedDoc = dataToProcess;
							ret.Action = IncommingMailMessageAction.Decrypt;
							ret.Data = message;
						}
						else
						{
							// KVTNUM is converted to a ReceiptType. A notification goes on as its
							// fully unwrapped content. Any other type goes on as the whole
							// de-prefixed file, header included, because ProcMessageAsync parses
							// and strips that header itself.
							ReceiptType receiptType = (ReceiptType)Convert.ToInt32(message.MailHeader.GetValue(MailHeader.HeaderKeys.KVTNUM));
							if (receiptType == ReceiptType.Notification)
							{
								message.Doc = oldBuffer;
							}
							else
							{
								message.Doc = file;
							}
							ProcMessageResult? result = await ProcMessageAsync(message);
							ret.Action = IncommingMailMessageAction.None;
							ret.Data = result;
						}
					}
				}
			}
			else
			{
				ret.Action = IncommingMailMessageAction.ShowError;
				ret.Data = new { Error = $"Файл вже оброблено {xmlFileName}" };
			}
			return ret;
		}

		/// <summary>
		/// Copies a rejected file to Receipts/Debug, under LocalStorageDir or the working
		/// directory, inside an EDRPOU subfolder when one is given, and then deletes the original
		/// when a path is given. If the folder cannot be created or the copy cannot be written, the
		/// method returns early and the original stays.
		/// </summary>
		private async Task MoveToDebugDirAndDelete(string? oldFilePath, string fileName, string? edrpou, byte[] file)
		{
			string debugDirPath;
			if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				debugDirPath = Path.Combine(_appConfig.Value.LocalStorageDir, _receiptsDir, _debugDir);
			}
			else
			{
				debugDirPath = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, _debugDir);
			}
			if (!string.IsNullOrEmpty(edrpou))
			{
				debugDirPath = Path.Combine(debugDirPath, edrpou);
			}
			if (!Directory.Exists(debugDirPath))
			{
				try
				{
					Directory.CreateDirectory(debugDirPath);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Помилка створення папки для пошкоджених файлів {debugDirPath}", debugDirPath);
					return;
				}
			}
			string debugFilePath = Path.Combine(debugDirPath, fileName);
			try
			{
				await File.WriteAllBytesAsync(debugFilePath, file);
				_logger.LogInformation("Файл з помилками переміщено в {debugFilePath}", debugFilePath);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка запису файлу {debugFilePath}");
				return;
			}
			if (!string.IsNullOrEmpty(oldFilePath))
			{
				try
				{
					File.Delete(oldFilePath);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Помилка видалення файлу {oldFilePath}", oldFilePath);
				}
			}
		}

		/// <summary>
		/// Applies one unwrapped receipt to the database. The XML name is tried in order as a
		/// report, a statement, an attachment and finally, by name, as a J1408701 decision, and the
		/// first hit wins. A non-null message.Doc selects the BeginProcMessageAsync path; otherwise
		/// SignedDoc is used. On success the file is deleted and the stored receipt id is returned;
		/// when nothing matches, null is returned and the file stays.
		/// </summary>
		public async Task<ProcMessageResult?> ProcMessageAsync(IncommingMailMessageModel message, string? editor = null)
		{
			string filePath;
			if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				filePath = Path.Combine(_appConfig.Value.LocalStorageDir, message.Edrpou, message.FileName);
			}
			else
			{
				filePath = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, message.Edrpou, message.FileName);
			}
			string xmlFileName = message.FileName.Split("-")[1].Replace(".RPL", ".XML");
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				long? reportId = await connect.QueryFirstOrDefaultAsync<long?>($"SELECT ID FROM CRS_REPORTS WHERE XML_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
				if (reportId.HasValue)
				{
					// The status is read before any update, so the transitions below depend on the
					// state the document was in when the receipt arrived.
					CrsWeb.Models.Docs.ReportStatus oldStatus = (await _docService.GetStatusAsync(reportId.Value)).Value;
					if (message.Doc != null)
					{
						// KVTNUM picks the receipt type. MailHeader must already be filled, as
						// BeginProcMessageAsync does.
						ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
						long id = 0;
						if (type == ReceiptType.Notification)
						{
							// A notification is stored as it is and only moves EnRoute to
							// Waiting1. A later state is left unchanged, for example a report
							// already in Waiting2 stays there.
							id = await SetReportReceipt(ReceiptType.Notification, xmlFileName, reportId.Value, message.Doc);
							await UpdateReportNotificationDateAsync(reportId.Value);
							if (oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute)
							{
								await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting1);
							}
						}
						else
						{
							// accepted is true only when RESULT is the string "0". Any other
							// value, a missing one included, counts as rejected.
							bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
							MailHeader mailHeader = new MailHeader();
							// Doc still starts with the transport header here. When the header
							// parses, only the bytes after it are stored.
							if (mailHeader.ParseBlock(message.Doc, out byte[] receiptFile))
							{
								message.Doc = receiptFile;
							}
							id = await SetReportReceipt(type, xmlFileName, reportId.Value, message.Doc);
							if (accepted)
							{
								// An accepted Receipt1 advances only from Waiting1 or EnRoute to
								// Waiting2, so an Accepted report is not moved back. Any other
								// accepted type sets Accepted whatever the old status was.
								if (type == ReceiptType.Receipt1)
								{
									if (oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute)
									{
										await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
									}
								}
								else
								{
									await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
								}
							}
							else
							{
								// A rejected receipt of any type sets Unaccepted, whatever the old
								// status was.
								await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
							}
							// Only Receipt1 and Receipt2 write a date and an acceptance flag; the
							// helper ignores other types.
							await UpdateReceiptsDateAsync(reportId.Value, type, accepted);
						}
						// Deleting the file marks it as processed, and BeginProcMessageAsync then
						// reports it as already handled.
						File.Delete(filePath);
						return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
					}
					else
					{
						// signed
						ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
						// The signed path follows the same rules but has no notification branch.
						// Every type is handled as a receipt, and SignedDoc is stored instead of
						// Doc.
						bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
						MailHeader mailHeader = new MailHeader();
						if (mailHeader.ParseBlock(message.SignedDoc, out byte[] receiptFile))
						{
							message.SignedDoc = receiptFile;
						}
						long id = await SetReportReceipt(type, xmlFileName, reportId.Value, message.SignedDoc);
						if (accepted)
						{
							if (type == ReceiptType.Receipt1)
							{
								if (oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute)
								{
									await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
								}
							}
							else
							{
								await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
							}
						}
						else
						{
							await _docService.UpdateReportStatusAsync(reportId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
						}
						await UpdateReceiptsDateAsync(reportId.Value, type, accepted);
						File.Delete(filePath);
						return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
					}
				}
				else
				{
					// чи це квитанція на повідомлення (виписку)
					long? statementId = await connect.QueryFirstOrDefaultAsync<long?>($"SELECT ID FROM J13087_MAIN WHERE FILE_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
					if (statementId.HasValue)
					{
						// Statements follow the report rules, with extra guards so that an
						// Unaccepted statement is never moved on to Waiting2 or Accepted.
						CrsWeb.Models.Docs.ReportStatus oldStatus = (await _statementService.GetStatementStatusAsync(statementId.Value)).Value;
						if (message.Doc != null)
						{
							ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
							long id = 0;
							if (type == ReceiptType.Notification)
							{
								id = await SetStatementReceipt(ReceiptType.Notification, xmlFileName, statementId.Value, message.Doc);
								await UpdateStatementNotificationDateAsync(statementId.Value);
								if (oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute)
								{
									await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting1);
								}
							}
							else
							{
								bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
								MailHeader mailHeader = new MailHeader();
								if (mailHeader.ParseBlock(message.Doc, out byte[] receiptFile))
								{
									message.Doc = receiptFile;
								}
								id = await SetStatementReceipt(type, xmlFileName, statementId.Value, message.Doc);
								if (accepted)
								{
									if (type == ReceiptType.Receipt1)
									{
										if ((oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute) && oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
										{
											await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
										}
									}
									else
									{
										if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
										{
											await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
											// An accepted final receipt also marks every
											// attachment of the statement Accepted and copies the
											// second-receipt date and flag to them.
											await UpdateAttachmentsStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
											await SetAttachmentsReceipt2Data(statementId.Value, accepted);
										}
									}
								}
								else
								{
									if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
									{
										await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
									}
									// A rejection always marks all attachments Unaccepted, even
									// when the statement already was Unaccepted. The
									// second-receipt data is copied to them only for Receipt2.
									await UpdateAttachmentsStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
									if (type == ReceiptType.Receipt2)
									{
										await SetAttachmentsReceipt2Data(statementId.Value, accepted);
									}
								}
								await UpdateStatementDateAsync(statementId.Value, type, accepted);
							}
							File.Delete(filePath);
							return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
						}
						else
						{
							// signed
							ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
							// Same statement rules as the Doc path, without the notification
							// branch.
							bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
							MailHeader mailHeader = new MailHeader();
							if (mailHeader.ParseBlock(message.SignedDoc, out byte[] receiptFile))
							{
								message.SignedDoc = receiptFile;
							}
							long id = await SetStatementReceipt(type, xmlFileName, statementId.Value, message.SignedDoc);
							if (accepted)
							{
								if (type == ReceiptType.Receipt1)
								{
									if ((oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute) && oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
									{
										await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
									}
								}
								else
								{
									if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
									{
										await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
										await UpdateAttachmentsStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
										await SetAttachmentsReceipt2Data(statementId.Value, accepted);
									}
								}
							}
							else
							{
								if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
								{
									await _statementService.UpdateStatementStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
								}
								await UpdateAttachmentsStatusAsync(statementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
								if (type == ReceiptType.Receipt2)
								{
									await SetAttachmentsReceipt2Data(statementId.Value, accepted);
								}
							}
							await UpdateStatementDateAsync(statementId.Value, type, accepted);
							File.Delete(filePath);
							return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
						}
					}
					else
					{
						// чи це квитанція на документ довільного формату (додаток)
						(long? attachmentId, long? attachmentStatementId) = await connect.QueryFirstOrDefaultAsync<(long?, long?)>($"SELECT ID, PARENT_CODE FROM J13087_ATTACHMENTS WHERE FILE_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
						// The tuple receives ID and then PARENT_CODE by column order, and both are
						// null when no attachment has that file name.
						if (attachmentId.HasValue)
						{
							// Attachments advance like statements. A rejected receipt on one
							// attachment, however, marks its parent statement and all sibling
							// attachments Unaccepted.
							CrsWeb.Models.Docs.ReportStatus oldStatus = (await _statementService.GetAttachmentStatusAsync(attachmentId.Value)).Value;
							if (message.Doc != null)
							{
								ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
								long id = 0;
								if (type == ReceiptType.Notification)
								{
									id = await SetAttachmentReceipt(ReceiptType.Notification, xmlFileName, attachmentId.Value, message.Doc);
									await UpdateAttachmentNotificationDateAsync(attachmentId.Value);
									if (oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute)
									{
										await _statementService.UpdateAttachmentStatusAsync(attachmentId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting1);
									}
								}
								else
								{
									bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
									MailHeader mailHeader = new MailHeader();
									if (mailHeader.ParseBlock(message.Doc, out byte[] receiptFile))
									{
										message.Doc = receiptFile;
									}
									id = await SetAttachmentReceipt(type, xmlFileName, attachmentId.Value, message.Doc);
									if (accepted)
									{
										if (type == ReceiptType.Receipt1)
										{
											if ((oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute) && oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
											{
												await _statementService.UpdateAttachmentStatusAsync(attachmentId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
											}
										}
										else
										{
											if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
											{
												await _statementService.UpdateAttachmentStatusAsync(attachmentId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
											}
										}
									}
									else
									{
										// attachmentStatementId is the PARENT_CODE from the lookup
										// above, so the whole statement and every attachment under
										// it are rejected together.
										await UpdateAttachmentsStatusAsync(attachmentStatementId!.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
										await _statementService.UpdateStatementStatusAsync(attachmentStatementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
									}
									await UpdateAttachmentDateAsync(attachmentId.Value, type, accepted);
								}
								File.Delete(filePath);
								return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
							}
							else
							{
								// signed
								ReceiptType type = (ReceiptType)Convert.ToInt32(message.MailHeader!.GetValue(MailHeader.HeaderKeys.KVTNUM));
								// Same attachment rules without the notification branch, taking
								// the receipt from SignedDoc.
								bool accepted = message.MailHeader.GetValue(MailHeader.HeaderKeys.RESULT) == "0";
								MailHeader mailHeader = new MailHeader();
								if (mailHeader.ParseBlock(message.SignedDoc, out byte[] receiptFile))
								{
									message.SignedDoc = receiptFile;
								}
								long id = await SetAttachmentReceipt(type, xmlFileName, attachmentId.Value, message.SignedDoc);
								if (accepted)
								{
									if (type == ReceiptType.Receipt1)
									{
										if ((oldStatus == CrsWeb.Models.Docs.ReportStatus.Waiting1 || oldStatus == CrsWeb.Models.Docs.ReportStatus.EnRoute) && oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
										{
											await _statementService.UpdateAttachmentStatusAsync(attachmentId.Value, CrsWeb.Models.Docs.ReportStatus.Waiting2);
										}
									}
									else
									{
										if (oldStatus != CrsWeb.Models.Docs.ReportStatus.Unaccepted)
										{
											await _statementService.UpdateAttachmentStatusAsync(attachmentId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
										}
									}
								}
								else
								{
									await UpdateAttachmentsStatusAsync(attachmentStatementId!.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
									await _statementService.UpdateStatementStatusAsync(attachmentStatementId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
								}
								await UpdateAttachmentDateAsync(attachmentId.Value, type, accepted);
								File.Delete(filePath);
								return new ProcMessageResult() { ReceiptId = id, MailHeader = message.MailHeader };
							}
						}
						else
						{
							// чи це рішення (J1408701, тобто Довідка повідомлення)
							string docTypeId = xmlFileName.Substring(14, 8);
							// Only files whose type span is J1408701 are processed as decisions.
							// Anything else falls through to return null.
							if (docTypeId == "J1408701")
							{
								// зняти всі ЕЦП з файлу
								byte[] unsignAllBuffer = UnsignAll(message.SignedDoc, xmlFileName);
								DecisionXmlModel? xmlModel;
								// The unsigned XML is read as code page 1251 text into
								// DecisionXmlModel.
								using (MemoryStream memoryStream = new MemoryStream(unsignAllBuffer))
								using (StreamReader reader = new StreamReader(memoryStream, Encoding.GetEncoding(1251)))
								{
									XmlSerializer serializer = new XmlSerializer(typeof(DecisionXmlModel));
									xmlModel = (DecisionXmlModel)serializer.Deserialize(reader);
								}
								// The main organisation is found by the TIN in the XML head, and
								// its Code becomes OrgMainCode.
								OrgModel? orgMain = (await _orgStore.GetMainOrgAsync(xmlModel.Head.TIN)).Value;
								// Only the first linked document is used to find the statement. A
								// decision whose linked file has no statement is still stored,
								// with DocStmtId null.
								long? docStmtId = await GetStatementIdByXmlFileNameAsync(xmlModel.Head.LINKED_DOCS.DOC[0].FILENAME);
								if (docStmtId.HasValue)
								{
									// Earlier decisions for the same statement are deleted first,
									// so reprocessing leaves a single decision for it.
									await connect.ExecuteAsync($"DELETE FROM J13087_DECISION WHERE DOC_STMT_ID = {_db.Param("docStmtId")}", new { docStmtId });
								}
								// D_FILL must be eight digits for day, month and year, and its
								// month and year become the period. ParseExact throws on any other
								// form.
								DateTime formDate = DateTime.ParseExact(xmlModel.Head.D_FILL, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
								// Status is 10 when N1 is 1 and 9 otherwise. CreateDate is the
								// local processing time.
								DocDecisionDataModel dataModel = new DocDecisionDataModel()
								{
									DocStmtId = docStmtId,
									CreateDate = DateTime.Now,
									NamePfu = xmlModel.Body.NamePfu,
									NumPfu = xmlModel.Body.NumPfu,
									PeriodMonth = formDate.Month,
									PeriodYear = formDate.Year,
									FormId = await _docService.GetFormIdByCharCodeAsync("J1408701"),
									FileName = xmlFileName,
									OrgMainCode = orgMain.Code,
									Editor = editor,
									Status = xmlModel.Body.N1 == 1 ? 10 : 9
								};
								await _statementService.InsertDecisionAsync(dataModel);
								// dataModel.DecisionId is read after InsertDecisionAsync and
								// becomes the DECISION_ID of the stored receipt.
								long id = await InsertDecisionToReceipts(dataModel.DecisionId, message.SignedDoc);
								if (docStmtId.HasValue)
								{
									// N1 equal to 1 accepts the linked statement, otherwise N2
									// equal to 1 rejects it. When neither is set the statement
									// status is left as it is.
									if (xmlModel.Body.N1 == 1)
									{
										await _statementService.UpdateStatementStatusAsync(docStmtId.Value, CrsWeb.Models.Docs.ReportStatus.Accepted);
									}
									else if (xmlModel.Body.N2 == 1)
									{
										await _statementService.UpdateStatementStatusAsync(docStmtId.Value, CrsWeb.Models.Docs.ReportStatus.Unaccepted);
									}
								}
								File.Delete(filePath);
								// The title is chosen from N1 and N2 in the same order as the
								// status update above, and N3 is passed back as the reason.
								return new ProcMessageResult()
								{
									DecisionId = dataModel.DecisionId,
									DecisionNumPfu = xmlModel.Body.NumPfu,
									DecisionReason = xmlModel.Body.N3,
									DecisionTitle = xmlModel.Body.N1 == 1 ? "РІШЕННЯ (про зняття з обліку Підзвітної Фінансової Установи)" : (xmlModel.Body.N2 == 1 ? "РІШЕННЯ (про відмову у знятті з обліку Підзвітної Фінансової Установи)" : "РІШЕННЯ(результат невідомий)"),
									ReceiptId = id,
									MailHeader = message.MailHeader
								};
							}
						}
					}
				}
			}
			// Reached when no report, statement or attachment matches and the name is not a
			// J1408701 decision. The file is left in place.
			return null;
		}

		/// <summary>
		/// Returns the stored receipt bytes. QueryFirstAsync throws when the id does not exist.
		/// </summary>
		public async Task<byte[]?> GetReceiptAsync(long id)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				byte[]? data = await connect.QueryFirstAsync<byte[]?>($"SELECT DATA FROM RECEIPTS WHERE ID = {_db.Param("id")}", new { id });
				return data;
			}
		}

		/// <summary>
		/// A receipt belongs to the organisation when its report, or its statement, has that
		/// ORG_MAIN_CODE. For attachment receipts, COALESCE falls back to the attachment's
		/// PARENT_CODE, so the parent statement decides.
		/// </summary>
		public async Task<bool> IsOrgReceiptAsync(long id, long orgMainCode)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				return await connect.ExecuteScalarAsync<long>($@"SELECT COUNT(*) FROM RECEIPTS r
					LEFT JOIN CRS_REPORTS c ON c.ID = r.REPORT_ID
					LEFT JOIN J13087_ATTACHMENTS a ON a.ID = r.ATTACHMENT_ID
					LEFT JOIN J13087_MAIN m ON m.ID = COALESCE(r.STATEMENT_ID, a.PARENT_CODE)
					WHERE r.ID = {_db.Param("id")} AND (c.ORG_MAIN_CODE = {_db.Param("orgMainCode")} OR m.ORG_MAIN_CODE = {_db.Param("orgMainCode")})", new { id, orgMainCode }) > 0;
			}
		}

		/// <summary>
		/// Returns the first matching report id, or null when no report has that XML name.
		/// </summary>
		public async Task<long?> GetReportIdByXmlFileNameAsync(string xmlFileName)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				return await connect.QueryFirstOrDefaultAsync<long?>($"SELECT ID FROM CRS_REPORTS WHERE XML_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
			}
		}

		/// <summary>
		/// Returns the first matching statement id, or null when no statement has that file name.
		/// </summary>
		public async Task<long?> GetStatementIdByXmlFileNameAsync(string xmlFileName)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				return await connect.QueryFirstOrDefaultAsync<long?>($"SELECT ID FROM J13087_MAIN WHERE FILE_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
			}
		}

		/// <summary>
		/// The first tuple element receives the attachment row's ID and the second its PARENT_CODE,
		/// by column order. Both are null when no attachment has that file name.
		/// </summary>
		public async Task<(long? StatementId, long? AttachmentId)> GetStatementAndAttachmentIdByXmlFileNameAsync(string xmlFileName)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				return await connect.QueryFirstOrDefaultAsync<(long?, long?)>($"SELECT ID, PARENT_CODE FROM J13087_ATTACHMENTS WHERE FILE_NAME = {_db.Param("xmlFileName")}", new { xmlFileName });
			}
		}

		/// <summary>
		/// Column names are picked from fixed literals by receipt type and spliced into the SQL,
		/// while the values are passed as parameters. Notification and other types leave the names
		/// empty, so nothing is updated. The flag is written as 1 or 0.
		/// </summary>
		private async Task UpdateReceiptsDateAsync(long reportId, ReceiptType type, bool accepted)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				string date = String.Empty;
				string accept = String.Empty;
				int acceptedValue = accepted ? 1 : 0;
				if (type == ReceiptType.Receipt1)
				{
					date = "RECEIPT_FIRST_DATE";
					accept = "RECEIPT_FIRST_ACCEPTED";
				}
				else if (type == ReceiptType.Receipt2)
				{
					date = "RECEIPT_SECOND_DATE";
					accept = "RECEIPT_SECOND_ACCEPTED";
				}
				if (!String.IsNullOrEmpty(date))
				{
					await connect.ExecuteAsync($@"UPDATE CRS_REPORTS SET 
                                                {date} = {_db.Param("dateNow")},
                                                {accept} = {_db.Param("acceptedValue")}
                                            WHERE ID = {_db.Param("reportId")}", new
					{
						dateNow = now,
						reportId,
						acceptedValue
					});
				}
			}
		}

		/// <summary>
		/// Same column choice and rules as UpdateReceiptsDateAsync, applied to a J13087_MAIN row.
		/// </summary>
		private async Task UpdateStatementDateAsync(long statementId, ReceiptType type, bool accepted)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				string date = String.Empty;
				string accept = String.Empty;
				int acceptedValue = accepted ? 1 : 0;
				if (type == ReceiptType.Receipt1)
				{
					date = "RECEIPT_FIRST_DATE";
					accept = "RECEIPT_FIRST_ACCEPTED";
				}
				else if (type == ReceiptType.Receipt2)
				{
					date = "RECEIPT_SECOND_DATE";
					accept = "RECEIPT_SECOND_ACCEPTED";
				}
				if (!String.IsNullOrEmpty(date))
				{
					await connect.ExecuteAsync($@"UPDATE J13087_MAIN SET 
                                                {date} = {_db.Param("dateNow")},
                                                {accept} = {_db.Param("acceptedValue")}
                                            WHERE ID = {_db.Param("statementId")}", new
					{
						dateNow = now,
						statementId,
						acceptedValue
					});
				}
			}
		}

		/// <summary>
		/// Same column choice and rules as UpdateReceiptsDateAsync, applied to one
		/// J13087_ATTACHMENTS row.
		/// </summary>
		private async Task UpdateAttachmentDateAsync(long attachmentId, ReceiptType type, bool accepted)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				string date = String.Empty;
				string accept = String.Empty;
				int acceptedValue = accepted ? 1 : 0;
				if (type == ReceiptType.Receipt1)
				{
					date = "RECEIPT_FIRST_DATE";
					accept = "RECEIPT_FIRST_ACCEPTED";
				}
				else if (type == ReceiptType.Receipt2)
				{
					date = "RECEIPT_SECOND_DATE";
					accept = "RECEIPT_SECOND_ACCEPTED";
				}
				if (!String.IsNullOrEmpty(date))
				{
					await connect.ExecuteAsync($@"UPDATE J13087_ATTACHMENTS SET 
                                                {date} = {_db.Param("dateNow")},
                                                {accept} = {_db.Param("acceptedValue")}
                                            WHERE ID = {_db.Param("attachmentId")}", new
					{
						dateNow = now,
						attachmentId,
						acceptedValue
					});
				}
			}
		}

		/// <summary>
		/// Stamps the current local time as NOTIFICATION_DATE. It is called only for notification
		/// receipts of reports.
		/// </summary>
		private async Task UpdateReportNotificationDateAsync(long reportId)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				await connect.ExecuteAsync($@"UPDATE CRS_REPORTS SET 
                                                NOTIFICATION_DATE = {_db.Param("dateNow")}
                                            WHERE ID = {_db.Param("reportId")}", new
				{
					dateNow = now,
					reportId
				});
			}
		}

		/// <summary>
		/// Statement counterpart of UpdateReportNotificationDateAsync.
		/// </summary>
		private async Task UpdateStatementNotificationDateAsync(long statementId)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				await connect.ExecuteAsync($@"UPDATE J13087_MAIN SET 
                                                NOTIFICATION_DATE = {_db.Param("dateNow")}
                                            WHERE ID = {_db.Param("statementId")}", new
				{
					dateNow = now,
					statementId
				});
			}
		}

		/// <summary>
		/// Attachment counterpart of UpdateReportNotificationDateAsync.
		/// </summary>
		private async Task UpdateAttachmentNotificationDateAsync(long attachmentId)
		{
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				DateTime now = DateTime.Now;
				await connect.ExecuteAsync($@"UPDATE J13087_ATTACHMENTS SET 
                                                NOTIFICATION_DATE = {_db.Param("dateNow")}
                                            WHERE ID = {_db.Param("attachmentId")}", new
				{
					dateNow = now,
					attachmentId
				});
			}
		}

		/// <summary>
		/// Upsert keyed by report and receipt type. The existence count is found through the
		/// report's XML_NAME, then a row is inserted or its DATA replaced, and the ID is read back
		/// with a separate query. A repeated receipt of the same type overwrites the earlier data
		/// instead of adding a row.
		/// </summary>
		private async Task<long> SetReportReceipt(ReceiptType Type, string xmlFileName, long reportId, byte[] messageBody)
		{
			int receiptType = (int)Type;
			string sql = $@"SELECT COUNT (rc.ID)
							FROM CRS_REPORTS r
							INNER JOIN RECEIPTS rc ON r.ID = rc.REPORT_ID
							WHERE r.XML_NAME = {_db.Param("xmlFileName")} AND rc.TYPE = {_db.Param("receiptType")}";
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				// чи квитанція вже є
				long count = await connect.QueryFirstAsync<long>(sql, new { xmlFileName, receiptType });
				if (count == 0)
				{
					await connect.ExecuteAsync($@"INSERT INTO RECEIPTS(REPORT_ID, TYPE, DATA) VALUES({_db.Param("reportId")}, {_db.Param("receiptType")}, {_db.Param("messageBody")})", new { reportId, receiptType, messageBody });
				}
				else
				{
					await connect.ExecuteAsync($@"UPDATE RECEIPTS SET
															DATA = {_db.Param("messageBody")}
														WHERE REPORT_ID = {_db.Param("reportId")} AND TYPE = {_db.Param("receiptType")}", new { reportId, receiptType, messageBody });
				}
				// When several rows share REPORT_ID and TYPE, QueryFirstAsync returns the first
				// one.
				long id = await connect.QueryFirstAsync<long>($"SELECT ID FROM RECEIPTS WHERE REPORT_ID = {_db.Param("reportId")} AND TYPE = {_db.Param("receiptType")}", new { reportId, receiptType });
				return id;
			}
		}

		/// <summary>
		/// Same insert-or-replace as SetReportReceipt, keyed by STATEMENT_ID and matched through
		/// J13087_MAIN.FILE_NAME.
		/// </summary>
		private async Task<long> SetStatementReceipt(ReceiptType Type, string xmlFileName, long statementId, byte[] messageBody)
		{
			int receiptType = (int)Type;
			string sql = $@"SELECT COUNT (rc.ID)
							FROM J13087_MAIN m
							INNER JOIN RECEIPTS rc ON m.ID = rc.STATEMENT_ID
							WHERE m.FILE_NAME = {_db.Param("xmlFileName")} AND rc.TYPE = {_db.Param("receiptType")}";
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				// чи квитанція вже є
				long count = await connect.QueryFirstAsync<long>(sql, new { xmlFileName, receiptType });
				if (count == 0)
				{
					await connect.ExecuteAsync($@"INSERT INTO RECEIPTS(STATEMENT_ID, TYPE, DATA) VALUES({_db.Param("statementId")}, {_db.Param("receiptType")}, {_db.Param("messageBody")})", new { statementId, receiptType, messageBody });
				}
				else
				{
					await connect.ExecuteAsync($@"UPDATE RECEIPTS SET
															DATA = {_db.Param("messageBody")}
														WHERE STATEMENT_ID = {_db.Param("statementId")} AND TYPE = {_db.Param("receiptType")}", new { statementId, receiptType, messageBody });
				}
				long id = await connect.QueryFirstAsync<long>($"SELECT ID FROM RECEIPTS WHERE STATEMENT_ID = {_db.Param("statementId")} AND TYPE = {_db.Param("receiptType")}", new { statementId, receiptType });
				return id;
			}
		}

		/// <summary>
		/// Same insert-or-replace as SetReportReceipt, keyed by ATTACHMENT_ID and matched through
		/// J13087_ATTACHMENTS.FILE_NAME.
		/// </summary>
		private async Task<long> SetAttachmentReceipt(ReceiptType Type, string xmlFileName, long attachmentId, byte[] messageBody)
		{
			int receiptType = (int)Type;
			string sql = $@"SELECT COUNT (rc.ID)
							FROM J13087_ATTACHMENTS a
							INNER JOIN RECEIPTS rc ON a.ID = rc.ATTACHMENT_ID
							WHERE a.FILE_NAME = {_db.Param("xmlFileName")} AND rc.TYPE = {_db.Param("receiptType")}";
			using (IDbConnection connect = await _db.ConnectAsync())
			{
				// чи квитанція вже є
				long count = await connect.QueryFirstAsync<long>(sql, new { xmlFileName, receiptType });
				if (count == 0)
				{
					await connect.ExecuteAsync($@"INSERT INTO RECEIPTS(ATTACHMENT_ID, TYPE, DATA) VALUES({_db.Param("attachmentId")}, {_db.Param("receiptType")}, {_db.Param("messageBody")})", new { attachmentId, receiptType, messageBody });
				}
				else
				{
					await connect.ExecuteAsync($@"UPDATE RECEIPTS SET
															DATA = {_db.Param("messageBody")}
														WHERE ATTACHMENT_ID = {_db.Param("attachmentId")} AND TYPE = {_db.Param("receiptType")}", new { attachmentId, receiptType, messageBody });
				}
				long id = await connect.QueryFirstAsync<long>($"SELECT ID FROM RECEIPTS WHERE ATTACHMENT_ID = {_db.Param("attachmentId")} AND TYPE = {_db.Param("receiptType")}", new { attachmentId, receiptType });
				return id;
			}
		}

		/// <summary>
		/// Cuts a leading email address terminated by a zero byte. The text before the first zero
		/// byte is decoded in code page 1251, and if it contains '@', a new array with the bytes
		/// after that zero is returned. For example, text with '@', then 0, then five payload bytes
		/// gives those five bytes. With no zero byte, or no '@' before it, the input array itself
		/// is returned.
		/// </summary>
		private byte[] RemoveLeadEMail(byte[] msg)
		{
			// Д. дод. пп. 5.2 порядку, квитанції приходять з ownerEmail
			string sString;
			for (int i = 0; i < msg.Length; i++)
				if (msg[i] == 0)
				{
					sString = Encoding.GetEncoding(1251).GetString(msg, 0, i);
					if (sString.Contains("@"))
					{
						byte[] newMsg = new byte[msg.Length - i - 1];
						Buffer.BlockCopy(msg, i + 1, newMsg, 0, newMsg.Length);
						return newMsg;
					}
					// Only the text before the first zero byte can be the e-mail; binary data may follow.
					break;
				}
			return msg;
		}

		/// <summary>
		/// Метод приймає довільний тип буферу, але розшифрований у форматі BUF_UNI_ENCRYPT.
		/// </summary>
		/// <param name="buf">Буфер з даними, що потрібно зняти підписи. Тип буферу будь-який</param>
		/// <returns>Повертає буфер з розшифрованими даними, без ЕЦП</returns>
		public byte[] UnsignAll(byte[] buf, string fileName)
		{
			byte[] oldBuffer = new byte[buf.Length];
			Array.Copy(buf, oldBuffer, buf.Length);
			CryptoServices.USCBuffType bufType = _crypto.BufferGetType(oldBuffer);
			bool error = false;
			// Peels BUF_UNI_SIGN and BUF_CADES_SIGN layers one at a time until BufferGetType
			// reports another type. That type is logged as unexpected and the buffer is returned
			// as it is, so the result is the content under the last signature. A failed check
			// throws InvalidDataException instead of returning.
			while (bufType != CryptoServices.USCBuffType.BUF_ERROR && !error)
			{
				switch (bufType)
				{
					case CryptoServices.USCBuffType.BUF_UNI_SIGN:

						// The verified content replaces oldBuffer through the last out parameter,
						// and every other output is discarded.
						CryptoServices.CryptoResult unsignResult = _crypto.DfsCheckSign(oldBuffer, out _, out _, out _, out _, out oldBuffer);
						if (unsignResult.Code != CryptoServices.CPReturnCodes.USCRV_E_OK)
						{
							_logger.LogError("Помилка при знятті підпису BUF_UNI_SIGN з розшифрованого файлу {fileName}", fileName);
							throw new InvalidDataException($"Помилка при знятті підпису BUF_UNI_SIGN з розшифрованого файлу {fileName}");
						}
						break;
					case CryptoServices.USCBuffType.BUF_CADES_SIGN:
						CryptoServices.CryptoResult unsignResult1 = _crypto.CadesCheckSign(oldBuffer, out List<byte[]> _, out _, out _, out _, out oldBuffer);
						if (unsignResult1.Code != CryptoServices.CPReturnCodes.USCRV_E_OK)
						{
							_logger.LogError("Помилка при знятті підпису BUF_CADES_SIGN з розшифрованого файлу {fileName}", fileName);
							throw new InvalidDataException($"Помилка при знятті підпису BUF_CADES_SIGN з розшифрованого файлу {fileName}");
						}
						break;
					default:
						_logger.LogError("Неочікуваний тип буферу: {bufType}", bufType);
						error = true;
						break;
				}
				bufType = _crypto.BufferGetType(oldBuffer);
			}
			return oldBuffer;
		}

		/// <summary>
		/// Deletes a receipt file from the organisation folder, then records the reason in
		/// RECEIPTS_DELETE_REASON with the user and the local time. The file is deleted before the
		/// row is written, so a failed insert returns an error after the file is already gone.
		/// </summary>
		public async Task<Ardalis.Result.Result> DeleteReceipt(string edrpou, string fileName, string reason, long idUser)
		{
			string receiptsDir;
			if (!string.IsNullOrEmpty(_appConfig.Value.LocalStorageDir))
			{
				receiptsDir = Path.Combine(_appConfig.Value.LocalStorageDir, edrpou);
			}
			else
			{
				receiptsDir = Path.Combine(Directory.GetCurrentDirectory(), _receiptsDir, edrpou);
			}
			string messagePath = Path.Combine(receiptsDir, fileName);
			try
			{
				File.Delete(messagePath);
			}
			catch
			{
				return Ardalis.Result.Result.Error("Сталася помилка при видаленні файлу. Можливо файл вже видалив хтось інший");
			}
			try
			{
				// записуємо причину видалення файлу в таблицю
				using (IDbConnection connect = await _db.ConnectAsync())
				{
					DateTime now = DateTime.Now;
					await connect.ExecuteAsync($@"INSERT INTO RECEIPTS_DELETE_REASON (FILENAME, EDRPOU, IDUSER, DESCRIPTION, DELETEDDATE) 
                        VALUES ({_db.Param("fileName")}, {_db.Param("edrpou")}, {_db.Param("idUser")}, {_db.Param("reason")}, {_db.Param("now")})", new { fileName, edrpou, idUser, reason, now });
				}
				return Ardalis.Result.Result.Success();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Сталася помилка при запису видаленого файлу в журнал видалених файлів");
				return Ardalis.Result.Result.Error("Сталася помилка при запису видаленого файлу в журнал видалених файлів");
			}
		}

		/// <summary>
		/// Stores the decision's receipt and returns its new ID. Any exception is logged and 0 is
		/// returned, which ProcMessageAsync passes on as ReceiptId.
		/// </summary>
		private async Task<long> InsertDecisionToReceipts(long decisionId, byte[] data)
		{
			try
			{
				using (IDbConnection connect = await _db.ConnectAsync())
				{
					// The output parameter ID receives the new key, and the clause that fills it
					// comes from _db.Returning.
					DynamicParameters param = new DynamicParameters(new { decisionId, data });
					param.Add("ID", dbType: DbType.Int64, direction: ParameterDirection.Output);
					await connect.ExecuteAsync($"INSERT INTO RECEIPTS(DECISION_ID, DATA) VALUES({_db.Param("decisionId")}, {_db.Param("data")}) {_db.Returning("ID")}", param);
					return param.Get<long>("ID");
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка збереження xml рішення");
				return 0;
			}
		}

		/// <summary>
		/// Sets STATUS on every attachment of the statement. Errors are logged and swallowed, so
		/// the caller carries on with its other updates.
		/// </summary>
		private async Task UpdateAttachmentsStatusAsync(long statementId, CrsWeb.Models.Docs.ReportStatus status)
		{
			try
			{
				using (IDbConnection connect = await _db.ConnectAsync())
				{
					await connect.ExecuteAsync($"UPDATE J13087_ATTACHMENTS SET STATUS = {_db.Param("status")} WHERE PARENT_CODE = {_db.Param("statementId")}", new { status, statementId });
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлень статусу документів довільного формату statementId={statementId}", statementId);
			}
		}

		/// <summary>
		/// Writes the current local time and 1 or 0 into the second-receipt columns of every
		/// attachment of the statement. Errors are only logged.
		/// </summary>
		private async Task SetAttachmentsReceipt2Data(long statementId, bool accepted)
		{
			try
			{
				using (IDbConnection connect = await _db.ConnectAsync())
				{
					DateTime now = DateTime.Now;
					DynamicParameters param = new DynamicParameters(new { statementId, now });
					param.Add("accepted", accepted ? 1 : 0);
					await connect.ExecuteAsync($@"UPDATE J13087_ATTACHMENTS SET
                                                        RECEIPT_SECOND_DATE = {_db.Param("now")},
                                                        RECEIPT_SECOND_ACCEPTED = {_db.Param("accepted")}
                                                WHERE PARENT_CODE = {_db.Param("statementId")}", param);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка оновлень даних другої квитанції для документів довільного формату statementId={statementId}", statementId);
			}
		}
	}
}

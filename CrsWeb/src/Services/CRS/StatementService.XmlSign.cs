/*
 * Handles the data side of preparing, signing and sending a statement and its free-form
 * attachments. Statement and attachment input models are mapped onto XML document models, and
 * those models are serialized to indented windows-1251 bytes; serialization failures are logged
 * and come back as null. The database methods each open their own connection and run one or two
 * Dapper statements against the statement, attachment, check-protocol, signed-file and action-log
 * tables. An attachmentId of 0 stands for the statement itself: SaveSignedAsync stores no
 * ATTACHMENT_ID for it, and GetSignedStatementDataAsync turns a NULL ATTACHMENT_ID back into 0.
 * Database failures are logged and returned as an Error result rather than thrown, except where
 * the connection is opened outside the try block.
 */
namespace CrsWeb.Services.CRS;

using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statement;
using CrsWeb.Utility;
using Dapper;
using Newtonsoft.Json;

public partial class StatementService : IStatementService
{
    /// <summary>
    /// Зберегти протокол перевірки заяви з помилками
    /// </summary>
    /// <param name="statementId">Ідентифікатор заяви</param>
    /// <param name="protocolErrors">Колекція помилок</param>
    public async Task<Ardalis.Result.Result> SaveCheckProtocolErrorsAsync(long statementId, List<StatementProtocolError> protocolErrors)
    {
        // The connection is opened before the try block, so an exception from ConnectAsync reaches
        // the caller instead of becoming an Error result.
        using (var connect = await _db.ConnectAsync())
        {
            try
            {
                // Save works as an upsert keyed by STATEMENT_ID: a count above zero means a row
                // exists and is overwritten; zero means a new row is inserted. Calling it again
                // for the same statement replaces the stored protocol.
                var count = await connect.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM CRS_CHECK_PROTOCOL_ERRORS WHERE STATEMENT_ID = " + _db.Param("statementId"), new { statementId });
                var isExists = count > 0;
                // The whole error list is stored as one JSON text value. An empty list is stored
                // as "[]", which GetCheckProtocolErrorsAsync reads back as an empty list, not
                // null.
                var jsonProtocolErrors = JsonConvert.SerializeObject(protocolErrors);

                if (isExists)
                {
                    // The new PROTOCOL value replaces the old one in full; earlier errors are not
                    // merged with the new ones.
                    await connect.ExecuteAsync("UPDATE CRS_CHECK_PROTOCOL_ERRORS SET PROTOCOL = " + _db.Param("protocol") + " WHERE STATEMENT_ID = " + _db.Param("statementId"), new { statementId, protocol = jsonProtocolErrors });
                }
                else
                {
                    await connect.ExecuteAsync($"INSERT INTO CRS_CHECK_PROTOCOL_ERRORS(STATEMENT_ID, PROTOCOL) VALUES({_db.Param("statementId")}, {_db.Param("protocol")})", new { statementId, protocol = jsonProtocolErrors });
                }

                return Ardalis.Result.Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка збереження протоколу перевірки для заяви id={id}", statementId);
                return Ardalis.Result.Result.Error("Помилка збереження протоколу перевірки для заяви");
            }

        }
    }

    /// <summary>
    /// Оновити статус заяви
    /// </summary>
    public async Task<Ardalis.Result.Result> UpdateStatementStatusAsync(long statementId, ReportStatus status)
    {
        // As in the save method above, opening the connection happens outside the try, so
        // connection failures are thrown, not returned as Error.
        using (var connect = await _db.ConnectAsync())
        {
            try
            {
                // Dapper sends the ReportStatus enum as its underlying integer value. If no row
                // has this ID, nothing changes and the result is still Success.
                await connect.ExecuteAsync("UPDATE J13087_MAIN SET STATUS = " + _db.Param("status") + " WHERE ID = " + _db.Param("statementId"), new { status, statementId });
                return Ardalis.Result.Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка оновлення статуса заяви id={id}", statementId);
                return Ardalis.Result.Result.Error("Помилка оновлення статуса заяви");
            }
        }
    }

    /// <summary>
    /// Отримання протоколу перевірки заяви з помилками
    /// </summary>
    /// <param name="statementId">Ідентифікатор заяви</param>
    public async Task<Ardalis.Result.Result<List<StatementProtocolError>?>> GetCheckProtocolErrorsAsync(long statementId)
    {
        try
        {
            // Here the connection is opened inside the try, so connection failures are logged and
            // returned as Error as well.
            using var connect = await _db.ConnectAsync();
            var query = "SELECT PROTOCOL FROM CRS_CHECK_PROTOCOL_ERRORS WHERE STATEMENT_ID = " + _db.Param("statementId");
            // QueryFirstOrDefaultAsync yields null when the statement has no protocol row.
            var protocol = await connect.QueryFirstOrDefaultAsync<string>(query, new { statementId });
            // With no row, the result is Success holding null, which tells a caller that no check
            // protocol was ever saved. A stored empty list, by contrast, comes back as an empty
            // list.
            var result = protocol == null ? null : JsonConvert.DeserializeObject<List<StatementProtocolError>>(protocol);
            return Ardalis.Result.Result<List<StatementProtocolError>?>.Success(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при отриманні протоколу перевірки заяви з ідентифікатором {id}.", statementId);
            return Ardalis.Result.Result<List<StatementProtocolError>?>.Error("Помилка при отриманні протоколу перевірки заяви.");
        }
    }

    /// <summary>
    /// Формування шаблону заяви з даних моделі
    /// </summary>
    public DocStatementXmlModel ProcessConvertStatementDataModelToXml(DocStatementModel dataModel)
    {
        // The header is copied field by field from the input model. D_FILL is always the server's
        // current local date as ddMMyyyy, never a date taken from the model; for example, day 5 of
        // month 3 gives "0503" followed by the four-digit year.
        var crsStatementXmlModel = new DocStatementXmlModel
        {
            DECLARHEAD = new DHead
            {
                TIN = dataModel.Tin,
                C_DOC = dataModel.CDoc,
                C_DOC_SUB = dataModel.CDocSub,
                C_DOC_VER = dataModel.CDocVer,
                C_DOC_TYPE = dataModel.CDocType,
                C_DOC_CNT = dataModel.CDocCnt,
                C_REG = dataModel.CReg,
                C_RAJ = dataModel.CRaj,
                PERIOD_MONTH = dataModel.PeriodMonth,
                PERIOD_TYPE = dataModel.PeriodType,
                PERIOD_YEAR = dataModel.PeriodYear,
                C_STI_ORIG = dataModel.CStiOrig,
                C_DOC_STAN = dataModel.CDocStan,
                D_FILL = DateTime.Now.ToString("ddMMyyyy"),
                SOFTWARE = dataModel.Software
            }
        };

        // Each choice group (H1, H2, M1, M2, M5) follows one rule: the first flag that equals true
        // picks the element name, and its value is always 1. ValueSpecified is true only if at
        // least one flag in the group is true. When none is set, the name falls back to the first
        // option, but with ValueSpecified false the XmlSerializer omits the element. Example: H11
        // null, H12 true and H13 true gives element H12 with value 1.
        crsStatementXmlModel.DECLARBODY = new DBodyStmt
        {
            H1ElementName = dataModel.H11 == true ? H1ChoiceTypeStmt.H11 : dataModel.H12 == true ? H1ChoiceTypeStmt.H12 : dataModel.H13 == true ? H1ChoiceTypeStmt.H13 : H1ChoiceTypeStmt.H11,
            H1Value = 1,
            H1ValueSpecified = dataModel.H11 == true || dataModel.H12 == true || dataModel.H13 == true,
            H2ElementName = dataModel.H21 == true ? H2ChoiceTypeStmt.H21 : dataModel.H22 == true ? H2ChoiceTypeStmt.H22 : dataModel.H23 == true ? H2ChoiceTypeStmt.H23 : dataModel.H24 == true ? H2ChoiceTypeStmt.H24 : H2ChoiceTypeStmt.H21,
            H2Value = 1,
            H2ValueSpecified = dataModel.H21 == true || dataModel.H22 == true || dataModel.H23 == true || dataModel.H24 == true,
            M1ElementName = dataModel.M11 == true ? M1ChoiceTypeStmt.M11 : dataModel.M12 == true ? M1ChoiceTypeStmt.M12 : M1ChoiceTypeStmt.M11,
            M1Value = 1,
            M1ValueSpecified = dataModel.M11 == true || dataModel.M12 == true,
            R021G3S = dataModel.R021G3S,
            R022G3S = dataModel.R022G3S,
            R023G3S = dataModel.R023G3S,
            M2ElementName = dataModel.M241 == true ? M2ChoiceTypeStmt.M241 : dataModel.M242 == true ? M2ChoiceTypeStmt.M242 : M2ChoiceTypeStmt.M241,
            M2Value = 1,
            M2ValueSpecified = dataModel.M241 == true || dataModel.M242 == true,
            HZIP = dataModel.HZIP,
            HCOUNTRY = dataModel.HCOUNTRY,
            HREG = dataModel.HREG,
            HRAJ = dataModel.HRAJ,
            HCITY = dataModel.HCITY,
            HTYPESTR = dataModel.HTSTREET,
            HSTREET = dataModel.HSTREET,
            HBUILD = dataModel.HBUILD,
            HSHOT = dataModel.HSHOT,
            HCORP = dataModel.HCORP,
            HAPT = dataModel.HAPT,
            R031G3S = dataModel.R031G3S,
            R032G3S = dataModel.R032G3S,
            R033G3S = dataModel.R033G3S,
            R034G3S = dataModel.R034G3S,
            R035G3S = dataModel.R035G3S,
            R051G1S = dataModel.R051G1S,
            M5ElementName = dataModel.M521 == true ? M5ChoiceTypeStmt.M521 : dataModel.M522 == true ? M5ChoiceTypeStmt.M522 : M5ChoiceTypeStmt.M521,
            M5Value = 1,
            M5ValueSpecified = dataModel.M521 == true || dataModel.M522 == true,
            R0521G1S = dataModel.R0521G1S,
            HBOS = dataModel.HBOS,
            HKBOS = dataModel.HKBOS,
            HFILL = dataModel.HFILL == null ? string.Empty : dataModel.HFILL.Value.ToString("ddMMyyyy"),
            T4RXXXXG2S = new List<TabColumnStmt>(),
            T4RXXXXG3S = new List<TabColumnStmt>(),
            T4RXXXXG4 = new List<TabColumnStmt>(),
            T5RXXXXG2S = new List<TabColumnStmt>()
        };

        //Заповнення форми 4 - перелік контрольованих осіб
        if (dataModel.Tab1 != null && dataModel.Tab1.Count > 0)
        {
            // Columns 2 and 3 get one entry for every Tab1 row, numbered from 1, so their ROWNUM
            // values stay in step with the row order in the input list.
            for (int i = 0; i < dataModel.Tab1.Count; i++)
            {
                crsStatementXmlModel.DECLARBODY.T4RXXXXG2S.Add(new TabColumnStmt
                {
                    ROWNUM = i + 1,
                    Value = dataModel.Tab1[i].T4RXXXXG2S
                });

                crsStatementXmlModel.DECLARBODY.T4RXXXXG3S.Add(new TabColumnStmt
                {
                    ROWNUM = i + 1,
                    Value = dataModel.Tab1[i].T4RXXXXG3S
                });

                // Column 4 is a flag column. An entry with value "1" is added only for rows whose
                // flag is true, so the list can have gaps. Example: with three rows and only the
                // second flagged, T4RXXXXG4 holds one entry with ROWNUM 2.
                if (dataModel.Tab1[i].T4RXXXXG4 != null && dataModel.Tab1[i].T4RXXXXG4.HasValue && dataModel.Tab1[i].T4RXXXXG4 == true)
                {
                    crsStatementXmlModel.DECLARBODY.T4RXXXXG4.Add(new TabColumnStmt
                    {
                        ROWNUM = i + 1,
                        Value = "1"
                    });
                }
            }
        }

        //Заповнення форми 5
        if (dataModel.Tab2 != null && dataModel.Tab2.Count > 0)
        {
            // Form 5 has a single column. Its rows are numbered from 1 in input order, in the same
            // way as form 4.
            for (int i = 0; i < dataModel.Tab2.Count; i++)
            {
                crsStatementXmlModel.DECLARBODY.T5RXXXXG2S.Add(new TabColumnStmt
                {
                    ROWNUM = i + 1,
                    Value = dataModel.Tab2[i].T5RXXXXG2S
                });
            }
        }

        // Якщо маємо приєднані документи то заповнюємо
        if (dataModel.Attachments != null && dataModel.Attachments.Count > 0)
        {
            //Кількість приєднаних файлів
            crsStatementXmlModel.DECLARHEAD.LINKED_DOCS = new DHeadLinkedDoc[dataModel.Attachments.Count];

            // LINKED_DOCS is created only when attachments exist; with none, it stays unset on the
            // header. Each linked document copies its descriptor from the attachment model, with
            // TYPE 1 and NUM following list position from 1. The array length equals the
            // attachment count, so every slot is filled.
            for (var i = 0; i < dataModel.Attachments.Count; i++)
            {
                crsStatementXmlModel.DECLARHEAD.LINKED_DOCS[i] = new DHeadLinkedDoc
                {
                    C_DOC = dataModel.Attachments[i].CDoc,
                    C_DOC_SUB = dataModel.Attachments[i].CDocSub,
                    C_DOC_VER = dataModel.Attachments[i].CDocVer,
                    C_DOC_TYPE = dataModel.Attachments[i].CDocType,
                    C_DOC_CNT = dataModel.Attachments[i].CDocCnt,
                    C_DOC_STAN = dataModel.Attachments[i].CDocStan,
                    FILENAME = dataModel.Attachments[i].FileName,
                    TYPE = 1, // Тип приєднаного файлу, 1 - Документ довільного формату, 2 - заява
                    NUM = i + 1 // Номер документу, месця розділу або рядка таблиці поточного документу (таблиці), до якої додано файл (від 1 до 999).
                };
            }
        }

        // Only the XML model is built here; SerializeStatement turns it into bytes.
        return crsStatementXmlModel;
    }

    /// <summary>
    /// Серіалізація заяви в XML
    /// </summary>
    /// <returns>Серіалізована заява</returns>
    public byte[]? SerializeStatement(DocStatementXmlModel crsStatementXmlModel)
    {
        // Stays null if anything in the try block throws, so callers must treat null as a failed
        // serialization; the exception itself is only logged.
        byte[]? result = null;

        try
        {
            var serializer = new XmlSerializer(typeof(DocStatementXmlModel));
            using var ms = new MemoryStream();
            // The bytes are encoded as windows-1251, and that encoding is also the one the XML
            // declaration reports. GetEncoding throwing for this code page ends in the catch block
            // and a null result.
            using var writer = new XmlSecuredTextWriter(ms, System.Text.Encoding.GetEncoding("windows-1251"));
            writer.Formatting = System.Xml.Formatting.Indented;
            var namespaces = new XmlSerializerNamespaces();
            serializer.Serialize(writer, crsStatementXmlModel, namespaces);
            // Flushing before ToArray is needed because the writer buffers output. Without it, the
            // array could miss the end of the document.
            writer.Flush();
            // ToArray copies the stream contents into a new array, so the returned bytes stay
            // valid after the stream is disposed.
            result = ms.ToArray();
            ms.Position = 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка серіалізації заяви XML");
        }


        // Returns the serialized document, or null after a logged error.
        return result;
    }

    /// <summary>
    /// Формування шаблону документа довільного формату з даних моделі
    /// </summary>
    public DocStmtAttachmentXmlModel ProcessConvertAttachmentDataModelToXml(DocAttachmentStmtModel attachmentDataModel, DocStatementModel statementDataModel)
    {
        // Builds the XML model for one free-form attachment. The header comes from the attachment
        // model, and D_FILL again uses the current local date as ddMMyyyy.
        var crsAttachmentXmlModel = new DocStmtAttachmentXmlModel
        {
            DECLARHEAD = new DHead
            {
                TIN = attachmentDataModel.Tin,
                C_DOC = attachmentDataModel.CDoc,
                C_DOC_SUB = attachmentDataModel.CDocSub,
                C_DOC_VER = attachmentDataModel.CDocVer,
                C_DOC_TYPE = attachmentDataModel.CDocType,
                C_DOC_CNT = attachmentDataModel.CDocCnt,
                C_REG = attachmentDataModel.CReg,
                C_RAJ = attachmentDataModel.CRaj,
                PERIOD_MONTH = attachmentDataModel.PeriodMonth,
                PERIOD_TYPE = attachmentDataModel.PeriodType,
                PERIOD_YEAR = attachmentDataModel.PeriodYear,
                C_STI_ORIG = attachmentDataModel.CStiOrig,
                C_DOC_STAN = attachmentDataModel.CDocStan,
                D_FILL = DateTime.Now.ToString("ddMMyyyy"),
                SOFTWARE = attachmentDataModel.Software,
                LINKED_DOCS = new[]
                {
                    new DHeadLinkedDoc
                    {
                        // The attachment's header links back to its parent statement through a
                        // single LINKED_DOCS entry. It uses the statement's document codes and
                        // file name, with TYPE 2 and NUM 1. This mirrors the statement's own
                        // LINKED_DOCS list, which points to its attachments with TYPE 1.
                        C_DOC = statementDataModel.CDoc,
                        C_DOC_SUB = statementDataModel.CDocSub,
                        C_DOC_VER = statementDataModel.CDocVer,
                        C_DOC_TYPE = statementDataModel.CDocType,
                        C_DOC_CNT = statementDataModel.CDocCnt,
                        C_DOC_STAN = statementDataModel.CDocStan,
                        FILENAME = statementDataModel.FileName,
                        TYPE = 2, // Тип приєднаного файлу, "2" відповідає типу "заява".
                        NUM = 1 // Номер документу, месця розділу або рядка таблиці поточного документу (таблиці), до якої додано файл (від 1 до 999).
                    }
                }
            },
            DECLARBODY = new DBodyStmtAttachment
            {
                HFILL = attachmentDataModel.HFILL == null ? string.Empty : attachmentDataModel.HFILL.Value.ToString("ddMMyyyy"),
                HNUM = attachmentDataModel.HNUM,
                HSTI = attachmentDataModel.HSTI,
                HNAME = attachmentDataModel.HNAME,
                HTIN = attachmentDataModel.HTIN,
                NAMEDOC = attachmentDataModel.NAMEDOC,
                NUMDOC = attachmentDataModel.NUMDOC,
                FILLDOC = attachmentDataModel.FILLDOC == null ? string.Empty : attachmentDataModel.FILLDOC.Value.ToString("ddMMyyyy"),
                R01G1S = attachmentDataModel.R01G1S,
                R01G1B = attachmentDataModel.R01G1B != null ? Convert.ToBase64String(attachmentDataModel.R01G1B) : null,// Вміст бінарного документу, закодовано методом base64
                HBOS = attachmentDataModel.HBOS
            }
        };

        // Null dates become empty strings, not omitted values. Binary content is base64 text, or
        // null when the model holds no bytes.
        return crsAttachmentXmlModel;
    }

    /// <summary>
    /// Серіалізація документа довільного формату в XML
    /// </summary>
    /// <returns>Серіалізований документ</returns>
    public byte[]? SerializeAttachment(DocStmtAttachmentXmlModel crsAttachmentXmlModel)
    {
        // The same serialization steps as SerializeStatement, but for the attachment model. It
        // returns null after a logged error, so callers must check for null.
        byte[]? result = null;

        try
        {
            var serializer = new XmlSerializer(typeof(DocStmtAttachmentXmlModel));
            using var ms = new MemoryStream();
            using var writer = new XmlSecuredTextWriter(ms, System.Text.Encoding.GetEncoding("windows-1251"));
            writer.Formatting = System.Xml.Formatting.Indented;
            var namespaces = new XmlSerializerNamespaces();
            serializer.Serialize(writer, crsAttachmentXmlModel, namespaces);
            // Flush before ToArray so the buffered end of the document reaches the stream.
            writer.Flush();
            result = ms.ToArray();
            ms.Position = 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка серіалізації документа довільного формату XML");
        }

        return result;
    }

    /// <summary>
    /// Встановлення дати підписання заяви
    /// </summary>        
    public async Task<Ardalis.Result.Result> SetStatementSignDateAsync(long statementId, DateTime? signDate = null)
    {
        try
        {
            // With the default null for signDate, Dapper sends a database NULL, so this call
            // clears SIGN_DATE instead of setting it.
            using (var connect = await _db.ConnectAsync())
            {
                // Updates only the statement row. Attachments have no sign-date column written
                // here.
                await connect.ExecuteAsync(
                    "UPDATE J13087_MAIN SET SIGN_DATE = " + _db.Param("signDate") + " WHERE ID = " + _db.Param("statementId"),
                    new { signDate, statementId });

                return Ardalis.Result.Result.Success();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка встановлення дати підписання заяви id={statementId}", statementId);
            return Ardalis.Result.Result.Error("Помилка встановлення дати підписання заяви");
        }
    }

    /// <summary>
    /// Збереження підписаного файлу
    /// </summary>
    /// <param name="data">Підписаний файл</param>
    /// <param name="statementId">Ідентифікатор заяви</param>            
    /// <param name="attachmentId">Ідентифікатор документа довільного формату</param>   
    public async Task<Ardalis.Result.Result> SaveSignedAsync(byte[] data, long statementId, long attachmentId)
    {
        try
        {
            using (var connect = await _db.ConnectAsync())
            {
                // An attachmentId of 0 marks the signed statement itself. For it, ATTACHMENT_ID is
                // left out of the insert and gets no value from this code, which
                // GetSignedStatementDataAsync turns back into 0. Any other value is stored as the
                // attachment's ID.
                if (attachmentId == 0)
                {
                    // Each call inserts a new row and checks for no earlier row, so saving twice
                    // for the same file keeps two copies. RemoveSignedAsync clears them all for a
                    // statement.
                    await connect.ExecuteAsync(
                        $"INSERT INTO SIGNED_REPORTS (STATEMENT_ID, DATA) VALUES ({_db.Param("statementId")}, {_db.Param("data")})",
                        new { statementId, data });
                }
                else
                {
                    await connect.ExecuteAsync(
                        $"INSERT INTO SIGNED_REPORTS (STATEMENT_ID, ATTACHMENT_ID, DATA) VALUES ({_db.Param("statementId")}, {_db.Param("attachmentId")}, {_db.Param("data")})",
                        new { statementId, attachmentId, data });
                }

                return Ardalis.Result.Result.Success();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка збереження підписаної заяви/документу довільного формату statementId={statementId}, attachmentId={attachmentId}", statementId, attachmentId);
            return Ardalis.Result.Result.Error("Помилка збереження підписаної заяви/документу довільного формату");
        }
    }

    /// <summary>
    /// Видалення підписаних файлів
    /// </summary>
    /// <param name="statementId">Ідентифікатор заяви</param>        
    public async Task<Ardalis.Result.Result> RemoveSignedAsync(long statementId)
    {
        try
        {
            using (var connect = await _db.ConnectAsync())
            {
                // Deletes every signed file of the statement at once, both the statement's own
                // file and its attachments' files. Deleting when no rows exist still returns
                // Success.
                await connect.ExecuteAsync(
                    "DELETE FROM SIGNED_REPORTS WHERE STATEMENT_ID = " + _db.Param("statementId"),
                    new { statementId });

                return Ardalis.Result.Result.Success();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при видаленні підписаних файлів statementId={statementId}", statementId);
            return Ardalis.Result.Result.Error("Помилка при видаленні підписаних файлів");
        }
    }

    /// <summary>
    /// Отримання підписаних файлів для заяви
    /// </summary>
    /// <param name="statementId">Ідентифікатор заяви</param>        
    public async Task<Ardalis.Result.Result<List<SignedStatementModel>>> GetSignedStatementDataAsync(long statementId)
    {
        try
        {
            using (var connect = await _db.ConnectAsync())
            {
                // The CASE turns a NULL ATTACHMENT_ID into 0, so the statement's own file comes
                // back with AttachmentId 0. This matches the 0 convention of SaveSignedAsync and
                // SetSendDateAsync. Rows come back ordered by TIME_STAMP, oldest first.
                var items = await connect.QueryAsync<SignedStatementModel>(
                    @"SELECT
						CASE
							WHEN ATTACHMENT_ID IS NULL THEN 0
							ELSE ATTACHMENT_ID
						END AS AttachmentId,
						DATA 
					FROM SIGNED_REPORTS WHERE STATEMENT_ID = " + _db.Param("statementId") + @"
					ORDER BY TIME_STAMP",
                    new { statementId });

                // AsList gives a List view of the Dapper result; a statement with no signed files
                // yields an empty list, not an error.
                var result = items.AsList();

                return Ardalis.Result.Result<List<SignedStatementModel>>.Success(result);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка отримання підписаних фалів заяви statementId={statementId}", statementId);
            return Ardalis.Result.Result.Error("Помилка отримання підписаних фалів заяви");
        }
    }

    /// <summary>
    /// Встановлення gateId заяви
    /// </summary>
    /// <param name="gateId">Номер пакунку</param>
    /// <param name="statementId">Ідентифікатор заяви</param>
    public async Task<Ardalis.Result.Result> SetGateIdAsync(int gateId, long statementId)
    {
        try
        {
            using (var connect = await _db.ConnectAsync())
            {
                // Stores the gate number on the statement row only. As with the other updates, an
                // unknown statement ID changes nothing and still returns Success.
                await connect.ExecuteAsync(
                    "UPDATE J13087_MAIN SET GATE_ID = " + _db.Param("gateId") + " WHERE ID = " + _db.Param("statementId"),
                    new { statementId, gateId });

                return Ardalis.Result.Result.Success();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка збереження gateId заяви statementId={statementId}", statementId);
            return Ardalis.Result.Result.Error("Помилка збереження номеру шлюза в заяві");
        }
    }

    /// <summary>
    /// Встановлення дати відправки заяви або документа довільного формат
    /// </summary>
    public async Task<Ardalis.Result.Result> SetSendDateAsync(long statementId, long attachmentId)
    {
        // The timestamp is taken before the connection opens, so the stored SEND_DATE is the
        // moment the call began, in server local time.
        var now = DateTime.Now;

        try
        {
            using (var connect = await _db.ConnectAsync())
            {
                // The same 0 convention picks the table: 0 updates the statement row in
                // J13087_MAIN, while any other value updates that row in J13087_ATTACHMENTS.
                // statementId is not used in the attachment branch.
                if (attachmentId == 0)
                {
                    await connect.ExecuteAsync(
                        "UPDATE J13087_MAIN SET SEND_DATE = " + _db.Param("now") + " WHERE ID = " + _db.Param("statementId"),
                        new { now, statementId });
                }
                else
                {
                    await connect.ExecuteAsync(
                        "UPDATE J13087_ATTACHMENTS SET SEND_DATE = " + _db.Param("now") + " WHERE ID = " + _db.Param("attachmentId"),
                        new { now, attachmentId });
                }

                return Ardalis.Result.Result.Success();
            }
        }
        catch (Exception ex)
        {
            // The catch block checks the same condition again, so the log entry and error text
            // name whichever document the failed update was for.
            if (attachmentId == 0)
            {
                _logger.LogError(ex, "Помилка встановлення дати відправки заяви id={statementId}", statementId);
                return Ardalis.Result.Result.Error("Помилка встановлення дати відправки заяви");
            }
            else
            {
                _logger.LogError(ex, "Помилка встановлення дати відправки документа довільного формату id={attachmentId}", attachmentId);
                return Ardalis.Result.Result.Error("Помилка встановлення дати відправки документа довільного формату");
            }
        }
    }

    /// <summary>
    /// Оновити статус додатку до заяви
    /// </summary>
    public async Task<Ardalis.Result.Result> UpdateAttachmentStatusAsync(long attachmentId, ReportStatus status)
    {
        // The connection is opened outside the try, so a failure to connect is thrown to the
        // caller rather than returned as Error.
        using (var connect = await _db.ConnectAsync())
        {
            try
            {
                // Same pattern as UpdateStatementStatusAsync, but for an attachment row: the enum
                // goes as its integer value, and a missing ID still counts as Success.
                await connect.ExecuteAsync("UPDATE J13087_ATTACHMENTS SET STATUS = " + _db.Param("status") + " WHERE ID = " + _db.Param("attachmentId"), new { status, attachmentId });
                return Ardalis.Result.Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка оновлення статуса документа довільного фомату id={id}", attachmentId);
                return Ardalis.Result.Result.Error("Помилка оновлення статуса документа довільного фомату");
            }
        }
    }

    /// <summary>
    /// Отримати список операцій над заявою
    /// </summary>
    public async Task<Ardalis.Result.Result<List<DocumentActionModel>?>> GetStatementDocumentActions(long statementId)
    {
        using (var connect = await _db.ConnectAsync())
        {
            try
            {
                // Columns are aliased to DocumentActionModel property names so Dapper can map
                // them; ACTION already matches by name. Entries come newest first because of the
                // descending TIME_STAMP order.
                var query = @"SELECT
                        REPORT_ID AS ReportId,
                        STATEMENT_ID AS StatementId,
                        TIME_STAMP AS TimeStamp,
                        ACTION,
                        USER_ID AS UserId,
                        USER_NAME AS UserName 
                    FROM DOCUMENT_ACTIONS
                    WHERE STATEMENT_ID = " + _db.Param("statementId") + @"
                    ORDER BY TIME_STAMP DESC";

                var items = await connect.QueryAsync<DocumentActionModel>(query, new { statementId });
                // No log entries gives an empty list inside Success, never null, although the
                // return type allows null.
                return Ardalis.Result.Result<List<DocumentActionModel>?>.Success(items.AsList());
            }
            catch (Exception ex)
            {
                // Errors raised while the query runs are logged with the statement ID and returned
                // as an Error result. Errors from opening the connection are thrown before this
                // point.
                _logger.LogError(ex, "Помилка отримання записів з журналу операцій заяви id={id}", statementId);
                return Ardalis.Result.Result.Error("Помилка отримання записів з журналу операцій заяви");
            }
        }
    }
}

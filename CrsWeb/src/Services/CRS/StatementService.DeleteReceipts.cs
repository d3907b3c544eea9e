/*
 * Reads and updates stored statements and their free-format attachments through Dapper queries on
 * connections opened by _db, and also reads and parses their receipts. The date, file name and
 * sender code lookups catch every error, log it through _logger and return tuples of nulls. The
 * signed-data getters instead let exceptions reach the caller. Deleting or restoring a statement
 * or decision flips a deleted flag and reports NotFound when no row changes, while permanent
 * deletion removes the row. The receipt viewers fetch receipt bytes, pass them to
 * _crypto.DfsCheckSign to extract the inner content, then deserialize that content as CP1251 XML
 * with the private parsers.
 */
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CrsWeb.Services.CRS.SOAP;
using Dapper;
using Ardalis.Result;
using System.Data;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using CSPLibNET;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Сервіс для роботи з документами
    /// </summary>
    public partial class StatementService : IStatementService
    {
        /// <summary>
        /// Отримання дати підписання документу довільного формату та імені файлу
        /// </summary>
        /// <param name="attachmentId">ідентифікатор документа довільного формату</param>
        public async Task<(DateTime? signDate, string? FileName)> GetAttachmentSignDateAndFileName(long attachmentId)
        {
            // Any failure, whether opening the connection or running the query, is caught below
            // and turned into (null, null). Callers therefore cannot tell a missing row from a
            // database error.
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // Dapper fills a value tuple by column position, not by name, so SIGN_DATE and
                    // FILE_NAME must stay in this order. When no row has the given ID, the default
                    // tuple (null, null) is returned.
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? SignDate, string? FileName)>(
                        $"SELECT SIGN_DATE, FILE_NAME FROM J13087_ATTACHMENTS WHERE ID = {_db.Param("attachmentId")}",
                        new { attachmentId = attachmentId }); // повертаємо кортеж двох значень з параметрів
                }
            }
            catch (Exception ex)
            {
                // The id is passed as a structured log argument for the {attachmentId} placeholder
                // rather than being interpolated into the message text.
                _logger.LogError(ex, "Помилка отримання дати підписання документу довільного формату та імені файлу id={attachmentId}", attachmentId);
                return (null, null);
            }
        }


        /// <summary>
        /// Повертає підписану заяву про звітність по її ID
        /// </summary>
        public async Task<byte[]> GetSignedStatementAsync(long statementId)
        {
            // There is no try block here, so a connection or query failure propagates to the
            // caller.
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                // QueryFirstAsync throws when no row matches, so a statement without signed data
                // raises an exception instead of returning null. The ATTACHMENT_ID IS NULL
                // condition reads only rows not tied to an attachment; SIGNED_REPORTS also holds
                // attachment rows, as GetSignedAttachmentAsync shows.
                return await connect.QueryFirstAsync<byte[]>($"SELECT DATA FROM SIGNED_REPORTS WHERE STATEMENT_ID = {_db.Param("statementId")} AND ATTACHMENT_ID IS NULL",
                    new { statementId = statementId });
            }
        }


        /// <summary>
        /// Повертає підписаний документ довільного формату по його ID
        /// </summary>
        public async Task<byte[]> GetSignedAttachmentAsync(long attachmentId)
        {
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                // The lookup is by ATTACHMENT_ID alone. As with the statement getter, an absent
                // row makes QueryFirstAsync throw, and when several rows match only the first is
                // returned.
                return await connect.QueryFirstAsync<byte[]>($"SELECT DATA FROM SIGNED_REPORTS WHERE ATTACHMENT_ID = {_db.Param("attachmentId")}",
                    new { attachmentId = attachmentId });
            }
        }


        /// <summary>
        /// Отримання дати відправлення заяви та імені файлу
        /// </summary>
        /// <param name="statementId">ідентифікатор заяви</param>
        public async Task<(DateTime? sendDate, string? FileName)> GetStatementSendDateAndFileName(long statementId)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // This uses the same positional tuple mapping as the attachment sign-date
                    // lookup, here reading SEND_DATE from J13087_MAIN. Both a missing ID and a
                    // logged error give (null, null).
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? SendDate, string? FileName)>(
                        $"SELECT SEND_DATE, FILE_NAME FROM J13087_MAIN WHERE ID = {_db.Param("statementId")}",
                        new { statementId = statementId }); // повертаємо кортеж двох значень з параметрів
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати відправки заяви та імені файлу id={statementId}", statementId);
                return (null, null);
            }
        }


        /// <summary>
        /// Отримання дати відправлення документа довільного формату та імені файлу
        /// </summary>
        /// <param name="attachmentId">ідентифікатор документа довільного формату</param>
        public async Task<(DateTime? sendDate, string? FileName)> GetAttachmentSendDateAndFileName(long attachmentId)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // This mirrors the statement send-date lookup but reads J13087_ATTACHMENTS, so
                    // the ID must be an attachment ID, not a statement ID.
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? SendDate, string? FileName)>(
                        $"SELECT SEND_DATE, FILE_NAME FROM J13087_ATTACHMENTS WHERE ID = {_db.Param("attachmentId")}",
                        new { attachmentId = attachmentId }); // повертаємо кортеж двох значень з параметрів
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати відправки документа довільного формату та імені файлу id={attachmentId}", attachmentId);
                return (null, null);
            }
        }


        /// <summary>
        /// Повертає кортеж з: дати отримання повідомлення для заяви про звітність, ім'я файлу, ЕДРПОУ адресата
        /// </summary>
        /// <param name="statementId">ID заяви</param>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetStatementNotificationDateFileNameEdrpou(long statementId)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // The tuple element names here differ from the declared return names. Value
                    // tuples convert by position, so NotificationDate becomes receiptDate and
                    // EdrpouSender becomes CompanyCode.
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? NotificationDate, string? FileName, string? EdrpouSender)>(
                        $"SELECT NOTIFICATION_DATE, FILE_NAME, EDRPOU_SENDER FROM J13087_MAIN WHERE ID = {_db.Param("statementId")}",
                        new { statementId = statementId }); // повертаємо кортеж
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання повідомлення для заяви, імені файлу та ЄДРПОУ id={statementId}", statementId);
                return (null, null, null);
            }
        }


        /// <summary>
        /// Повертає кортеж з: дати отримання повідомлення для документа довільного формату, ім'я файлу, ЕДРПОУ адресата
        /// </summary>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetAttachmentNotificationDateFileNameEdrpou(long attachmentId)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // The inner join on PARENT_CODE takes EDRPOU_SENDER from the parent statement
                    // row, not from the attachment. An attachment whose parent is absent from
                    // J13087_MAIN yields no row, and so the default (null, null, null).
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? NotificationDate, string? FileName, string? EdrpouSender)>(
                        $@"SELECT 
							a.NOTIFICATION_DATE,
							a.FILE_NAME, 
							m.EDRPOU_SENDER 
							FROM J13087_ATTACHMENTS a
							JOIN J13087_MAIN m ON a.PARENT_CODE = m.ID 
						WHERE a.ID = {_db.Param("attachmentId")}",
                new { attachmentId = attachmentId }); 
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання повідомлення для документа довільного формату, імені файлу та ЄДРПОУ id={attachmentId}", attachmentId);
                return (null, null, null);
            }
        }


        /// <summary>
        /// Повертає кортеж з: дати отримання квитанції для заяви про звітність, ім'я файлу, ЕДРПОУ адресата
        /// </summary>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetStatementReceiptDateFileNameEdrpou(long statementId, ReceiptType receiptType)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {

                    // The column name is put into the SQL text directly, not bound as a parameter,
                    // so it is chosen only from the fixed literals below. For example,
                    // ReceiptType.Receipt2 produces "SELECT RECEIPT_SECOND_DATE, FILE_NAME,
                    // EDRPOU_SENDER FROM J13087_MAIN WHERE ...".
                    string receiptColumnName = string.Empty;
                    switch (receiptType)
                    {
                        case ReceiptType.Receipt1:
                            receiptColumnName = "RECEIPT_FIRST_DATE";
                            break;
                        case ReceiptType.Receipt2:
                            receiptColumnName = "RECEIPT_SECOND_DATE";
                            break;
                        default:
                            // This throw is inside the try, so any other receipt type is logged by
                            // the catch and returns (null, null, null) rather than reaching the
                            // caller as an exception.
                            throw new Exception("Може бути вказана тільки перша або друга квитанції");
                    }
                    // The first tuple element takes whichever date column was chosen above,
                    // because mapping is positional. The same tuple type therefore serves both
                    // receipt types.
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? ReceipDate, string? FileName, string? EdrpouSender)>(
                        $"SELECT {receiptColumnName}, FILE_NAME, EDRPOU_SENDER FROM J13087_MAIN WHERE ID = {_db.Param("statementId")}",
                        new { statementId = statementId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання квитанції заяви, імені файлу та ЄДРПОУ id={statementId}", statementId);
                return (null, null, null);
            }
        }


        /// <summary>
        /// Повертає кортеж з: дати отримання квитанції для документа довільного формату, ім'я файлу, ЕДРПОУ адресата
        /// </summary>
        public async Task<(DateTime? receiptDate, string? FileName, string? CompanyCode)> GetAttachmentReceiptDateFileNameEdrpou(long attachmentId, ReceiptType receiptType)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {

                    // The column names carry the "a." alias because the query joins two tables.
                    // The receipt date is read from the attachment row, while EDRPOU_SENDER still
                    // comes from the parent statement.
                    string receiptColumnName = string.Empty;
                    switch (receiptType)
                    {
                        case ReceiptType.Receipt1:
                            receiptColumnName = "a.RECEIPT_FIRST_DATE";
                            break;
                        case ReceiptType.Receipt2:
                            receiptColumnName = "a.RECEIPT_SECOND_DATE";
                            break;
                        default:
                            // As in the statement version, an unsupported receipt type ends in the
                            // catch and yields (null, null, null).
                            throw new Exception("Може бути вказана тільки перша або друга квитанції");
                    }
                    // As in the notification lookup, the inner join means an attachment without a
                    // matching parent row produces the default tuple.
                    return await connect.QueryFirstOrDefaultAsync<(DateTime? ReceipDate, string? FileName, string? EdrpouSender)>(
                        @$"SELECT
								{receiptColumnName},
								a.FILE_NAME,
								m.EDRPOU_SENDER 
							FROM J13087_ATTACHMENTS a
							JOIN J13087_MAIN m ON a.PARENT_CODE = m.ID
							WHERE a.ID = {_db.Param("attachmentId")}",
                        new { attachmentId = attachmentId });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка отримання дати отримання квитанції документа довільного формату, імені файлу та ЄДРПОУ id={attachmentId}", attachmentId);
                return (null, null, null);
            }
        }


        /// <summary>
        /// Видалення заяви
        /// </summary>
        public async Task<Result> DeleteStatementAsync(long id)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // This is a soft delete: the row stays, and only the deleted flag becomes 1,
                    // which RestoreStatementAsync sets back to 0. ExecuteAsync returns the number
                    // of affected rows, which is checked next.
                    int count = await connect.ExecuteAsync($"UPDATE J13087_MAIN SET deleted=1 WHERE ID = {_db.Param("id")}", new { id = id });
                    // Zero affected rows means no statement row has this ID. This is reported as
                    // NotFound rather than Error, so callers can tell it apart from a database
                    // failure.
                    if (count == 0)
                        return Result.NotFound($"Помилка видалення заяви (id = {id}). Не вдалося знайти документ");

                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка видалення заяви (id = {id})", id);
                // The caller gets only a generic message; the exception details go to the log.
                return Result.Error("Помилка видалення заяви");
            }
        }


        /// <summary>
        /// Видалення рішення
        /// </summary>
        public async Task<Result> DeleteDecisionAsync(long id)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // Decisions are matched on DECISION_ID in J13087_DECISION, not on ID.
                    // Otherwise the same soft-delete and NotFound rules as DeleteStatementAsync
                    // apply.
                    int count = await connect.ExecuteAsync($"UPDATE J13087_DECISION SET deleted=1 WHERE DECISION_ID = {_db.Param("id")}", new { id = id });
                    if (count == 0)
                        return Result.NotFound($"Помилка видалення рішення (id = {id}). Не вдалося знайти документ");

                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка видалення рішення (id = {id})", id);
                return Result.Error("Помилка видалення рішення");
            }
        }


        /// <summary>
        /// Відновлення заяви
        /// </summary>
        public async Task<Result> RestoreStatementAsync(long id)
        {
            // Here the connection is opened outside the try. A failure in ConnectAsync therefore
            // propagates as an exception, while query failures become Result.Error.
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                try
                {
                    // This reverses DeleteStatementAsync by setting DELETED back to 0. Again, zero
                    // affected rows means the ID does not exist and gives NotFound.
                    int count = await connect.ExecuteAsync(
                        $"UPDATE J13087_MAIN SET DELETED = 0 WHERE ID = {_db.Param("id")}",
                        new { id = id });
                    if (count == 0)
                        return Result.NotFound($"Помилка відновлення заяви (id = {id}). Не вдалося знайти документ");

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка відновлення заяви про звіт в БД (id = {id})", id);
                    return Result.Error("Помилка відновлення заяви про звіт в БД");
                }
            }
        }


        /// <summary>
        /// Відновлення рішення
        /// </summary>
        public async Task<Result> RestoreDecisionAsync(long id)
        {
            // This has the same structure as RestoreStatementAsync, for J13087_DECISION keyed by
            // DECISION_ID. A connection failure escapes, and a query failure becomes Result.Error.
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                try
                {
                    int count = await connect.ExecuteAsync(
                        $"UPDATE J13087_DECISION SET DELETED = 0 WHERE DECISION_ID = {_db.Param("id")}",
                        new { id = id });
                    if (count == 0)
                        return Result.NotFound($"Помилка відновлення рішення (id = {id}). Не вдалося знайти документ");

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка відновлення рішення в БД (id = {id})", id);
                    return Result.Error("Помилка відновлення рішення в БД");
                }
            }
        }


        /// <summary>
        /// Видалення заяви з БД остаточно
        /// </summary>
        public async Task<Result> DeleteStatementPermanently(long id)
        {
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                try
                {
                    // Unlike the soft delete, this removes the row from J13087_MAIN, so
                    // RestoreStatementAsync can no longer bring it back. The affected row count is
                    // not read, so the result is Success whenever the statement runs without an
                    // exception.
                    await connect.ExecuteAsync($"DELETE FROM J13087_MAIN WHERE ID = {_db.Param("id")}", new { id = id });

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка при остаточному видаленні заяви id={id}", id);
                    return Result.Error($"Помилка при остаточному видаленні заяви id={id}");
                }
            }
        }

        /// <summary>
        /// Зберігає в БД ім'я користувача, що підписував заяву
        /// </summary>
        /// <param name="id">Код заяви</param>
        /// <param name="signUserName">Ім'я користувача</param>
        public async Task<Result> SetStatementSignUserName(long id, string signUserName)
        {
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                try
                {
                    // This overwrites SIGN_INFO with the given name. Two parameters are bound,
                    // each named like a property of the anonymous object. As with the permanent
                    // delete, the row count is not checked.
                    await connect.ExecuteAsync($"UPDATE J13087_MAIN SET SIGN_INFO = {_db.Param("signUserName")} WHERE ID = {_db.Param("id")}",
						new { id = id, signUserName = signUserName });

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка збереження ім'я підписанта заяви id={id}", id);
                    return Result.Error($"Помилка збереження ім'я підписанта заяви");
                }
            }
        }


        /// <summary>
        /// Зберігає в БД ім'я користувача, що підписвав документ довільного формату
        /// </summary>
        /// <param name="id">Код документа</param>
        /// <param name="signUserName">Ім'я користувача</param>
        public async Task<Result> SetAttachmentSignUserName(long id, string signUserName)
        {
            using (IDbConnection connect = await _db.ConnectAsync())
            {
                try
                {
                    // This is the same update on J13087_ATTACHMENTS, so the id must belong to an
                    // attachment rather than a statement.
                    await connect.ExecuteAsync($"UPDATE J13087_ATTACHMENTS SET SIGN_INFO = {_db.Param("signUserName")} WHERE ID = {_db.Param("id")}",
						new { id = id, signUserName = signUserName });

                    return Result.Success();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка збереження ім'я підписанта документа довільного формату id={id}", id);
                    return Result.Error($"Помилка збереження ім'я підписанта документа довільного формату");
                }
            }
        }


        /// <summary>
        /// Розбір першої квитанції
        /// </summary>
        /// <param name="receipt">Квитанція</param>
        private ReceiptFirstViewModel? ParseKvt1(byte[] receipt)
        {
            try
            {
                // Both null and zero-length input return null without invoking the deserializer.
                if (receipt != null && receipt.Length > 0)
                {
                    using (var ms = new MemoryStream(receipt))
                    {
                        // The StreamReader decodes the bytes as code page 1251, and XmlSerializer
                        // then reads the already decoded text.
                        Encoding cp1251 = Encoding.GetEncoding(1251);
                        using (var stream = new StreamReader(ms, cp1251)) //потрібно, щоб xml-файл було записано в кодуванні CP1251
                        {
                            // A new XmlSerializer is built on each call. If the XML does not match
                            // ReceiptFirstViewModel's mapping, Deserialize throws and the catch
                            // below leads to null.
                            var receiptSerializer = new XmlSerializer(typeof(ReceiptFirstViewModel));
                            return (ReceiptFirstViewModel)receiptSerializer.Deserialize(stream);
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and execution falls through to the final null. Callers
                // therefore get null both for an absent receipt and for malformed XML.
                _logger.LogError(ex, "Помилка розбору першої квитанції.");
            }
            return null;
        }


        /// <summary>
        /// Розбір другої квитанції
        /// </summary>
        /// <param name="receipt">Квитанція</param>
        private ReceiptSecondViewModel? ParseKvt2(byte[] receipt)
        {
            try
            {
                // Only null is checked here. A zero-length array reaches Deserialize, which throws
                // on an empty document, and the catch then returns null.
                if (receipt != null)
                {
                    using (var ms = new MemoryStream(receipt))
                    {
                        Encoding cp1251 = Encoding.GetEncoding(1251);
                        using (var stream = new StreamReader(ms, cp1251)) //потрібно, щоб xml-файл було записано в кодуванні CP1251
                        {
                            // This deserializes into ReceiptSecondViewModel. Otherwise it follows
                            // the same decoding and error path as ParseKvt1.
                            var receiptSerializer = new XmlSerializer(typeof(ReceiptSecondViewModel));
                            return (ReceiptSecondViewModel)receiptSerializer.Deserialize(stream);
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // As in ParseKvt1, the error is logged and the method falls through to return
                // null.
                _logger.LogError(ex, "Помилка розбору другої квитанції.");
            }
            return null;
        }


		/// <summary>
        /// Отримання першої квитанції документа довільного ФО
        /// </summary>
        public async Task<ReceiptFirstViewModel?> ViewAttachmentProtocolKvt1Async(long attachmentId)
        {
            try
            {
                // The first receipt for this attachment is requested. A null result skips the
                // signature step and ends in the final return null.
                var receipt = await GetAttachmentReceiptAsync(attachmentId, ReceiptType.Receipt1);
                if (receipt != null)
                {
                    // Перевіряємо підпис квитанції, якщо все нормально - парсимо першу квитанцію
                    // Для проведення перевірки квитанції потрібно для початку розархівувати отриману квитанцію
                    _crypto.DfsCheckSign(receipt, out _, out UATSInfo TsInfo, out UATSInfo TspInfo,
                                                    out UAOCSPCertInfo OcspInfo, out byte[] Kvt1);
                    // ParseKvt1 receives the content that DfsCheckSign extracts, not the raw
                    // stored receipt. The time-stamp and OCSP outputs are discarded.
                    return ParseKvt1(Kvt1);
                }
            }
            catch (Exception ex)
            {
                // This catch covers exceptions from fetching the receipt, from DfsCheckSign and
                // from ParseKvt1's caller path, and all of them end in null.
                _logger.LogError(ex, "Помилка при отриманні першої квитанції");
            }
            return null;
        }


		/// <summary>
        /// Отримання першої квитанції заяви про звітність
        /// </summary>
        public async Task<ReceiptFirstViewModel?> ViewStatementProtocolKvt1Async(long statementId)
        {
            try
            {
                // This is the same flow as the attachment version, but the receipt is looked up by
                // statement ID.
                var receipt = await GetStatementReceiptAsync(statementId, ReceiptType.Receipt1);
                if (receipt != null)
                {
                    // Перевіряємо підпис квитанції, якщо все нормально - парсимо першу квитанцію
                    // Для проведення перевірки квитанції потрібно для початку розархівувати отриману квитанцію
                    _crypto.DfsCheckSign(receipt, out _, out UATSInfo TsInfo, out UATSInfo TspInfo,
                                                    out UAOCSPCertInfo OcspInfo, out byte[] Kvt1);
                    // Only the extracted content goes to the parser; ParseKvt1 returns null itself
                    // for empty or unreadable content.
                    return ParseKvt1(Kvt1);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при отриманні першої квитанції");
            }
            return null;
        }


		/// <summary>
        /// Отримання другої квитанції заяви про звітність
        /// </summary>
        public async Task<ReceiptSecondViewModel?> ViewStatementProtocolKvt2Async(long statementId)
        {
            try
            {
                // Receipt2 selects the second receipt of the statement; a null result leads
                // straight to the final return null.
                var receipt = await GetStatementReceiptAsync(statementId, ReceiptType.Receipt2);
                if (receipt != null)
                {
                    // Перевіряємо підпис квитанції, якщо все нормально - парсимо другу квитанцію
                    // Для проведення перевірки квитанції потрібно для початку розархівувати отриману квитанцію
                    _crypto.DfsCheckSign(receipt, out _, out UATSInfo TsInfo, out UATSInfo TspInfo,
                                                    out UAOCSPCertInfo OcspInfo, out byte[] Kvt2);
                    // The extracted content goes to ParseKvt2, which unlike ParseKvt1 passes a
                    // zero-length array on to the deserializer and relies on its catch.
                    return ParseKvt2(Kvt2);
                }
            }
            catch (Exception ex)
            {
                // Any failure in retrieval or signature processing is logged here, and the method
                // returns null.
                _logger.LogError(ex, "Помилка при отриманні другої квитанції");
            }
            return null;
        }
    }
}

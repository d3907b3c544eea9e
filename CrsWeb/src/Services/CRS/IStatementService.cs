using Ardalis.Result;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS.SOAP;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Lifecycle of preliminary statements, their attachments and decisions: editing, numbering,
    /// XML forming, checking, signing, sending, receipts and the action journal.
    /// </summary>
    public interface IStatementService
    {
        /// <summary>
        /// Добавление заявления
        /// </summary>
        /// <param name="docStmtData">бизнес-модель заявления</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> InsertStatementAsync(DocStatementModel docStmtData);


        /// <summary>
        /// Получение информации о заявлении
        /// </summary>
        /// <param name="id">ID заявления</param>
        /// <returns>результат выполнения и данные отчета</returns>
        Task<Result<DocStatementModel>> GetStatementDataAsync(long id);

        /// <summary>
        /// Обновление данных заявления на форме
        /// </summary>
        /// <param name="model">бизнес-модель заявления</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> UpdateStatementAsync(SaveStatementModel model);

        /// <summary>
        /// Добавление встроенного документа
        /// </summary>
        /// <param name="model">бизнес-модель встроенного документа</param>
        /// <returns>результат вполнения метода</returns>
        Task<Result> InsertAttachmentAsync(DocAttachmentStmtModel model);

        /// <summary>
        /// Получение данных по встраиваемым документам
        /// </summary>
        /// <param name="docStmtId"></param>
        /// <param name="includeB64">Включать ли файл в бин. формате</param>
        /// <returns>список с моделями документов</returns>
        Task<Result<List<DocAttachmentStmtModel>>> GetAttachmentsAsync(long docStmtId, bool includeB64 = false);

        /// <summary>
        /// Удаление встроенного документа
        /// </summary>
        /// <param name="id">ID attachment</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteAttachmentAsync(long id);


        /// <summary>
        /// редактирование encoded_data attachmentStatement
        /// </summary>
        /// <param name="attachmentId"> ИД attachmentStatement</param>
        /// <returns>результат выполнения и модель DocAttachmentStmtModel</returns>
        Task<Result<DocAttachmentStmtModel>> GetAttachmentAsync(long attachmentId);

        /// <summary>
        /// обновление encoded_data attachmentStatement
        /// </summary>
        /// <param name="attachmentId">Id </param>
        /// <param name="data">массив данных</param>
        /// <param name="name">наименование файла</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> UpdateAttachmentFileAsync(long attachmentId, byte[] data, string name);

        /// <summary>
        /// получение encoded_data из attachmentStatement
        /// </summary>
        /// <param name="attachmentId">attachmentid</param>
        /// <returns>результат выполнения метода и бинарный массив данных с наименованием файла</returns>
        Task<Result<(string, byte[])>> GetAttachmentFileAsync(long attachmentId);

        /// <summary>
        /// Обновление данных встроенного документа на форме
        /// </summary>
        /// <param name="model">AttachmentSaveModel</param>
        /// <returns></returns>
        Task<Result> UpdateAttachmentAsync(AttachmentSaveModel model);

        /// <summary>
        /// Получить следующий cDocCnt предварительного заявления
        /// </summary>
        /// <param name="periodMonth">Месяц</param>
        /// <param name="periodYear">Год</param>
        /// <param name="edrpou">ЕДРПОУ</param>
        /// <returns>cDocCnt</returns>
        Task<Result<int>> GetNextStatementsCDocCnt(int periodMonth, int periodYear, string edrpou);

        /// <summary>
        /// Формирование имени XML-файла для Гейта
        /// </summary>
        /// <param name="model">модель документа статистической информации</param>
        /// <returns>имя XML-файла</returns>
        string GetStatementXMLFileName(DocStatementModel model);

        /// <summary>
        /// Получить следующий cDocCnt приложения к заявлению
        /// </summary>
        /// <param name="periodMonth">месяц периода</param>
        /// <param name="periodYear">год периода</param>
        /// <param name="edrpou">ЕДРПОУ</param>
        /// <returns>cDocCnt</returns>
        Task<Result<int>> GetNextAttachmentCDocCnt(int periodMonth, int periodYear, string edrpou);

        /// <summary>
        /// Формирование имени XML-файла для Гейта
        /// </summary>
        /// <param name="model">модель приложения к заявлению</param>
        /// <returns>имя файла</returns>
        string GetAttachmentXMLFileName(DocAttachmentStmtModel model);

        /// <summary>
        /// Информация о приложении
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns>statementId, orgCode, edrpou</returns>
        Task<(long statementId, long orgCode, string edrpou)> GetAttachmentsStatementInfo(long attachmentId);


        /// <summary>
        /// Функции проверки
        /// </summary>
        /// <param name="statementId">ID заявления</param>
        /// <returns>результат выполнения и список ошибок проверки (если найдены)</returns>
        Task<Result<List<StatementProtocolError>>> CheckAsync(long statementId);

        /// <summary>
        /// Сохранение ошибок для заявления
        /// </summary>
        /// <param name="statementId">ID заявления</param>
        /// <param name="protocolErrors">найденные ошибки</param>
        /// <returns></returns>
        Task<Result> SaveCheckProtocolErrorsAsync(long statementId, List<StatementProtocolError> protocolErrors);

        /// <summary>
        /// Установка статуса заявления
        /// </summary>
        /// <param name="statementId"></param>
        /// <param name="status">Статус</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> UpdateStatementStatusAsync(long statementId, ReportStatus status);

        /// <summary>
        /// Получение ошибок проверки
        /// </summary>
        /// <param name="statementId">Id заявления</param>
        /// <returns>результаты выполнения и ошибки, найденные при проверке</returns>
        Task<Result<List<StatementProtocolError>>> GetCheckProtocolErrorsAsync(long statementId);

        /// <summary>
        /// Получить модель раздела отчета в соответствии с требованием формирования выгрузки
        /// </summary>
        /// <param name="dataModel">модель документа статистической информации</param>
        /// <returns>модель раздела отчета</returns>
        DocStatementXmlModel ProcessConvertStatementDataModelToXml(DocStatementModel dataModel);

        /// <summary>
        /// Сериализация данных формы заявления
        /// </summary>
        /// <param name="crsStatementXmlModel">модель CrsStatement</param>
        /// <returns>сериализованный массив данных</returns>
        byte[] SerializeStatement(DocStatementXmlModel crsStatementXmlModel);

        /// <summary>
        /// Сериализация данных формы приложения к заявлению
        /// </summary>
        /// <param name="crsAttachmentXmlModel">модель CrsAttachment</param>
        /// <returns>сериализованный массив данных</returns>
        byte[] SerializeAttachment(DocStmtAttachmentXmlModel crsAttachmentXmlModel);

        /// <summary>
        /// Получить модель раздела отчета в соответствии с требованием формирования выгрузки
        /// </summary>
        /// <param name="attachmentDataModel"></param>
        /// <param name="statementDataModel"></param>
        /// <returns>XML-модель DocStmtAttachment</returns>
        DocStmtAttachmentXmlModel ProcessConvertAttachmentDataModelToXml(DocAttachmentStmtModel attachmentDataModel, DocStatementModel statementDataModel);

        /// <summary>
        /// Установка даты подписания файла
        /// </summary>
        /// <param name="statementId">Id заявления</param>
        /// <param name="signDate">дата подписания</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> SetStatementSignDateAsync(long statementId, DateTime? signDate = null);

        /// <summary>
        /// Сохранение подписанных данных заявления
        /// </summary>
        /// <param name="data">данные</param>
        /// <param name="statementId">Id заявления</param>
        /// <param name="attachmentId">Id приложения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> SaveSignedAsync(byte[] data, long statementId, long attachmentId);

        /// <summary>
        /// Удаление подписанных данных
        /// </summary>
        /// <param name="statementId">ID заявления</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> RemoveSignedAsync(long statementId);

        /// <summary>
        /// Получение информации для таблицы фоновой
        /// </summary>
        /// <param name="statementId">Id предварительного заявления </param>
        /// <returns>результат выполнения и список бизнес-моделей SignedStatementModel</returns>
        Task<Result<List<SignedStatementModel>>> GetSignedStatementDataAsync(long statementId);

        /// <summary>
        /// Установка ID шлюза отправки
        /// </summary>
        /// <param name="gateId">Id шлюза отправки</param>
        /// <param name="statementId">Id заявления</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> SetGateIdAsync(int gateId, long statementId);

        /// <summary>
        /// Установить дату отправки
        /// </summary>
        /// <param name="statementId"></param>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<Result> SetSendDateAsync(long statementId, long attachmentId);

        /// <summary>
        /// Установка статуса встроенного документа
        /// </summary>
        /// <param name="attachmentId">Id встроенного документа</param>
        /// <param name="status">Статус</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> UpdateAttachmentStatusAsync(long attachmentId, ReportStatus status);

        /// <summary>
        /// Получить все действия над документом (для таблицы журнала)
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<Result<List<DocumentActionModel>>> GetStatementDocumentActions(long statementId);

        /// <summary>
        /// Получить все действия над документом (для таблицы журнала)
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<Result<List<DocumentActionModel>>> GetAttachmentDocumentActions(long attachmentId);

        /// <summary>
        /// Добавление действия в лог
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Result> CreateDocumentActionAsync(DocumentActionModel model);
        /// <summary>
        /// Both the id and the returned action may be null. A null action means the statement has
        /// no journal entries.
        /// </summary>
        Task<Result<DocumentActionModel?>> GetLastStatementDocumentAction(long? statementId);
        
        /// <summary>
        /// Установка даты подписания файла
        /// </summary>
        /// <param name="attachmentId">Id приложения</param>
        /// <param name="signDate">дата подписания</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> SetAttachmentSignDateAsync(long attachmentId, DateTime? signDate = null);

        /// <summary>
        /// Обновить информацию о редакторе и времени изменения таблицы statement
        /// </summary>
        /// <returns></returns>
        Task<Result> UpdateStatementEditorTimestamp(long statementId, string editor, string editorIpn);

        /// <summary>
        /// Обновить информацию о редакторе и времени изменения таблицы attachmentstatement
        /// </summary>
        /// <returns></returns>
        Task<Result> UpdateAttachmentEditorTimestamp(long attachmentId, string editor, string editorIpn);

        /// <summary>
        /// Получить StatementId по attachmentId
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<Result<long>> GetStatementIdByAttachmentId(long attachmentId);

        /// <summary>
        /// Обновление кода в примечании
        /// </summary>
        /// <param name="note"></param>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<Result> UpdateNote(string note, long statementId);

        /// <summary>
        /// Копирует заявления в выбранный период
        /// </summary>
        /// <param name="id"></param>
        /// <param name="editor"></param>
        /// <param name="editorIpn"></param>
        /// <param name="month"></param>
        /// <param name="year"></param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result<long>> CopyStatementAsync(long id, string editor, string editorIpn, int month, int year);

        /// <summary>
        /// Получить текущий статус заявления
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<Result<ReportStatus>> GetStatementStatusAsync(long statementId);

        /// <summary>
        /// Получить текущий статус приложения
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<Result<ReportStatus>> GetAttachmentStatusAsync(long attachmentId);
        /// <summary>
        /// Stores the data model of a decision read from a file.
        /// </summary>
        Task<Result> InsertDecisionAsync(DocDecisionDataModel model);
        /// <summary>
        /// Stores the signed decision bytes as a receipt for that decision and returns the new
        /// receipt id.
        /// </summary>
        Task<Result<long>> InsertDecisionToReceipts(long decisionId, byte[] data);
        /// <summary>
        /// Returns the signed decision file stored under the given id.
        /// </summary>
        Task<Result<byte[]>> GetSignedDesicion(long id);
        /// <summary>
        /// Returns the decision data stored under the given id.
        /// </summary>
        Task<Result<DocDecisionDataModel>> GetDecisionData(long id);

        /// <summary>
        /// Получение данных квитанции протокола контроля
        /// </summary>
        /// <param name="statementId">Id заявления</param>
        /// <returns>ReceiptFirstViewModel</returns>
        Task<ReceiptFirstViewModel?> ViewStatementProtocolKvt1Async(long statementId);

        /// <summary>
        /// Получение данных квитанции протокола загрузки
        /// </summary>
        /// <param name="statementId">Id заявления</param>
        /// <returns>ReceiptSecondViewModel</returns>
        Task<ReceiptSecondViewModel?> ViewStatementProtocolKvt2Async(long statementId);

        /// <summary>
        /// Получить информацию из базы о квитанции
        /// </summary>
        /// <param name="statementId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<byte[]?> GetStatementReceiptAsync(long statementId, ReceiptType receiptType);

        /// <summary>
        /// Получение данных квитанции протокола контроля
        /// </summary>
        /// <param name="attachmentId">Id приложения</param>
        /// <returns>ReceiptFirstViewModel</returns>
        Task<ReceiptFirstViewModel?> ViewAttachmentProtocolKvt1Async(long attachmentId);

        /// <summary>
        /// Получить информацию из базы о квитанции
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<byte[]?> GetAttachmentReceiptAsync(long attachmentId, ReceiptType receiptType);

        /// <summary>
        /// Получить Дату подписания
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<(DateTime? signDate, string FileName)> GetStatementSignDateAndFileName(long statementId);

        /// <summary>
        /// Получить Подписанный файл
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<byte[]?> GetSignedStatementAsync(long statementId);

        /// <summary>
        /// Получить Дату отправки и имя файла
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<(DateTime? sendDate, string FileName)> GetStatementSendDateAndFileName(long statementId);

        /// <summary>
        /// Получить информацию об уведомлении
        /// </summary>
        /// <param name="statementId"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetStatementNotificationDateFileNameEdrpou(long statementId);

        /// <summary>
        /// Получить информацию о квитанции
        /// </summary>
        /// <param name="statementId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetStatementReceiptDateFileNameEdrpou(long statementId, ReceiptType receiptType);

        /// <summary>
        /// Получить Дату подписания
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<(DateTime? signDate, string FileName)> GetAttachmentSignDateAndFileName(long attachmentId);

        /// <summary>
        /// Получить Подписанный файл
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<byte[]?> GetSignedAttachmentAsync(long attachmentId);

        /// <summary>
        /// Получить Дату отправки и имя файла
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<(DateTime? sendDate, string FileName)> GetAttachmentSendDateAndFileName(long attachmentId);

        /// <summary>
        /// Получить информацию об уведомлении
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetAttachmentNotificationDateFileNameEdrpou(long attachmentId);

        /// <summary>
        /// Получить информацию о квитанции
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetAttachmentReceiptDateFileNameEdrpou(long attachmentId, ReceiptType receiptType);

        /// <summary>
        /// Удаление сообщения
        /// </summary>
        /// <param name="id">Id сообщения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteStatementAsync(long id);

        /// <summary>
        /// Восстановление сообщения
        /// </summary>
        /// <param name="id">Id сообщения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> RestoreStatementAsync(long id);

        /// <summary>
        /// Окончательное удаление сообщения
        /// </summary>
        /// <param name="id">Id сообщения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteStatementPermanently(long id);

        /// <summary>
        /// Удаление решения
        /// </summary>
        /// <param name="id">Id решения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteDecisionAsync(long id);

        /// <summary>
        /// Восстановление решения
        /// </summary>
        /// <param name="id">Id решения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> RestoreDecisionAsync(long id);

        /// <summary>
        /// Добавить ФИО подписавшего заявления
        /// </summary>
        /// <param name="id"></param>
        /// <param name="signUserName"></param>
        /// <returns></returns>
        Task<Result> SetStatementSignUserName(long id, string signUserName);

        /// <summary>
        /// Добавить ФИО подписавшего приложения
        /// </summary>
        /// <param name="id"></param>
        /// <param name="signUserName"></param>
        /// <returns></returns>
        Task<Result> SetAttachmentSignUserName(long id, string signUserName);
    }
}

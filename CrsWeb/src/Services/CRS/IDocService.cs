using Ardalis.Result;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS.SOAP;
using Serilog;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Report operations for file types 701 and 703: creation, editing, accounts, signing, status,
    /// receipts and the action journal. Most members return a Result, but some return bare values
    /// or plain Tasks, so a failure in those cannot be read from the return value.
    /// </summary>
    public interface IDocService
    {
        /// <summary>
        /// Добавление отчета (тип файла 701 или 703)
        /// </summary>
        /// <param name="model"> модель данных CrsReport </param>
        /// <returns> возвращает результаты выполнения </returns>
        Task<Result> AddReportDataAsync(CrsReportDataModel model);

        /// <summary>
        /// Данные отчета
        /// </summary>
        /// <param name="id">ID отчета</param>
        /// <param name="includeAccounts">включить ли данные с счетов</param>
        /// <returns>бизнес-модель отчета</returns>
        Task<Result<CrsReportDataModel>> GetReportDataAsync(long id, bool includeAccounts = true);

        /// <summary>
        /// Параметры документа для проверки доступа
        /// </summary>
        /// <param name="id">ID отчета</param>
        /// <returns>параметры документа</returns>
        Task<Result<DocInfoForAccessCheck>> GetReportDataForAccessCheckAsync(long id);

        /// <summary>
        /// Обновление отчета (тип файла 701 или 703)
        /// </summary>
        /// <param name="model"> бизнес модель информации отчета </param>
        /// <returns> результаты выполнения метода </returns>
        Task<Result> UpdateReportDataAsync(CrsReportDataModel model);

        /// <summary>
        /// Обновление отчета (тип файла 701 или 703) по данным из файла
        /// </summary>
        /// <param name="crsReport"> бизнес модель информации отчета </param>
        /// <returns> результаты выполнения метода </returns>
        Task<Result> UpdateReportByImportAsync(CrsReportDataModel crsReport);

        /// <summary>
        /// Получение Id формы (CorrDoc) по её CharCode
        /// </summary>
        /// <param name="charCode"></param>
        /// <returns></returns>
        Task<int> GetFormIdByCharCodeAsync(string charCode);

        /// <summary>
        /// Удаление отчета (тип файла 701 или 703)
        /// </summary>
        /// <param name="id">ID отчета</param>
        /// <returns> результаты выполнения метода </returns>
        Task<Result> DeleteReportAsync(long id);

        /// <summary>
        /// Восстановление отчета (тип файла 701 или 703)
        /// </summary>
        /// <param name="reportId">Id reportXXX</param>
        /// <returns></returns>
        Task<Result> RestoreReportAsync(long reportId);

        /// <summary>
        /// Конвертация (обработчик) CrsReportDataModel для XML-сериализации
        /// </summary>
        /// <param name="dataModel">бизнес-модель отчета</param>
        /// <returns>преобразованный для сериализации отчет</returns>
        CrsReportXmlModel ProcessConvertReportDataModelToXml(CrsReportDataModel dataModel);

        /// <summary>
        /// Создание формы нового отчета
        /// </summary>
        /// <param name="editorName">имя редактора</param>
        /// <param name="org">бизнес-модель организации</param>
        /// <param name="edrpouSender">ЕДРПОУ организации, от имени которой создается отчет</param>
        /// <param name="year">отчетный год</param>
        /// <param name="type">тип вида сообщения</param>
        /// <returns>результаты выполнения и бизнес-модель отчета</returns>
        Task<Result<CrsReportDataModel>> CreateNewReportModelAsync(string editorName, OrgModel org, string edrpouSender, int year, CrsMessageTypeIndic type = CrsMessageTypeIndic.CRS701);

        /// <summary>
        /// Сериализация данных формы отчета
        /// </summary>
        /// <param name="crsRepXmlModel">XML-модель CrsReport</param>
        /// <returns>сериализированный отчет</returns>
        byte[] SerializeCrsRep(CrsReportXmlModel crsRepXmlModel);

        /// <summary>
        /// Формирование имени файла для подписания
        /// </summary>
        /// <param name="reportData"></param>
        /// <returns></returns>
        Task<string> GetXmlFileName(CrsReportDataModel reportData);

        /// <summary>
        /// Добавление счетов к заявлению
        /// </summary>
        /// <param name="accounts">коллекция счетов</param>
        /// <param name="reportingFiId">ID организации к которой относится комплект счетов</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> AddAccountsAsync(IEnumerable<CrsAccountReportDataModel> accounts, long reportingFiId);

        /// <summary>
        /// Построение представления для таблицы счетов
        /// </summary>
        /// <param name="reportingFiId">Id reportingFi</param>
        /// <param name="start">стартовая позиция</param>
        /// <param name="length">кол-во записей</param>
        /// <param name="searches">параметры поиска</param>
        /// <param name="order">параметры сортировки</param>
        /// <returns>список счетов (аккаунтов)</returns>
        Task<Result<Tuple<int, List<AccountViewModel>>>> GetAccountsViewModelAsync(long reportingFiId, int start, int length, List<Tuple<string, Components.HtmlHelpers.DataTablesSearch>> searches, List<Components.HtmlHelpers.DataTablesOrder> order);

        /// <summary>
        /// Данные из счета для формы редактирования (без платежей)
        /// </summary>
        /// <param name="id">ID счета</param>
        /// <returns>модель Account</returns>
        Task<CrsAccountReportDataModel> GetAccountReportRepDataNoPaymentsAsync(long id);

        /// <summary>
        /// Построение представления платежей
        /// </summary>
        /// <param name="accountId">ID счета</param>
        /// <returns>список платежей</returns>
        Task<List<PaymentViewModel>?> GetPaymentsViewModelAsync(long accountId);

        /// <summary>
        /// Обновление свойств счета
        /// </summary>
        /// <param name="accountRep">бизнес-модель CrsAccountReportDataModel</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> UpdateAccountAsync(CrsAccountReportDataModel accountRep);

        /// <summary>
        /// Групповое редактирование выбранных счетов
        /// </summary>
        /// <param name="ids">ID счетов</param>
        /// <param name="reportId">ID заявления</param>
        /// <param name="groupAccountDocTypeIndic">Документ тип решения</param>
        /// <param name="groupAccountNumberType">Тип учетного кода</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> SelectedGroupEditingAccounts(IEnumerable<long> ids, long reportId, string groupAccountDocTypeIndic, string groupAccountNumberType);

        /// <summary>
        /// Групповое редактирование всех счетов
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <param name="groupAccountDocTypeIndic">Документ тип решиния</param>
        /// <param name="groupAccountNumberType">Тип учетного кода</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> GroupEditingAccounts(long reportId, string groupAccountDocTypeIndic, string groupAccountNumberType);

        /// <summary>
        /// Копирование счета
        /// </summary>
        /// <param name="accountId">Id счета для копирования</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> CopyAccountAsync(long accountId);

        /// <summary>
        /// Данные из счета для формы редактирования
        /// </summary>
        /// <param name="id">ID счета</param>
        /// <returns>бизнес-модель CrsAccountReportDataModel</returns>
        Task<CrsAccountReportDataModel> GetAccountReportRepDataAsync(long id);

        /// <summary>
        /// Получение информации о счетах выбранных в таблице
        /// </summary>
        /// <param name="accountIds">массив id счетов</param>
        /// <param name="repFiId">ReportingFiId</param>
        /// <returns>результаты выполнения метода и бизнес-модель CrsAccountReportDataModel с информацией о выбранных счетах</returns>
        Task<Result<List<CrsAccountReportDataModel>>> GetSelectedAccountReportsDataAsync(List<long> accountIds, long repFiId);

        /// <summary>
        /// удаление счетов (обработчик массового удаления)
        /// </summary>
        /// <param name="ids">ID аккаунтов</param>
        /// <returns>результат выполнения</returns>
        Task<Result> DeleteAccountsAsync(List<long> ids);

        /// <summary>
        /// Выбор заявления по ID счета
        /// </summary>
        /// <param name="accountId">ID счета</param>
        /// <returns>ID заявления</returns>
        Task<long> GetReportIdByAccountIdAsync(long accountId);

        /// <summary>
        /// Обновление информации о редакторе и времени изменения
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <param name="editorName">имя редактора</param>
        /// <param name="editorIpn">ЕДРПОУ пользователя</param>
        /// <param name="timestamp">метка изменения(обычно текущее время)</param>
        /// <returns> результаты выполнения метода </returns>
        Task<Result> UpdateTimestampEditorAsync(long reportId, string editorName, string editorIpn, DateTime? timestamp = null);

        /// <summary>
        /// Получение ReportingFiId по ReportId
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>ReportingFiId</returns>
        Task<long> GetReportingFiIdByReportIdAsync(long reportId);

        /// <summary>
        /// Получение ID CrsReport по ID ReportingFI
        /// </summary>
        /// <param name="reportingFiId">ID ReportingFi</param>
        /// <returns>ID CrsReport</returns>
        Task<long> GetReportIdByReportingFiId(long reportingFiId);

        /// <summary>
        /// Сохранение подписанных данных
        /// </summary>
        /// <param name="data">данные</param>
        /// <param name="reportId">Id заявления</param>
        /// <returns></returns>
        Task SaveSignedAsync(byte[] data, long reportId);

        /// <summary>
        /// Удаление подписанных данных
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns></returns>
        Task RemoveSignedAsync(long reportId);

        /// <summary>
        /// Установка статуса заявления
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <param name="reportStatus">ReportStatus</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> UpdateReportStatusAsync(long reportId, ReportStatus reportStatus);

        /// <summary>
        /// Получение статуса заявления
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>ReportStatus</returns>
        Task<Result<ReportStatus>> GetStatusAsync(long reportId);

        /// <summary>
        /// Получение списка шлюзов
        /// </summary>
        /// <returns>список GateViewModel</returns>
        Task<List<GateViewModel>> GetGatesAsync();

        /// <summary>
        /// Получение подписанного файла заявления
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>byte[] файл</returns>
        Task<byte[]?> GetSignedReportAsync(long reportId);

        /// <summary>
        /// Обновление наименования файла
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <param name="fileName">наименование файла</param>
        /// <returns></returns>
        Task UpdateXmlFileNameAsync(long reportId, string fileName);

        /// <summary>
        /// Сохранение подписанного Email
        /// </summary>
        /// <param name="edrpou">ЕДРПОУ пользователя</param>
        /// <param name="email">почта Email BRATAVEX-CLOUD</param>
        /// <param name="signedEmail">массив файла SignedEMail</param>
        /// <returns></returns>
        Task SaveSignedEmailAsync(string edrpou, string email, byte[] signedEmail);

        /// <summary>
        /// Установка ID шлюза отправки
        /// </summary>
        /// <param name="gateId">Id шлюза отправки</param>
        /// <param name="reportId">Id заявления</param>
        /// <returns></returns>
        Task SetGateIdAsync(int gateId, long reportId);

        /// <summary>
        /// Получение данных квитанции протокола контроля
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>ReceiptFirstViewModel</returns>
        Task<ReceiptFirstViewModel?> ViewProtocolKvt1Async(long reportId);

        /// <summary>
        /// Получение данных квитанции протокола загрузки
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>ReceiptSecondViewModel</returns>
        Task<ReceiptSecondViewModel?> ViewProtocolKvt2Async(long reportId);

        /// <summary>
        /// Функция определяет можно ли изменить статус заявления после проверки
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>true - можно, false - нет</returns>
        Task<Result<bool>> CanStatusBeChangedByCheckAsync(long reportId);

        /// <summary>
        /// Выполнение функций проверки
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result<IEnumerable<ProtocolError>>> CheckAsync(long reportId);

        /// <summary>
        /// Сохранение ошибок, если проверка провалена
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <param name="protocolErrors">найденные ошибки</param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result> SaveCheckProtocolErrorsAsync(long reportId, IEnumerable<ProtocolError> protocolErrors);

        /// <summary>
        /// Получение ошибок проверки
        /// </summary>
        /// <param name="reportId">Id заявления</param>
        /// <returns>результаты выполнения и ошибки, найденные при проверке</returns>
        Task<Result<IEnumerable<ProtocolError>>> GetCheckProtocolErrorsAsync(long reportId);

        /// <summary>
        /// Функция обновляет реф. номер счета на номер отчета при его формировании
        /// </summary>
        /// <param name="reportingFiId">ID организации к которой относится комплект счетов</param>
        /// <param name="sendingCompanyIN">ЕДРПОУ организации-отправителя</param>
        Task<Result> UpdateAccountsDocRefId(long reportingFiId, string sendingCompanyIN);

        /// <summary>
        /// Удаление сообщения
        /// </summary>
        /// <param name="id">Id сообщения</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteReportPermanently(long id);

        /// <summary>
        /// Установить дату подписания
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        Task SetSignDateAsync(long reportId, DateTime? date = null);

        /// <summary>
        /// Установить дату отправки
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task SetSendDateAsync(long reportId);

        /// <summary>
        /// Получить Дату подписания
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<(DateTime? signDate, string FileName)> GetSignDateAndFileName(long reportId);

        /// <summary>
        /// Получить Дату отправки и имя файла
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<(DateTime? sendDate, string FileName)> GetSendDateAndFileName(long reportId);

        /// <summary>
        /// Получить информацию из базы о квитанции
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<byte[]?> GetReceiptAsync(long reportId, ReceiptType receiptType);

        /// <summary>
        /// Получить информацию об уведомлении
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetNotificationDateFileNameEdrpou(long reportId);

        /// <summary>
        /// Получить информацию о квитанции
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        Task<(DateTime? receiptDate, string FileName, string CompanyCode)> GetReceiptDateFileNameEdrpou(long reportId, ReceiptType receiptType);

        /// <summary>
        /// Обновление кода в примечании
        /// </summary>
        /// <param name="note"></param>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task UpdateNote(string note, long reportId);

        /// <summary>
        /// Добавление действия над документом
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task CreateDocumentAction(DocumentActionModel model);

        /// <summary>
        /// Получить все действия над документом (для таблицы журнала)
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<Result<List<DocumentActionModel>>> GetDocumentActions(long? reportId);

        /// <summary>
        /// Получить последнее действие над документом
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<Result<DocumentActionModel?>> GetLastDocumentAction(long? reportId);

        /// <summary>
        /// Обновить дату действия
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task UpdateDocumentActionDate(long id);

        /// <summary>
        /// Получить дату рабочей таблицы
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        Task<Result<DateTime>> GetTimeStamp(long reportId);
    }
}

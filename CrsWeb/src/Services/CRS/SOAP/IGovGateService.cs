using Ardalis.Result;
using CrsWeb.Models;

namespace CrsWeb.Services.CRS.SOAP
{
    /// <summary>
    /// Типы ответов Gate
    /// </summary>
    public enum IncommingMailMessageAction : int
    {
        /// <summary>
        /// Нет действий
        /// </summary>
        None = 0,

        /// <summary>
        /// Ошибка
        /// </summary>
        ShowError = 1,

        /// <summary>
        /// Дешифровка
        /// </summary>
        Decrypt = 2
    }

    /// <summary>
    /// Типы квитанций
    /// </summary>
    public enum ReceiptType : int
    {
        /// <summary>
        /// уведомление
        /// </summary>
        Notification = 1,

        /// <summary>
        /// квитанция-1
        /// </summary>
        Receipt1 = 2,

        /// <summary>
        /// квитанция-2
        /// </summary>
        Receipt2 = 3
    }

    /// <summary>
    /// Exchange with the government gateway: gateway settings, incoming files, notifications and
    /// receipts, message processing and signature removal.
    /// </summary>
    public interface IGovGateService
    {

        /// <summary>
        /// Получение Email фискальной службы
        /// Текущая Email фискальный службы по документации присылается с файлами Комплекта
        /// Сервис самой задачей не пользуется! Нужен для поддержки информации на UI
        /// </summary>
        Task<string> GetSenderEmail();

        /// <summary>
        /// Получение URI для Gate-a
        /// </summary>
        /// <returns>URI в формате http(s)://</returns>
        Task<string> GetGateUrlAsync(int id);

        /// <summary>
        /// Returns the certificate of the gateway with this id as a string.
        /// </summary>
        Task<string> GetGateCertAsync(int id);

        /// <summary>
        /// Returns the settings of the gateway with this id in one object.
        /// </summary>
        Task<GateInfo> GetGateInfoAsync(int id);

        /// <summary>
        /// Получение квитанций
        /// </summary>
        /// <returns></returns>
        Task<string> GetReceiptsAsync();

        /// <summary>
        /// Формирование списка файлов
        /// </summary>
        /// <param name="mainOrg">Головная организация</param>
        /// <returns>Список файлов</returns>
        Task<List<IncommingMailMessage>> GetFilesListAsync(BratavexContextOrg mainOrg);

        /// <summary>
        /// Получение уведомлений из шлюза
        /// </summary>
        /// <param name="mainOrg">головная организация</param>
        /// <returns>уведомления</returns>
        Task<NotificationsViewModel?> GetNotificationsAsync(BratavexContextOrg mainOrg);

        /// <summary>
        /// Попытка начала обработки
        /// На этом этапе высчитываются и возвращаются основные параметры обработки
        /// </summary>
        /// <param name="message">Информамация о входящем файле</param>
        /// <returns>Параметры</returns>
        Task<IncommingMailMessageInfo> BeginProcMessageAsync(IncommingMailMessageModel message);

        /// <summary>
        /// Обработать сообщение и определить соответствующее действие над ним
        /// </summary>
        /// <param name="message">Информамация о входящем файле</param>
        /// <returns>результат обработки</returns>
        Task<ProcMessageResult?> ProcMessageAsync(IncommingMailMessageModel message, string? editor = null);

        /// <summary>
        /// Квитанция из базы
        /// </summary>
        /// <param name="id">Id квитанции</param>
        /// <returns>Данные квитанции</returns>
        Task<byte[]?> GetReceiptAsync(long id);
        /// <summary>
        /// Чи належить квитанція звіту, заяві або додатку головної організації orgMainCode
        /// </summary>
        Task<bool> IsOrgReceiptAsync(long id, long orgMainCode);
        /// <summary>
        /// Finds the report that owns a sent XML file name. Returns null when no report has that
        /// name.
        /// </summary>
        Task<long?> GetReportIdByXmlFileNameAsync(string xmlFileName);
        /// <summary>
        /// Same lookup for statements. Returns null when no statement has that name.
        /// </summary>
        Task<long?> GetStatementIdByXmlFileNameAsync(string xmlFileName);
        /// <summary>
        /// Either id may be null, because a file name can belong to a statement, to one of its
        /// attachments, or to neither.
        /// </summary>
        Task<(long? StatementId, long? AttachmentId)> GetStatementAndAttachmentIdByXmlFileNameAsync(string xmlFileName);

        /// <summary>
        /// Снимает все подписи с файла в бинарном формате
        /// Проверяется форма делегирования, подписи ФГ, ФГ-квитанция1, ФГ-квитанция2
        /// Все остальные формы делегирования также снимаются
        /// </summary>
        /// <param name="buf">сообщение с подписями</param>
        /// <param name="fileName">имя файла</param>
        /// <returns>данные без подписей</returns>
        byte[] UnsignAll(byte[] buf, string fileName);

        /// <summary>
        /// Отправка удаления квитанции
        /// </summary>
        /// <param name="edrpou">ЕДРПОУ организации</param>
        /// <param name="fileName">имя файла</param>
        /// <param name="reason">основание удаления</param>
        /// <param name="idUser">ID исполнителя</param>
        /// <returns>результат выполнения метода</returns>
        Task<Result> DeleteReceipt(string edrpou, string fileName, string reason, long idUser);

    }
}

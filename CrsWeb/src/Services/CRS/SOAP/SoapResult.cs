/*
 * Turns a gateway process result code into a fixed Ukrainian message. Each listed code has its own
 * text: GATE_OK gives a message that the CRS report was sent successfully, GATE_PARSESIGN_FAILED
 * one about a signature check error, and GATE_TEMPORARY_UNAVAIL one saying the service is
 * temporarily unavailable. The method only maps values and has no other effects.
 */
namespace CrsWeb.Services.CRS.SOAP
{
    public static class SoapResult
    {
        public static string GetResultMessage(govgate.ProcessResult processResult)
        {
            switch (processResult)
            {
                case govgate.ProcessResult.GATE_OK:
                    return "Звіт CRS успішно відправлено";
                case govgate.ProcessResult.GATE_SEND_FAILED:
                    return "Помилка збереження вхідного повідомлення";
                case govgate.ProcessResult.GATE_EMPTY_FILENAME:
                    return "Не визначено ім'я файлу";
                case govgate.ProcessResult.GATE_EMPTY_MESSAGE:
                    return "Блок документу не визначено";
                case govgate.ProcessResult.GATE_FILENAME_TOOLONG:
                    return "Некоректне ім'я файлу";
                case govgate.ProcessResult.GATE_FILENAME_INVALID:
                    return "Недопустимі символи в імені файлу";
                case govgate.ProcessResult.GATE_PARSESIGN_FAILED:
                    return "Помилка перевірки підпису";
                case govgate.ProcessResult.GATE_DB_INTERNAL:
                    return "Помилка роботи з базою повідомлень";
                case govgate.ProcessResult.GATE_MSGID_INVALID:
                    return "Некоректний код повідомлення";
                case govgate.ProcessResult.GATE_MSGID_ABSENT:
                    return "Відсутнє запитане повідомлення";
                case govgate.ProcessResult.GATE_EMPTY_EMAIL:
                    return "Не визначено адресу електронної пошти";
                case govgate.ProcessResult.GATE_TEMPORARY_UNAVAIL:
                    return "Сервіс тимчасово недоступний";
                case govgate.ProcessResult.GATE_INVALID_PARAMS:
                    return "Некоректні параметри";
                // Any code without its own case ends here and returns the "unknown response code"
                // message instead of throwing.
                default:
                    return "Невідомий код відповіді";
            }
        }
    }
}

namespace CryptoServices.SmartId
{
    using CSPLibNET;

    /// <summary>
    /// Результат створення ключів у хмарному сховищі <see cref="ICryptoSmartId.GenerateKeys(CryptoGenerateKeysRequest)"/> 
    /// </summary>
    public class CryptoGenerateKeysResult : CryptoResult
    {
        /// <summary>
        /// Назва ключа
        /// </summary>
        public string KeyName { get; set; }

        /// <summary>
        /// Запит підприємства з заповненими всіма даними у форматі P10
        /// </summary>
        public string Request1P10 { get; set; }

        /// <summary>
        /// Запит підприємства з заповненими всіма даними у форматі P10 при створені ключів ДСТУ
        /// </summary>
        public string Request2P10 { get; set; }

        /// <summary>
        ///  ЄДРПОУ<"-"><Унікальний ідентифікатор електронного ключа>
        /// </summary>
        public string SubjectKeyIdentifier1 { get; set; }

        /// <summary>
        /// ЄДРПОУ< "-" ><"DSTU4145> <Унікальний ідентифікатор електронного ключа> 
        /// </summary>
        public string SubjectKeyIdentifier2 { get; set; }

        public CryptoGenerateKeysResult()
        {
        }

        /// <summary>
        /// Maps a service ErrorCode to a CSPLibNET code. If no message is given, the standard
        /// Ukrainian text is used, so a service message that is null or missing also falls back to
        /// it.
        /// </summary>
        public CryptoGenerateKeysResult(ErrorCode error, string message = null)
        {
            Code = error.CPReturnCode();
            Message = message ?? error.ErrorMessage();
        }

        public CryptoGenerateKeysResult(CPReturnCodes code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>
        /// Copies only the code and message of a base result, for example when returning an error
        /// from the generation response.
        /// </summary>
        public CryptoGenerateKeysResult(CryptoResult result)
        {
            Code = result.Code;
            Message = result.Message;
        }

       }
}

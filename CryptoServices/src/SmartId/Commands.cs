namespace CryptoServices.SmartId
{
    /// <summary>
    /// Values are implicit, from ServerState = 0 to ConfirmByQrCode = 11. Inserting or reordering
    /// members renumbers every member after the change.
    /// </summary>
    enum Commands
    {
        ServerState,
        //Получить сертификат сервера для шифрования
        GetEncryptCert,
        //Сгенерировать ключи
        GenerateKeys,
        //Результат генерации ключей
        GenerateKeysResult,
        //Сменить пароль в ключах
        ChangeKeysPassword,
        //Результат смены пароля
        ChangeKeysPasswordResult,
        //Получить параметры ключей
        GetKeysParameters,
        //Выполнить операции (шифрование/расшифровка/подпись)
        DoOperations,
        //Результат операций (шифрование/расшифровка/подпись)
        DoOperationsResult,
        //Получить список операций для подтверждения пользователем
        GetOperationsForConfirmation,
        //Подтвердение операций
        ConfirmOperations,
        ConfirmByQrCode
    }
}

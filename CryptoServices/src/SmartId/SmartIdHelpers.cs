/*
 * Defines the JSON message contracts for a command-driven key and signing service. Every request
 * derives from Request and fixes its Command in its constructor; every reply derives from
 * Response, which carries an ErrorCode and a message. Long operations are split into a start
 * message and a result message: the GenerateKeys, ChangeKeysPassword and DoOperations replies
 * return a RequestId, and the matching Result request carries a RequestId field. DoOperations
 * nests its work as string-keyed groups, each with one password and int-keyed items. The result
 * types mirror that layout, with group-level status from Response and item-level status from
 * CryptOperResult.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable CS8618 // Поле, не допускающее значения NULL, должно содержать значение, отличное от NULL, когда выполнение конструктора завершается. Рекомендуется объявить поле как допускающее значения NULL.
namespace CryptoServices.SmartId
{
    #region Request

    /// <summary>
    /// Base of every command message. Each subclass assigns Command in its constructor, so a
    /// request built through a subclass starts with its own command rather than the enum's default
    /// value.
    /// </summary>
    internal class Request
    {
        /// <summary>
        /// Serialized as the enum member's name rather than its number, so renaming a Commands
        /// member changes what goes over the wire.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Commands Command { get; set; }

        /// <summary>
        /// System.Text.Json writes byte arrays as Base64 strings, so Cert and Encrypted travel as
        /// text inside the JSON.
        /// </summary>
        public byte[] Cert { get; set; }
        public byte[] Encrypted { get; set; }
        /// <summary>
        /// Starts as true for every request type. A caller that needs the opposite has to set it to
        /// false explicitly.
        /// </summary>
        public bool NoEncryptResult { get; set; } = true;
    }

    /// <summary>
    /// Common reply shape: ErrorCode and ErrorMessage report status, and Encrypted holds an
    /// optional payload. The constructors build a reply from a bare code, from another reply's
    /// status, or from a DataError.
    /// </summary>
    internal class Response
    {
        public Response() { }
        /// <summary>
        /// When em is null, the text comes from ErrorHelper.ErrorMessage for that code. For
        /// example, new Response(code) gets the helper's text, while new Response(code, "x") keeps
        /// "x".
        /// </summary>
        public Response(ErrorCode ec, string em = null)
        {
            ErrorCode = ec;
            ErrorMessage = em ?? ErrorHelper.ErrorMessage(ec);
        }
        /// <summary>
        /// Copies only the two status fields, not Encrypted. One reply's error can thus be
        /// forwarded as another reply type, with its payload left unset.
        /// </summary>
        public Response(Response r)
        {
            ErrorCode = r.ErrorCode;
            ErrorMessage = r.ErrorMessage;
        }
        /// <summary>
        /// Takes both code and message from the DataError, so the caught error's own text is
        /// reported rather than the default text for the code.
        /// </summary>
        public Response(DataError ex)
        {
            ErrorCode = ex.Code;
            ErrorMessage = ex.Message;
        }


        /// <summary>
        /// Starts as Ok, so a reply made with the parameterless constructor, or deserialized
        /// without an ErrorCode field, reads as success. Like Command, it is written as the member
        /// name.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ErrorCode ErrorCode { get; set; } = ErrorCode.Ok;
        public string ErrorMessage { get; set; }
        public byte[] Encrypted { get; set; }
    }

    /// <summary>
    /// Per-item outcome used inside DoOperations results. Built from a CryptographyErrorInternal,
    /// it copies the numeric result and the message. Otherwise CryptResult stays 0 and CryptMessage
    /// null.
    /// </summary>
    internal class CryptOperResult
    {
        public CryptOperResult() { }
        public CryptOperResult(CryptographyErrorInternal ex)
        {
            CryptResult = ex.CryptResult;
            CryptMessage = ex.Message;
        }

        public int CryptResult { get; set; } = 0;
        public string? CryptMessage { get; set; }
    }
    #endregion

    #region RequestServerState
    /// <summary>
    /// Carries nothing beyond the command; the matching reply adds a Timestamp.
    /// </summary>
    internal class RequestServerState : Request
    {
        internal RequestServerState()
        {
            Command = Commands.ServerState;
        }
    }

    internal class ResponseServerState : Response
    {
        public ResponseServerState() : base() { }
        public ResponseServerState(ErrorCode ec) : base(ec, null) { }
        /// <summary>
        /// Unlike the sibling reply types, this two-argument constructor has no default for em. A
        /// one-argument call can only reach the ErrorCode overload above.
        /// </summary>
        public ResponseServerState(ErrorCode ec, string em) : base(ec, em) { }
        public ResponseServerState(Response r) : base(r) { }
        public ResponseServerState(DataError ex) : base(ex) { }

        public DateTime Timestamp { get; set; }
    }
    #endregion RequestServerState

    #region RequestGetEncryptCert
    internal class RequestGetEncryptCert : Request
    {
        internal RequestGetEncryptCert()
        {
            Command = Commands.GetEncryptCert;
        }
    }

    internal class ResponseGetEncryptCert : Response
    {
        public ResponseGetEncryptCert() : base() { }
        /// <summary>
        /// Both this overload and the next accept a single ErrorCode. C# prefers the candidate
        /// without an omitted optional parameter, so a one-argument call lands here, and the next
        /// is chosen only when a message is passed. The same pairing repeats in the reply types
        /// below.
        /// </summary>
        public ResponseGetEncryptCert(ErrorCode ec) : base(ec, null) { }
        public ResponseGetEncryptCert(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseGetEncryptCert(Response r) : base(r) { }
        public ResponseGetEncryptCert(DataError ex) : base(ex) { }

        /// <summary>
        /// Certificate bytes returned by the service, serialized as Base64 like the other byte
        /// arrays.
        /// </summary>
        public byte[] Data { get; set; }
    }
    #endregion RequestGetEncryptCert

    #region RequestGenerateKeys
    /// <summary>
    /// Start message for key generation. Request1 describes the first key and certificate request,
    /// and Request2 an optional second. ParamsId has a default, while ParamsId1 and ParamsId2 stay
    /// null unless set.
    /// </summary>
    internal class RequestGenerateKeys : Request
    {
        public UaRequestInfo Request1 { get; set; }
        public UaRequestInfo? Request2 { get; set; }
        public TenSigningScheme ParamsId { get; set; } = TenSigningScheme.enDSTU4145_PB9;
        public TenSigningScheme? ParamsId1 { get; set; }
        public TenSigningScheme? ParamsId2 { get; set; }
        public string? Password { get; set; }

        public RequestGenerateKeys()
        {
            Command = Commands.GenerateKeys;
        }
        /// <summary>
        /// Chains to the parameterless constructor first, which is what sets Command; without that,
        /// the request would carry the enum's default value. The copy then takes every caller value
        /// as-is, including a null Password or Request2. The UaRequestInfo objects are shared by
        /// reference, not cloned.
        /// </summary>
        public RequestGenerateKeys(CryptoGenerateKeysRequest request) : this()
        {
            Request1 = request.Request1;
            Request2 = request.Request2;
            ParamsId = request.ParamsId;
            ParamsId1 = request.ParamsId1;
            ParamsId2 = request.ParamsId2;
            Password = request.Password;
        }
    }

    internal class ResponseGenerateKeys : Response
    {
        public ResponseGenerateKeys() : base() { }
        public ResponseGenerateKeys(ErrorCode ec) : base(ec, null) { }
        public ResponseGenerateKeys(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseGenerateKeys(Response r) : base(r) { }
        public ResponseGenerateKeys(DataError ex) : base(ex) { }

        /// <summary>
        /// Identifier of the started generation; RequestGenerateKeysResult carries a field of the
        /// same name and type.
        /// </summary>
        public long RequestId { get; set; }
    }
    #endregion RequestGenerateKeys

    #region RequestGenerateKeysResult
    internal class RequestGenerateKeysResult : Request
    {
        /// <summary>
        /// Set by the caller after construction; the constructor only fixes the command.
        /// </summary>
        public long RequestId { get; set; }

        internal RequestGenerateKeysResult()
        {
            Command = Commands.GenerateKeysResult;
        }
    }

    internal class ResponseGenerateKeysResult : Response
    {
        public ResponseGenerateKeysResult() : base() { }
        public ResponseGenerateKeysResult(ErrorCode ec) : base(ec, null) { }
        public ResponseGenerateKeysResult(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseGenerateKeysResult(Response r) : base(r) { }
        public ResponseGenerateKeysResult(DataError ex) : base(ex) { }

        /// <summary>
        /// The second-key fields are nullable, matching the optional Request2 of the start message.
        /// </summary>
        public string KeyName { get; set; }
        public string Request1P10 { get; set; }
        public string? Request2P10 { get; set; }
        public string SubjectKeyIdentifier1 { get; set; }
        public string? SubjectKeyIdentifier2 { get; set; }

        /// <summary>
        /// Builds a new public CryptoGenerateKeysResult on each call by copying the five fields.
        /// ErrorCode and ErrorMessage are not carried over, so a failed reply yields a result whose
        /// fields may simply be null.
        /// </summary>
        public CryptoGenerateKeysResult GetResult() => new CryptoGenerateKeysResult()
        {
            KeyName = KeyName,
            Request1P10 = Request1P10,
            Request2P10 = Request2P10,
            SubjectKeyIdentifier1 = SubjectKeyIdentifier1,
            SubjectKeyIdentifier2 = SubjectKeyIdentifier2
        };
    }
    #endregion RequestGenerateKeysResult

    #region RequestChangeKeysPassword
    /// <summary>
    /// Selects the key by KeyName, optionally narrowed by SubjectKeyIdentifier. Both the current
    /// and the new password travel in this one message.
    /// </summary>
    internal class RequestChangeKeysPassword : Request
    {
        public string KeyName { get; set; }
        public string? SubjectKeyIdentifier { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }

        internal RequestChangeKeysPassword()
        {
            Command = Commands.ChangeKeysPassword;
        }
    }
    internal class ResponseChangeKeysPassword : Response
    {
        public ResponseChangeKeysPassword() : base() { }
        public ResponseChangeKeysPassword(ErrorCode ec) : base(ec, null) { }
        public ResponseChangeKeysPassword(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseChangeKeysPassword(Response r) : base(r) { }
        public ResponseChangeKeysPassword(DataError ex) : base(ex) { }

        /// <summary>
        /// Starts at 0, the same value the implicit default gives RequestId in
        /// ResponseGenerateKeys.
        /// </summary>
        public long RequestId { get; set; } = 0;
    }
    #endregion RequestGenerateKeys

    #region RequestChangeKeysPasswordResult
    /// <summary>
    /// Follow-up for a password change, identified by RequestId. Its reply type adds no fields, so
    /// the outcome is read from ErrorCode alone.
    /// </summary>
    internal class RequestChangeKeysPasswordResult : Request
    {
        public long RequestId { get; set; }

        internal RequestChangeKeysPasswordResult()
        {
            Command = Commands.ChangeKeysPasswordResult;
        }
    }

    internal class ResponseChangeKeysPasswordResult : Response
    {
        public ResponseChangeKeysPasswordResult() : base() { }
        public ResponseChangeKeysPasswordResult(ErrorCode ec) : base(ec, null) { }
        public ResponseChangeKeysPasswordResult(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseChangeKeysPasswordResult(Response r) : base(r) { }
        public ResponseChangeKeysPasswordResult(DataError ex) : base(ex) { }
    }

    #endregion RequestChangeKeysPasswordResult

    #region GetKeysParameters
    /// <summary>
    /// Both selectors are nullable. IncludeCertificates is a plain flag whose counterpart in the
    /// reply is KeyParameters.Cert.
    /// </summary>
    internal class RequestGetKeysParameters : Request
    {
        public string? KeyName { get; set; }
        public string? SubjectKeyIdentifier { get; set; }
        public bool IncludeCertificates { get; set; }
        internal RequestGetKeysParameters()
        {
            Command = Commands.GetKeysParameters;
        }
    }

    internal class ResponseGetKeysParameters : Response
    {
        public ResponseGetKeysParameters() : base() { }
        public ResponseGetKeysParameters(ErrorCode ec) : base(ec, null) { }
        public ResponseGetKeysParameters(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseGetKeysParameters(Response r) : base(r) { }
        public ResponseGetKeysParameters(DataError ex) : base(ex) { }
        public string KeyName { get; set; }
        /// <summary>
        /// One entry per key, each with independent ForSign and ForCrypt flags, so a key can be
        /// marked for either use, both, or neither.
        /// </summary>
        public KeyParameters[] Keys { get; set; }
    }
    internal class KeyParameters
    {
        public string? SubjectKeyIdentifier { get; set; }
        public bool ForSign { get; set; }
        public bool ForCrypt { get; set; }
        /// <summary>
        /// The certificate comes as a nullable string here, unlike the byte arrays used for
        /// certificates in the other messages.
        /// </summary>
        public string? Cert { get; set; }
    }
    #endregion GetKeysParameters

    #region DoOperations
    /// <summary>
    /// Groups signature work and remote-request work in separate maps keyed by string. Each value
    /// is an Oper whose single password covers all of its int-keyed items. Both maps are nullable,
    /// so a request may carry only one kind.
    /// </summary>
    internal class RequestDoOperations : Request
    {
        public Dictionary<string, OperSetSignature>? SetSignatures { get; set; }
        public Dictionary<string, OperRemoteRequest>? RemoteRequests { get; set; }

        /// <summary>
        /// Якщо заданий, перед підписом буде сформовано описання із атрибутами <br />
        /// Ініціатор
        /// </summary>
        public string? DescriptionOriginator { get; set; }
        /// <summary>
        /// Якщо заданий, перед підписом буде сформовано описання із атрибутами <br />
        /// Операція
        /// </summary>
        public string? DescriptionOperation { get; set; }
        /// <summary>
        /// Якщо заданий, перед підписом буде сформовано описання із атрибутами <br />
        /// Документ
        /// </summary>
        /// <remarks>без документа</remarks>
        public string[]? DescriptionDocuments { get; set; }

        internal RequestDoOperations()
        {
            Command = Commands.DoOperations;
        }
    }

    internal class ResponseDoOperations : Response
    {
        public ResponseDoOperations() : base() { }
        public ResponseDoOperations(ErrorCode ec) : base(ec, null) { }
        public ResponseDoOperations(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseDoOperations(Response r) : base(r) { }
        public ResponseDoOperations(DataError ex) : base(ex) { }

        public long RequestId { get; set; } = 0;
    }

    /// <summary>
    /// Shared base, so both operation kinds carry exactly one Password for their whole item
    /// dictionary.
    /// </summary>
    internal abstract class Oper
    {
        /// <summary>
        /// Пароль ключа
        /// </summary>
        /// <remarks>Пароль буде перевірений та використаний для всіх запитів що підписуються</remarks>
        public string Password { get; set; }
    }

    internal class OperSetSignature : Oper
    {
        /// <summary>
        /// Items within one group, keyed by int; OperSetSignatureResult.SignData uses the same key
        /// type for per-item results.
        /// </summary>
        public Dictionary<int, OperSetSignatureData>? SetSignaturesData { get; set; }
    }

    internal class OperSetSignatureData
    {
        /// <summary>
        /// GOST34311GetHash(data)[,BASE64]
        /// </summary>
        public byte[]? Hash { get; set; }
        /// <summary>
        /// Each flag is false unless set, and they belong to a single item, so items in one group
        /// can ask for different combinations.
        /// </summary>
        public bool SetContentTimestamp { get; set; }
        public bool SetSignatureTimestamp { get; set; }
        public bool SetSignatureOcsp { get; set; }
        public bool SetIssuerCertificate { get; set; }
        public bool SetIssuerCertificateOcsp { get; set; }
        public bool SetCzoCertificate { get; set; }
    }

    internal class OperRemoteRequest : Oper
    {
        public Dictionary<int, OperRemoteRequestData>? RemoteRequestData { get; set; }
    }

    /// <summary>
    /// Nullable payload for one remote-request item, sent as Base64.
    /// </summary>
    internal class OperRemoteRequestData
    {
        public byte[]? Data { get; set; }
    }
    #endregion DoOperations

    #region RequestDoOperationsAnswer
    /// <summary>
    /// Follow-up for DoOperations, identified by RequestId, with the command fixed to
    /// DoOperationsResult.
    /// </summary>
    internal class RequestDoOperationsResult : Request
    {
        public long RequestId { get; set; }
        /// <summary>
        /// Ідентифікатори ключів, які були використані підписання (з власним паролем) <br />
        /// Для запитів з іншим паролем буде null
        /// </summary>
        public string[]? SubjectKeyIds { get; set; }

        internal RequestDoOperationsResult()
        {
            Command = Commands.DoOperationsResult;
        }
    }

    internal class ResponseDoOperationsResult : Response
    {
        public ResponseDoOperationsResult() : base() { }
        public ResponseDoOperationsResult(ErrorCode ec) : base(ec, null) { }
        public ResponseDoOperationsResult(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseDoOperationsResult(Response r) : base(r) { }
        public ResponseDoOperationsResult(DataError ex) : base(ex) { }

        /// <summary>
        /// Result maps keyed by string like the request's group maps; RemoteRequest holds
        /// remote-request results and SetSignatures holds signature results.
        /// </summary>
        public Dictionary<string, OperSetSignatureResult> SetSignatures { get; set; }
        public Dictionary<string, OperRemoteRequestResult> RemoteRequest { get; set; }
    }

    /// <summary>
    /// Group-level result. The ErrorCode and ErrorMessage inherited from Response let a whole group
    /// fail, while SignData holds the per-item outcomes.
    /// </summary>
    internal class OperSetSignatureResult : Response
    {
        public OperSetSignatureResult() : base() { }
        public OperSetSignatureResult(ErrorCode ec) : base(ec, null) { }
        public OperSetSignatureResult(ErrorCode ec, string em = null) : base(ec, em) { }
        public OperSetSignatureResult(Response r) : base(r) { }
        public OperSetSignatureResult(DataError ex) : base(ex) { }

        public Dictionary<int, OperSetSignatureResultData>? SignData { get; set; }
    }

    /// <summary>
    /// Item-level result. CryptResult and CryptMessage from CryptOperResult describe this one
    /// signature, next to the signature bytes.
    /// </summary>
    internal class OperSetSignatureResultData : CryptOperResult
    {
        public OperSetSignatureResultData() : base() { }
        public OperSetSignatureResultData(CryptographyErrorInternal ex) : base(ex) { }

        /// <summary>
        /// Import - Цифровий підпис (ДСТУ 4145-2002) (64 байт, big-endian)<br />
        /// Not Import - Base64(Цифровий підпис (ДСТУ 4145-2002) (64 байт, big-endian))
        /// </summary>
        public byte[]? Signature { get; set; }
    }

    /// <summary>
    /// Same two-level layout as OperSetSignatureResult: group status from Response, per-item
    /// outcomes in RemoteRequestData.
    /// </summary>
    internal class OperRemoteRequestResult : Response
    {
        public OperRemoteRequestResult() : base() { }
        public OperRemoteRequestResult(ErrorCode ec) : base(ec, null) { }
        public OperRemoteRequestResult(ErrorCode ec, string em = null) : base(ec, em) { }
        public OperRemoteRequestResult(Response r) : base(r) { }
        public OperRemoteRequestResult(DataError ex) : base(ex) { }

        public Dictionary<int, OperRemoteRequestResultData>? RemoteRequestData { get; set; }
    }

    /// <summary>
    /// Per-item outcome for a remote request, pairing the CryptOperResult status with the response
    /// bytes.
    /// </summary>
    internal class OperRemoteRequestResultData : CryptOperResult
    {
        public OperRemoteRequestResultData() : base() { }
        public OperRemoteRequestResultData(CryptographyErrorInternal ex) : base(ex) { }

        /// <summary>
        /// Import - none <br />
        /// Not Import - Base64(Цифровий підпис (ДСТУ 4145-2002) (64 байт, big-endian))
        /// </summary>
        public byte[]? RemoteRequestResponse { get; set; }
    }
    #endregion RequestDoOperationsResult

    #region GetOperationsForConfirmation
    /// <summary>
    /// Asks for pending operations. The reply maps each long RequestId to an
    /// OperationForConfirmation.
    /// </summary>
    internal class RequestGetOperationsForConfirmation : Request
    {
        /// <summary>
        /// Імена ключів користувача <br />
        /// порожній список - усі ключі для користувача, потребуючі підтвердження <br />
        /// неіснуюче ім'я ключа буде проігнороване <br />
        /// імена з пробілами заборонені
        /// </summary>
        public string[]? KeyNames { get; set; }

        internal RequestGetOperationsForConfirmation()
        {
            Command = Commands.GetOperationsForConfirmation;
        }
    }

    internal class ResponseGetOperationsForConfirmation : Response
    {
        public ResponseGetOperationsForConfirmation() : base() { }
        public ResponseGetOperationsForConfirmation(ErrorCode ec) : base(ec, null) { }
        public ResponseGetOperationsForConfirmation(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseGetOperationsForConfirmation(Response r) : base(r) { }
        public ResponseGetOperationsForConfirmation(DataError ex) : base(ex) { }

        /// <summary>
        /// RequestId, OperationForConfirmation
        /// </summary>
        public Dictionary<long, OperationForConfirmation>? Operations { get; set; }
    }

    /// <summary>
    /// Carries the same three description fields that RequestDoOperations sends, plus the key names
    /// involved in the pending request.
    /// </summary>
    internal class OperationForConfirmation
    {
        public string[]? KeyNames { get; set; }

        /// <summary>
        /// Опис запиту <br />
        /// Ініціатор
        /// </summary>
        public string? DescriptionOriginator { get; set; }
        /// <summary>
        /// Опис запиту <br />
        /// Операція
        /// </summary>
        public string? DescriptionOperation { get; set; }
        /// <summary>
        /// Опис запиту <br />
        /// Документ(и)
        /// </summary>
        /// <remarks>без документа</remarks>
        public string[]? DescriptionDocuments { get; set; }
    }
    #endregion GetOperationsForConfirmation

    #region ConfirmOperations
    /// <summary>
    /// Confirms or rejects pending operations, which are referred to by the long RequestIds that
    /// ResponseGetOperationsForConfirmation uses as keys. ConfirmedKeys maps a key name to its
    /// password.
    /// </summary>
    internal class RequestConfirmOperations : Request
    {
        /// <summary>
        /// Імена ключів для підтвердження <br />
        /// порожній список - усі ключі для користувача, неічубачі у ConfirmedKeys <br />
        /// неіснуюче ім'я ключа буде проігнороване <br />
        /// імена з пробілами заборонені
        /// </summary>
        public string[]? KeyNames { get; set; }

        /// <summary>
        /// Ключ користувача і його пароль для підпису підтвердження запитів <br />
        /// вказані ключі можуть бути по одному для групи запитів користувача з різними SubjectKeyIdentifier <br />
        /// зазначені ключі повинні бути у KeyNames
        /// </summary>
        public Dictionary<string, string>? ConfirmedKeys { get; set; }

        /// <summary>
        /// Відповідно до KeyNames або ConfirmedKeys <br />
        /// усі запити авторизовано <br />
        /// неіснуюче ім'я ключа буде проігнороване <br />
        /// запит, який вже було перенесено в історію, буде проігноровано
        /// </summary>
        public long[]? Confirmed { get; set; }

        /// <summary>
        /// Усі запити авторизовано <br />
        /// неіснуюче ім'я ключа буде проігнороване <br />
        /// запит, який вже було перенесено в історію, буде проігноровано
        /// </summary>
        public long[]? Rejected { get; set; }

        internal RequestConfirmOperations()
        {
            Command = Commands.ConfirmOperations;
        }
    }

    /// <summary>
    /// Status-only reply; the outcome is read from ErrorCode and ErrorMessage.
    /// </summary>
    internal class ResponseConfirmOperations : Response
    {
        public ResponseConfirmOperations() : base() { }
        public ResponseConfirmOperations(ErrorCode ec) : base(ec, null) { }
        public ResponseConfirmOperations(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseConfirmOperations(Response r) : base(r) { }
        public ResponseConfirmOperations(DataError ex) : base(ex) { }
    }
    #endregion ConfirmOperations
    

    #region ConfirmByQrCode
    /// <summary>
    /// All four fields are nullable strings set after construction, and the command is fixed to
    /// ConfirmByQrCode.
    /// </summary>
    internal class RequestConfirmByQrCode : Request
    {
        public string? ClientId { get; set; }
        public string? OperationId { get; set; }
        public string? KeyName { get; set; }
        public string? Password { get; set; }

        internal RequestConfirmByQrCode()
        {
            Command = Commands.ConfirmByQrCode;
        }
    }

    /// <summary>
    /// Status-only reply, like ResponseConfirmOperations.
    /// </summary>
    internal class ResponseConfirmByQrCode : Response
    {
        public ResponseConfirmByQrCode() : base() { }
        public ResponseConfirmByQrCode(ErrorCode ec) : base(ec, null) { }
        public ResponseConfirmByQrCode(ErrorCode ec, string em = null) : base(ec, em) { }
        public ResponseConfirmByQrCode(Response r) : base(r) { }
        public ResponseConfirmByQrCode(DataError ex) : base(ex) { }
    }
    #endregion ConfirmByQrCode
}

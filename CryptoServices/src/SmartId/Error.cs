/*
 * Exception types that carry either a service ErrorCode or a numeric crypto library result.
 * DataError stores the ErrorCode and by default takes its message from ErrorCode.ErrorMessage.
 * CryptographyErrorInternal builds on DataErrorInternal and adds the raw result, from which a
 * PKCS#11 code is derived when a marker bit is set.
 */
namespace CryptoServices.SmartId
{
    using System;
    /// <summary>
    /// Помилка обробки запиту
    /// </summary>
    [Serializable]
    class DataError : Exception
    {
        /// <summary>
        /// Код помилки 
        /// </summary>
        public ErrorCode Code { get; }
        /// <summary>
        /// ErrorMessage returns null for codes it does not list, and in that case the base
        /// Exception supplies its own default message.
        /// </summary>
        public DataError(ErrorCode code) : base(code.ErrorMessage())
        {
            Code = code;
        }
        public DataError(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }
        public DataError(ErrorCode code, string message, Exception innerException) : base(message, innerException)
        {
            Code = code;
        }
        protected DataError(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }

    /// <summary>
    /// Внутрішня помилка обробки запиту
    /// </summary>
    [Serializable]
    class DataErrorInternal : Exception
    {
        public DataErrorInternal(string message) : base(message)
        {
        }
        public DataErrorInternal(string message, Exception innerException) : base(message, innerException)
        {
        }
        protected DataErrorInternal(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }

    /// <summary>
    /// Внутрішня помилка криптографічних функцій
    /// </summary>
    [Serializable]
    class CryptographyErrorInternal : DataErrorInternal
    {
        /// <summary>
        /// Код помилки криптографічних функцій
        /// </summary>
        public int CryptResult { get; }

        /// <summary>
        /// Код помилки PKCS#11
        /// </summary>
        public int P11Result { 
            get
            {
                // The value is computed from CryptResult on every read and is not stored.
                return GetP11Result(CryptResult);
            }
        }

        public CryptographyErrorInternal(int result, string message) : base(message)
        {
            CryptResult = result;
        }
        public CryptographyErrorInternal(int result, string message, Exception innerException) : base(message, innerException)
        {
            CryptResult = result;
        }
        protected CryptographyErrorInternal(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }

        /// <summary>
        /// Отримати код помилки PKCS#11
        /// </summary>
        public static int GetP11Result(int code) 
        {
            // Bit 0x10000 marks a result that carries a PKCS#11 code in its other bits. For
            // example, 0x10005 gives 5, while 0x00005 gives 0 because the bit is clear.
            if ((code & 0x10000) != 0)
            {
                return code & ~0x10000;
            }
            return 0;
        }
    }
}

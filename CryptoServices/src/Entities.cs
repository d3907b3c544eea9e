/*
 * Defines the result and data types that the crypto services pass around. Each result type derives
 * from CryptoResult, which carries a CPReturnCodes code and a message, and adds its own payload
 * such as signed data, certificates or OCSP details. CryptoCmpServer describes one CMP endpoint
 * read from config, and CryptoCacheItem pairs a value with an absolute expiry.
 */
using System;
using System.Collections.Generic;
using CSPLibNET;
using CryptoServices.SmartId;

namespace CryptoServices
{

	public class CryptoResult
	{
		public CPReturnCodes Code { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Only USC_OK counts as success; DownloadCert checks this before parsing a response.
		/// </summary>
		public bool IsSuccess => Code == CPReturnCodes.USC_OK;

		public CryptoResult()
		{

		}

		public CryptoResult(CPReturnCodes code, string message)
		{
			Code = code;
			Message = message;
		}

		/// <summary>
		/// Copies only code and message, so a failure from one operation can be returned as another
		/// result type.
		/// </summary>
		public CryptoResult(CryptoResult result)
		{
			Code = result.Code;
			Message = result.Message;
		}
	}

	/// <summary>
	/// Generic result carrying a typed Data payload alongside the code and message.
	/// </summary>
	public class CryptoExtResult<T> : CryptoResult
	{
		public T Data { get; set; }

		public CryptoExtResult()
		{

		}
	}


	public class CryptoRemoteResult : CryptoResult
	{
		public byte[] Data { get; set; }

		public CryptoRemoteResult()
		{

		}

		/// <summary>
		/// The code and the default message both come from the ErrorCode conversions; a non-null
		/// message overrides the default text.
		/// </summary>
		public CryptoRemoteResult(ErrorCode error, string message = null)
		{
			Code = error.CPReturnCode();
			Message = message ?? error.ErrorMessage();
		}

		public CryptoRemoteResult(CPReturnCodes code, string message)
		{
			Code = code;
			Message = message;
		}

		public CryptoRemoteResult(CryptoResult result)
		{
			Code = result.Code;
			Message = result.Message;
		}
	}

	public class CryptoRemoteSignaturesResult : CryptoResult
	{
		public List<byte[]> Signatures { get; set; }

		public CryptoRemoteSignaturesResult()
		{

		}

		public CryptoRemoteSignaturesResult(ErrorCode error, string message = null)
		{
			Code = error.CPReturnCode();
			Message = message ?? error.ErrorMessage();
		}

		public CryptoRemoteSignaturesResult(CPReturnCodes code, string message)
		{
			Code = code;
			Message = message;
		}

		public CryptoRemoteSignaturesResult(CryptoResult result)
		{
			Code = result.Code;
			Message = result.Message;
		}
	}

	public class CryptoSignResult : CryptoResult
	{
		public byte[] Data { get; set; }

		public UACertificateInfo Info { get; set; }

		public UATSInfo SignTSInfo { get; set; }

		public CryptoSignResult()
		{

		}
	}

	public class CryptoSignsResult : CryptoResult
	{
		public UACertificateInfo Info { get; set; }

		public List<byte[]> Data { get; set; }


		public CryptoSignsResult()
		{
		}
	}

	public class CryptoEncryptResult : CryptoResult
	{
		public byte[] Data { get; set; }

		public CryptoEncryptResult()
		{

		}

	}

	public class CryptoDecryptResult : CryptoResult
	{
		public byte[] Data { get; set; }
		public byte[] CryptCert { get; set; }

		public CryptoDecryptResult()
		{
		}
	}

	public class CryptoP7SResult : CryptoResult
	{
		public byte[] Origin { get; set; }
		/// <summary>
		/// Initialised empty, so it is never null on a new instance.
		/// </summary>
		public List<byte[]> P7SList { get; set; } = new List<byte[]>();

		public CryptoP7SResult()
		{
		}
	}

	public class CryptoExternalSignResult : CryptoResult
	{
		public byte[] Cert { get; set; }
		public UACertificateInfo Info { get; set; }

		public UATSInfo ContentTimestamp { get; set; }
		public UATSInfo SignerTimestamp { get; set; }

		public UAOCSPCertInfo SignerOCSP { get; set; }

		public CryptoExternalSignResult()
		{
		}

		public CryptoExternalSignResult(CryptoResult result)
		{
			Code = result.Code;
			Message = result.Message;
		}

	}

	public class CryptoSecretKey
	{
		public string Id { get; set; }
		public byte[] Key { get; set; }
		public byte[] Cert { get; set; }

		public string Password { get; set; }

		public UACertificateInfo Info { get; set; }
	}

	public class CryptoOpenKeyResult : CryptoResult
	{
		public List<CryptoSecretKey> Keys { get; set; }

		public CryptoOpenKeyResult()
		{

		}
	}

	public class CryptoGetCertInfoResult : CryptoResult
	{
		public UACertificateInfo Info { get; set; }

		public CryptoGetCertInfoResult()
		{

		}

		public CryptoGetCertInfoResult(CPReturnCodes code, string message)
		{
			Code = code;
			Message = message;
		}
	}

	public class CryptoGetCertRequestResult : CryptoResult
	{
		public UARequestInfo RequestInfo { get; set; }

		public CryptoGetCertRequestResult()
		{
		}
	}

	public class CryptoCenterRequestResult : CryptoResult
	{
		/// <summary>
		/// Raw reply from a center request; DownloadCert hands it to ParseCMPResponse only when
		/// IsSuccess is true.
		/// </summary>
		public byte[] Response { get; set; }

		public CryptoCenterRequestResult()
		{

		}
	}

	public class OcspCertInfo
	{
		public OcspCertStatus Status { get; set; }

		public DateTime? RevokationDate { get; set; }

		/// <summary>
		/// 0 - unspecified, 
		/// 1 keyCompromise, 
		/// 2 caCompromise, 
		/// 3 affiliationChanged, 
		/// 4 superseded, 
		/// 5 cessationOfOperation, 
		/// 6 certificateHold
		/// </summary>
		public int CrlReason { get; set; }

		public string HostName { get; set; }

		public string HostUrl { get; set; }
		public bool DisableOCSP { get; set; }

		public int ErrorCode { get; set; }
	}

	public class CryptoGetOcspResult : CryptoResult
	{
		public UACertificateInfo CertInfo { get; set; }

		public byte[] OcspResponse { get; set; }
		public byte[] IssuerCert { get; set; }
		public byte[] IssuerOcspResponse { get; set; }
		public byte[] RootCert { get; set; }

		public string Title { get; set; }

		/// <summary>
		/// Created together with the result, so Info is non-null on a new instance.
		/// </summary>
		public OcspCertInfo Info { get; set; } = new OcspCertInfo();

		public CryptoGetOcspResult()
		{

		}
	}

	public class CryptoGetSignTSResult : CryptoResult
	{
		public byte[] SignTSResponse { get; set; }

		public UATSInfo SignTSInfo { get; set; }

		public CryptoGetSignTSResult()
		{

		}
	}

	public class CryptoCmpServer
	{
		public string Name { get; set; }

		public string Host { get; set; }

		/// <summary>
		/// Returns Name, so the server shows by its name wherever it is turned into text; a server
		/// without a name attribute gives null.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

	}

	public class CryptoCacheItem<T>
	{
		public T Value { get; }
		/// <summary>
		/// Absolute expiry as UTC ticks, fixed once at construction.
		/// </summary>
		public long ExpirationTicks { get; }

		/// <summary>
		/// The ttl is added to the current UTC time here, not when IsExpired is called.
		/// </summary>
		public CryptoCacheItem(T value, TimeSpan ttl)
		{
			Value = value;
			ExpirationTicks = DateTime.UtcNow.Add(ttl).Ticks;
		}

		/// <summary>
		/// The comparison is strictly greater. An item created at tick T with a ttl of 10 seconds
		/// (100,000,000 ticks) is still live at T + 100,000,000 and expired one tick later. A
		/// negative ttl expires the item at once.
		/// </summary>
		public bool IsExpired() => DateTime.UtcNow.Ticks > ExpirationTicks;
	}
}

/*
 * Holds a message header as a string-keyed dictionary of text fields and converts it to and from a
 * binary block. Callers set and read fields through the HeaderKeys enum, which GetHeaderKeyName
 * maps to text names by position in _KeyNames, so the enum and the array must stay in step.
 * GetBlock writes the signature, a zero byte, a four-byte length and windows-1251 key=value lines.
 * ParseBlock checks that prefix, rebuilds the dictionary from the lines and returns the bytes that
 * follow the header. Typed properties read and write the document type, subsystem type and version
 * fields as text.
 */
using System;
using System.Collections.Generic;
using System.Text;



namespace CrsWeb.Services.CRS.SOAP
{
	[Serializable]
	public class MailHeader : Dictionary<string, string>
	{
		#region константы

		/// <summary>
		/// Сигнатура блока заголовка письма на сервере
		/// </summary>
		private const string _Signature = "TRANSPORTABLE";
		/// <summary>
		/// Names are indexed by HeaderKeys value: position 24 holds "KVT_DOC_TYPE", matching
		/// HeaderKeys.KVT_DOC_TYPE = 24. A new key must be appended here, with the declared size
		/// raised, and added to the enum at the same position.
		/// </summary>
		private static string[] _KeyNames = new string[80]{"FILENAME", "EDRPOU", "DEPT", "SND_EDRPOU", "SND_DEPT", "SND_NAME", "SND_EMAIL", "RCV_EDRPOU", "RCV_DEPT", "RCV_NAME", "RCV_EMAIL", "PRG_TYPE", "PRG_VER", "SND_DATE", "ENCODING", "RESULT", "RESCODE", "CNCODE", "KVTNUM", "STTYPE", "BYSO", "FINKVT", "REQTYPE", "CRC", "KVT_DOC_TYPE", "SEDADDR", "RCT_EMAIL", "RESADD", "CERTYPE", "GATEFILENAME", "MPHONE", "POSTING_TYPE", "SND_DEPTPDR", "SND_DEPTPDRNAME", "SND_DEPTRESP", "NMRSGN", "DOC_TYPE", "DOCFLOW", "ADDR_RCV", "ADDR_SND", "REQ_TYPE", "CRC32_SIGN", "CRC32_FILE", "SUBJECT", "REGNUM", "SDO_EDRPOU", "RDTYPE", "DOCRNN", "DPA_SND_DATE", "DPA_DOCRNN", "DOCVER", "ROUTE_STAGE", "DOCRDT", "GOVFILENAME", "CHECKCONTR", "UNPROC", "ORIGFILENAME", "PORTAL", "CHARCODE", "EXPRESS_NOTIF", "CONTACT_EMAIL", "DOC_DATE", "DOC_NAME", "DOC_NUMBER", "DOC_EDRPOU", "DOC_DEPT", "KVTTYPE", "GLOBALTMPLID", "TEMPLATE", "TMPLGB_ACCESS", "TMPLNAME", "TMPLSDOCTYPE", "TMPLMODDATE", "TMPLOWNEREDRPOU", "TMPLARCH", "TMPLCOMPANYNAME", "DBID", "VER_DATA", "ROUTEPOSITION", "SND_MAIN"};
		#endregion

		#region перечисления

		/// <summary>
		/// Типы подсистем ИОК
		/// </summary>
		public enum StType : int
        {
            Undef = 0,
            GNAU = 1,
            PFU = 2,
            STAT = 3,
            FSS = 4,
            EDR = 5,
            DSZU = 6,
            FSN = 7,
            NBU = 8,
            DKSU = 9,
            DSZPD = 10,
            FDMU = 11,
            DKFMU = 12,
            DMSU = 13,
            /// <summary>
            /// Values jump from 13 to 100 and 150. Headers store the number and the getter parses
            /// it back, so existing numbers must not change.
            /// </summary>
            ODB = 100,
            Web = 101,
            DclCrt = 102,
            EGover = 150
		}
		/// <summary>
		/// Типы внутренних сообщений для вызова обработчиков
		/// </summary>
        public enum KvtDocType : int
        {
            Undef = 0,
            DogKvt  = 1,
            NalNaklKvt = 0x0100,
            CorpDocKvt = 0x0101,
            PdrDocKvt = 0x0102,
            RtfKvt = 0x0200,
            PrnQryAnswer = 0x0220,
            PartnerQryAnswer = 0x0230,
            NalNakl = 0x0300,
            RTFDoc = 0x0301,
            ReSentNalNakl = 0x0302,
            ReSentRTFDoc = 0x0304,
            NaklPostamt = 0x0305,
            NaklKvtPostamt = 0x0306,
            NaklKvtUnknown = 0x0307,
            NaklKvtDPAcrossPostamt =0x0308,
            DocFromPdr = 0x0400,
            /// <summary>
            /// Each chained member is one above the one it names: KvtToPdr is 0x0401, then
            /// DocFromMain restarts at 0x0402, and KvtToMain through KvtKvtFromPdr run 0x0403 to
            /// 0x0408. Inserting a member into the chain shifts every later value, and with it the
            /// numbers written to headers.
            /// </summary>
            KvtToPdr = KvtDocType.DocFromPdr + 1,
            DocFromMain = 0x0402,
            KvtToMain = KvtDocType.DocFromMain + 1,
            AdmittedToWorkRtfKvt = KvtDocType.KvtToMain + 1,
            RtfRpl = KvtDocType.AdmittedToWorkRtfKvt + 1,
            File = KvtDocType.RtfRpl + 1,
            KvtToPdrRejected = KvtDocType.File + 1,
            KvtKvtFromPdr = KvtDocType.KvtToPdrRejected + 1,
            MFU426 = 0x0500,
            KVTFDMU = 0x600,
            RawIncoming = 0x0700,
            EDI = 0x0800,
            UnifiedContainer = 0x0900,
            UnifiedContainerNakl = 0x0901,
            SendHrefKvt = 0x0902
        }

        /// <summary>
        /// Ключи
        /// </summary>
        public enum HeaderKeys : int
        {
            /// <summary>
            /// Each value is the index of its name in _KeyNames, from FILENAME = 0 to SND_MAIN =
            /// 79.
            /// </summary>
            FILENAME = 0,
            EDRPOU = 1,
            DEPT = 2,
            SND_EDRPOU = 3,
            SND_DEPT = 4,
            SND_NAME = 5,
            SND_EMAIL = 6,
            RCV_EDRPOU = 7,
            RCV_DEPT = 8,
            RCV_NAME = 9,
            RCV_EMAIL = 10,
            PRG_TYPE = 11,
            PRG_VER = 12,
            SND_DATE = 13,
            ENCODING = 14,
            RESULT = 15,
            RESCODE = 16,
            CNCODE = 17,
            KVTNUM = 18,
            STTYPE = 19,
            BYSO = 20,
            FINKVT = 21,
            REQTYPE = 22,
            CRC = 23,
            KVT_DOC_TYPE = 24,
            SEDADDR = 25,
            RCT_EMAIL = 26,
            RESADD = 27,
            CERTYPE = 28,
            GATEFILENAME = 29,
            MPHONE = 30,
            /// <summary>
            /// Способ отправки сообщения (разные способы – одинаковый результат)
            /// </summary>
            POSTING_TYPE = 31,
            SND_DEPTPDR = 32,
            SND_DEPTPDRNAME = 33,
            SND_DEPTRESP = 34,
            NMRSGN = 35,
            DOC_TYPE = 36,
            DOCFLOW = 37,
            ADDR_RCV = 38,
            ADDR_SND = 39,
            REQ_TYPE = 40,
            CRC32_SIGN = 41,
            CRC32_FILE = 42,
            SUBJECT = 43,
            REGNUM = 44,
            SDO_EDRPOU = 45,
            RDTYPE = 46,
            DOCRNN = 47,
            DPA_SND_DATE = 48,
            DPA_DOCRNN = 49,
            DOCVER = 50,
            ROUTE_STAGE = 51,
            DOCRDT = 52,
            GOVFILENAME = 53,
            CHECKCONTR = 54,
            UNPROC = 55,
            ORIGFILENAME = 56,
            PORTAL = 57,
            CHARCODE = 58,
            EXPRESS_NOTIF = 59,
            CONTACT_EMAIL = 60,
            DOC_DATE = 61,
            DOC_NAME = 62,
            DOC_NUMBER = 63,
            DOC_EDRPOU = 64,
            DOC_DEPT = 65,
            KVTTYPE = 66,
            GLOBALTMPLID = 67,
            TEMPLATE = 68,
            TMPLGB_ACCESS = 69,
            TMPLNAME = 70,
            TMPLSDOCTYPE = 71,
            TMPLMODDATE = 72,
            TMPLOWNEREDRPOU = 73,
            TMPLARCH = 74,
            TMPLCOMPANYNAME = 75,
            DBID = 76,
            VER_DATA = 77,
            ROUTEPOSITION = 78,
            SND_MAIN = 79
        }

		#endregion

        #region конструкторы

        /// <summary>
        /// Создает заголовок
        /// </summary>
        public MailHeader()
        {
            // A new header starts with these three entries, so a header built but not filled still
            // serializes to a non-empty block. ParseBlock clears them before loading.
            string sAsciiVer = "1000000";

            Add(HeaderKeys.PRG_TYPE, "MIVENO");
            Add(HeaderKeys.PRG_VER, sAsciiVer);
            Add(HeaderKeys.CERTYPE, "UA1");
        }
		#endregion конструкторы

		#region свойства

		/// <summary>
		/// A missing KVT_DOC_TYPE yields the text "Undef", which parses back to Undef. The setter
		/// stores the number, e.g. NalNaklKvt becomes "256", and Enum.Parse accepts numeric text,
		/// so the round trip gives NalNaklKvt. Text that is neither a member name nor a number
		/// makes Enum.Parse throw, and the empty catch turns that into Undef; an empty stored value
		/// also gives Undef.
		/// </summary>
		public KvtDocType HdrKvtDocType
		{
			get
			{
                HeaderKeys GetDocType = HeaderKeys.KVT_DOC_TYPE;
                KvtDocType DefValue = KvtDocType.Undef;
				string sValue = GetValue(GetDocType, DefValue.ToString());
				if (!string.IsNullOrEmpty(sValue))
				{
					try
					{
						return (KvtDocType)Enum.Parse(typeof(KvtDocType), sValue);
					}
					catch
					{
					}
				}

                return KvtDocType.Undef;
			}
			set
			{
				Add(HeaderKeys.KVT_DOC_TYPE,((int)value).ToString());
			}
		}

		/// <summary>
		/// Same scheme as HdrKvtDocType on the STTYPE key: setting PFU stores "2", and reading
		/// either "2" or "PFU" gives PFU.
		/// </summary>
		public StType HdrStType
		{
			get
			{
				HeaderKeys GetDocType = HeaderKeys.STTYPE;
				StType DefValue = StType.Undef;
				string sValue = GetValue(GetDocType, DefValue.ToString());
				if (!string.IsNullOrEmpty(sValue))
				{
					try
					{
						return (StType)Enum.Parse(typeof(StType), sValue);
					}
					catch
					{
					}
				}

				return StType.Undef;
			}
			set
			{
				Add(HeaderKeys.STTYPE, ((int)value).ToString());
			}
		}

        /// <summary>
        /// Версия ПО СЭД, с которой работает пользователь. То есть версия документа по которому отправлен податковый запит
        /// </summary>
        public long? SdoDocVer
        {
            // A missing key gives "", which fails TryParse. That case, unparsable text and a
            // stored "0" all return null, while "5" returns 5. There is no setter; the field is
            // written with SetValue(HeaderKeys.VER_DATA, ...).
            get
            {
                HeaderKeys GetDocType = HeaderKeys.VER_DATA;
                string sValue = GetValue(GetDocType);
                if (long.TryParse(sValue,out long Ver) && Ver!=0)
                {
                    return Ver;
                }
                else
                {
                    return null;
                }
              
            }
        }
        #endregion свойства

        #region методы
        /// <summary>
        /// Converts the enum to its integer and indexes _KeyNames with it. A value outside 0–79,
        /// which a cast can produce, throws IndexOutOfRangeException.
        /// </summary>
        public static string GetHeaderKeyName(HeaderKeys key)
        {
            int keyId = Convert.ToInt32(key);
            return _KeyNames[keyId];
        }

        public void Add(HeaderKeys key, int value)
        {
            SafeAdd(key, value.ToString());
        }

        /// <summary>
        /// Unlike Dictionary.Add, these overloads overwrite an existing key instead of throwing, so
        /// adding the same key twice keeps the last value.
        /// </summary>
        public void Add(HeaderKeys key, string value)
        {
            SafeAdd(key, value);
        }

        private void SafeAdd(HeaderKeys key, string value)
        {
            SafeAdd(GetHeaderKeyName(key), value);
        }

        /// <summary>
        /// ParseBlock calls this overload directly with names read from the block, and those names
        /// need not appear in _KeyNames.
        /// </summary>
        private void SafeAdd(string key, string value)
        {
			if (ContainsKey(key))
				this[key] = value;
			else
				base.Add(key,value);
		}

        /// <summary>
        /// Returns defValue only when the key is absent. A key that is present with an empty value
        /// returns the empty string.
        /// </summary>
        public string GetValue(HeaderKeys key, string defValue)
        {
            if (TryGetValue(GetHeaderKeyName(key), out string value))
                return value;
            else
                return defValue;
        }

        public string GetValue(HeaderKeys key)
        {
            return GetValue(key, "");
        }

        public void SetValue(HeaderKeys key, int value)
        {
            SetValue(key, value.ToString());
        }

        /// <summary>
        /// The indexer adds or replaces, so SetValue has the same effect as Add.
        /// </summary>
        public void SetValue(HeaderKeys key, string value)
        {
            this[GetHeaderKeyName(key)] = value;
        }

		/// <summary>
		/// Формирует бинарный буфер заголовка
		/// </summary>
		/// <returns></returns>
		public byte[] GetBlock()
		{
			string strData = "";
			// Lines follow the dictionary's enumeration order, each written as key=value plus CR
			// LF with no escaping. For a field to read back unchanged through ParseBlock, its key
			// and value must not contain '=' or any character below 32.
			foreach (var kvp in this)
			{
				strData += kvp.Key + "=" + kvp.Value + "\r\n";
			}
			byte[] srcData = Encoding.Unicode.GetBytes(strData);

            // Characters that windows-1251 cannot represent are replaced by the encoder's fallback
            // character.
            byte[] data = Encoding.Convert(Encoding.Unicode, Encoding.GetEncoding("windows-1251"), srcData);
            
            srcData = Encoding.Unicode.GetBytes(_Signature);
			byte[] headerSignature =  Encoding.Convert(Encoding.Unicode, Encoding.ASCII, srcData);

			// Holds the byte count of the encoded text as a 4-byte unsigned value in the machine's
			// byte order. ParseBlock reads it back with ToInt32.
			byte[] dataSize = BitConverter.GetBytes((uint)data.Length);

			// For a header holding only the three constructor entries, the text is 17 + 17 + 13 =
			// 47 bytes, so the block is 13 signature bytes + 1 zero + 4 length bytes + 47 = 65
			// bytes.
			byte[] retData = new byte[headerSignature.Length + 1 + dataSize.Length + data.Length];
			int idx = 0;
			headerSignature.CopyTo(retData, idx);
			idx += headerSignature.Length;
			retData[idx] = 0;
			idx++;
			dataSize.CopyTo(retData, idx);
			idx += dataSize.Length;
			data.CopyTo(retData, idx);

			return retData;
		}

		/// <summary>
		/// Разделяет заголовок на составляющие
		/// </summary>
		/// <param name="block">бинарный буфер</param>
		/// <param name="outBuf">буфер без заголовка</param>
		public bool ParseBlock(byte[] block, out byte[] outBuf)
		{
			// Must equal _Signature plus the zero byte that GetBlock writes after it, 14
			// characters in all.
			string header = "TRANSPORTABLE" + '\0';
			// Clear runs first, so the constructor defaults and any earlier fields are dropped
			// even when parsing fails. On success only the parsed fields remain.
			Clear();

			outBuf = null;

			if (block.Length < header.Length)
				return false;

			byte[] src = new byte[header.Length];
			for (int i = 0; i < header.Length; ++i)
				src[i] = block[i];

			// Decoding the 14 bytes and comparing them to the string checks the signature and the
			// zero byte together.
			string str = Encoding.GetEncoding("windows-1251").GetString(src);

			if (str != header)
				return false;

			int pos = header.Length;

			// The length is read at offset 14. The check that follows rejects any length larger
			// than the bytes left after the 18-byte prefix.
			int dataSize = BitConverter.ToInt32(block, pos);

			if (dataSize > block.Length - header.Length - 4)
				return false;

			pos += 4;

			// Everything after the header text is returned as outBuf. For the 65-byte block above,
			// dataSize is 47 and outBuf is empty; a block with N more bytes appended returns those
			// N bytes.
			int outBufSize = block.Length - header.Length - 4 - dataSize;
			outBuf = new byte[outBufSize];
			Array.Copy(block, pos + dataSize, outBuf, 0, outBufSize);

			string key = string.Empty;
			string val = string.Empty;
			bool isKey = true;

			// Bytes are decoded one at a time. '=' switches from key to value and is never stored,
			// and any byte below 32 ends the current pair. So CR stores the pair, and the LF after
			// it finds an empty key and does nothing. For example, "A= x\r\n" stores A → "x" after
			// Trim, and a repeated key overwrites the earlier value through SafeAdd.
			for (int i = pos; i < pos + dataSize; i++)
			{
				string c = Encoding.GetEncoding("windows-1251").GetString(block, i, 1);
				if (c[0] == '=')
					isKey = false;
				else if (c[0] < 32)
				{
					if (key != string.Empty)
					{
						SafeAdd(key.Trim(), val.Trim());
						key = string.Empty;
						val = string.Empty;
						isKey = true;
					}
				}
				else if (isKey)
				{
					key += c;
				}
				else
				{
					val += c;
				}
			}
            
			// Stores a last pair that has no line break after it.
			if (key != string.Empty)
			{
				SafeAdd(key.Trim(), val.Trim());
			}
			// Returns true even when no pair was found, for example when dataSize is 0.
			return true;
		}
		#endregion методы
    }
}

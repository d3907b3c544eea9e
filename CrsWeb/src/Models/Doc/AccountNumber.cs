/*
 * Models an account number for XML and JSON. The number itself is the element text, and four
 * optional attributes describe it. Each attribute has a nullable ...Value property used by the
 * program, plus plain members that the serializers use, and the setters keep the two in step. For
 * the three flags, the XmlSerializer ...Specified convention decides whether the attribute is
 * written at all, so a null flag leaves the attribute out rather than writing false.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.ComponentModel;
using ComponentsCommon.Validation.Attributes;


namespace CrsWeb.Models.Doc
{
	/// <summary> Номер рахунку </summary>
	[Serializable, XmlType]
	public class AccountNumber
	{
		#region AcctNumberType - тип номера рахунку

		[XmlIgnore, JsonIgnore, DisplayName("Тип номера рахунку")]
		public CrsAcctNumberType? AcctNumberTypeValue
		{
			get { return _acctNumberTypeValue; }
			set
			{
				// CrsAcctNumberType.Null counts as no value for the typed field, while the string
				// still receives the enum name.
				_acctNumberTypeValue = (value == null || value == CrsAcctNumberType.Null) ? null : value;
				_acctNumberTypeJSON = value?.ToString();
			}
		}
		private CrsAcctNumberType? _acctNumberTypeValue;

		[JsonProperty("AcctNumberType"), XmlAttribute("AcctNumberType")]
		public string AcctNumberTypeJSON
		{
			get { return _acctNumberTypeJSON; }
			set
			{
				// Text that is not an enum name is still kept, so it is written back unchanged,
				// but the typed value becomes null.
				if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsAcctNumberType), value))
				{
					var acctNumberType = Enum.Parse<CrsAcctNumberType>(value);
					_acctNumberTypeValue = acctNumberType == CrsAcctNumberType.Null ? null : acctNumberType;
				}
				else
				{
					_acctNumberTypeValue = null;
				}
				_acctNumberTypeJSON = value;
			}
		}

		[XmlIgnore, JsonIgnore]
		public bool AcctNumberTypeJSONSpecified => !string.IsNullOrEmpty(_acctNumberTypeJSON);
		private string _acctNumberTypeJSON;

		#endregion


		#region UndocumentedAccount - незадокументований рахунок

		[XmlIgnore, JsonIgnore, DisplayName("Незадокументований рахунок")]
		public bool? UndocumentedAccountValue
		{
			get { return _undocumentedAccountValue; }
			set
			{
				_undocumentedAccountValue = value;

				// The flag and its Specified marker are set together here. Writing
				// UndocumentedAccount directly leaves both the nullable value and the marker
				// unchanged.
				if (value != null)
				{
					UndocumentedAccount = (bool)value;
					UndocumentedAccountSpecified = true;
				}
				else
				{
					UndocumentedAccount = false;
					UndocumentedAccountSpecified = false;
				}
			}
		}
		private bool? _undocumentedAccountValue;

		[XmlAttribute]
		public bool UndocumentedAccount { get; set; }

		[XmlIgnore, JsonIgnore]
		public bool UndocumentedAccountSpecified { get; set; }

		#endregion


		#region ClosedAccount - закритий рахунок

		[XmlIgnore, JsonIgnore, DisplayName("Закритий рахунок")]
		public bool? ClosedAccountValue
		{
			get { return _closedAccountValue; }
			set
			{
				_closedAccountValue = value;

				// Same pattern: a null value means the ClosedAccount attribute is omitted, not
				// written as false.
				if (value != null)
				{
					ClosedAccount = (bool)value;
					ClosedAccountSpecified = true;
				}
				else
				{
					ClosedAccount = false;
					ClosedAccountSpecified = false;
				}
			}
		}
		private bool? _closedAccountValue;

		[XmlAttribute]
		public bool ClosedAccount { get; set; }

		[XmlIgnore, JsonIgnore]
		public bool ClosedAccountSpecified { get; set; }

		#endregion


		#region DormantAccount - неактивний рахунок

		[XmlIgnore, JsonIgnore, DisplayName("Неактивний рахунок")]
		public bool? DormantAccountValue
		{
			get { return _dormantAccountValue; }
			set
			{
				_dormantAccountValue = value;

				// Same pattern as the other flags, applied to DormantAccount.
				if (value != null)
				{
					DormantAccount = (bool)value;
					DormantAccountSpecified = true;
				}
				else
				{
					DormantAccount = false;
					DormantAccountSpecified = false;
				}
			}
		}
		private bool? _dormantAccountValue;

		[XmlAttribute]
		public bool DormantAccount { get; set; }

		[XmlIgnore, JsonIgnore]
		public bool DormantAccountSpecified { get; set; }

		#endregion


		#region Номер рахунку

		/// <summary>
		/// The number is written as the element's text content, after the attributes, and is
		/// limited to 200 characters.
		/// </summary>
		[XmlText, DisplayName("Номер рахунку")]
		[MaxLengthLocalized(200)]
		public string Value { get; set; }

		#endregion
	}
}

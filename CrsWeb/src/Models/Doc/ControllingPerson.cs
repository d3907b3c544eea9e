/*
 * Describes a person who controls an organisation: the person's details plus a controlling-person
 * type code. The code is kept both as a nullable enum for the program and as a string that XML and
 * JSON serialize, and each setter updates the other. Id, Action and IsFrom701 are excluded from
 * both formats.
 */
using System;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.ComponentModel;

namespace CrsWeb.Models.Doc
{
	[Serializable, XmlType]
	public class ControllingPerson
	{
		#region Служебные поля
		/// <summary>ИД в БД</summary>
		[XmlIgnore, JsonIgnore]
		public long Id { get; set; }

		/// <summary>Действие в БД с записью</summary>
		[XmlIgnore, JsonIgnore]
		public RecordAction Action { get; set; }

		/// <summary>Пришло из 701</summary>
		[XmlIgnore, JsonIgnore]
		public bool IsFrom701 { get; set; }
		#endregion


		/// <summary> Сведения об физ. лице </summary>
		public Person Individual { get; set; } = null!;

		#region Код типа лица, контролирующего юрлицо - CtrlgPersonType

		[XmlIgnore, JsonIgnore, DisplayName("Тип контролюючої особи")]
		public CrsCtrlgPersonType? CtrlgPersonTypeValue
		{
			get { return _ctrlgPersonTypeValue; }
			set
			{
				// CrsCtrlgPersonType.Null becomes a null typed value, while the string still
				// receives the enum name.
				_ctrlgPersonTypeValue = (value == null || value == CrsCtrlgPersonType.Null) ? null : value.Value;
				_ctrlgPersonTypeJSON = value?.ToString();
			}
		}
		private CrsCtrlgPersonType? _ctrlgPersonTypeValue;

		[JsonProperty("CtrlgPersonType"), XmlElement("CtrlgPersonType")]
		public string? CtrlgPersonTypeJSON
		{
			get { return _ctrlgPersonTypeJSON; }
			set
			{
				// An empty or unknown string is kept as text with a null typed value.
				// CtrlgPersonTypeSpecified then tells XmlSerializer whether to write the element
				// at all.
				if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CrsCtrlgPersonType), value))
				{
					var ctrlgPersonType = Enum.Parse<CrsCtrlgPersonType>(value);
					_ctrlgPersonTypeValue = ctrlgPersonType == CrsCtrlgPersonType.Null ? null : ctrlgPersonType;
				}
				else
				{
					_ctrlgPersonTypeValue = null;
				}
				_ctrlgPersonTypeJSON = value;
			}
		}

		[XmlIgnore, JsonIgnore]
		public bool CtrlgPersonTypeSpecified => !string.IsNullOrEmpty(_ctrlgPersonTypeJSON);
		private string? _ctrlgPersonTypeJSON;

		#endregion
	}
}

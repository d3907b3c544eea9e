/*
 * Holds the account holder in two linked forms: either an individual, or an organisation with a
 * holder type. One form is an object array that XmlSerializer writes as Individual, Organisation
 * and AcctHolderType elements. The other is an AccountHolderJSON object that Json.NET writes.
 * Setting Items rebuilds the JSON object and setting ItemsJSON rebuilds the array, so both stay in
 * step whichever serializer fills the instance. ItemsSpecified reports whether either party
 * carries any data at all.
 */
using System;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CrsWeb.Models.Doc
{
	[Serializable, XmlType]
	public class AccountHolder
	{
		#region Сведения о владельце договора

		/// <summary>
		/// True only when the held person or organisation has at least one filled part; an object
		/// whose parts are all empty counts as absent.
		/// </summary>
		[JsonIgnore, XmlIgnore]
		public bool ItemsSpecified => ItemsJSON != null &&
			((ItemsJSON.Individual != null && (ItemsJSON.Individual.NameSpecified || ItemsJSON.Individual.TinSpecified || ItemsJSON.Individual.AddressSpecified || ItemsJSON.Individual.BirthInfoSpecified || (ItemsJSON.Individual.ResCountryCode != null && ItemsJSON.Individual.ResCountryCode.Count > 0))) ||
			(ItemsJSON.Organisation != null && (ItemsJSON.Organisation.InSpecified || ItemsJSON.Organisation.NameSpecified || ItemsJSON.Organisation.AddressSpecified || ItemsJSON.Organisation.ResCountryCodeSpecified)));


		[JsonIgnore, XmlElement("Individual", typeof(Person)), XmlElement("Organisation", typeof(Organisation))]
		[XmlElement("AcctHolderType", typeof(string))]
		public object[] Items
		{
			get { return _items; }
			set
			{
				// A null or empty array is ignored, and the previous state stays as it was.
				if (value != null && value.Length != 0)
				{
					var holder = new AccountHolderJSON();
					// A non-null second element marks an organisation. The first element is either
					// an Organisation or text parsed as Organisation JSON. The second is either a
					// CrsAcctHolderType, turned into its name, or a string; any other type makes
					// the cast throw.
					if (value.Length > 1 && value[1] != null) // организация
						{
						holder.Organisation = value[0].GetType() == typeof(Organisation)
							? (Organisation)value[0]
							: JsonConvert.DeserializeObject<Organisation>(value[0].ToString()!);
						holder.AcctHolderTypeJSON = value[1].GetType() == typeof(CrsAcctHolderType) ? value[1].ToString() : (string)value[1];
						_itemsObj = holder;
						// The array is rebuilt in organisation-then-type order, so XML always
						// writes Organisation before AcctHolderType.
						_items = new List<object> { holder.Organisation!, holder.AcctHolderTypeJSON }.ToArray(); // массив для сохранения в xml
					}
					else if (value[0] != null && value[0] is Person) // если есть, то это индивидуальные данные о персоне
						{
						holder.Individual = (Person)value[0];
						_itemsObj = holder;
						_items = new List<object> { holder.Individual }.ToArray();
					}
					else if (value[0] != null && value[0] is Organisation)
					{
						holder.Organisation = (Organisation)value[0];
						_itemsObj = holder;
						_items = new List<object> { holder.Organisation }.ToArray();
					}
					else if (value[0] != null)
					{
						holder.Individual = JsonConvert.DeserializeObject<Person>(value[0].ToString()!);
						_itemsObj = holder;
						_items = new List<object> { holder.Individual }.ToArray();
					}
				}
			}
		}


		private object[] _items { get; set; }

		private AccountHolderJSON _itemsObj { get; set; }

		/// <summary>Сведения о владельце договора (JSON)</summary>
		[JsonProperty("ItemsJSON"), XmlIgnore]
		public AccountHolderJSON? ItemsJSON
		{
			get { return _itemsObj; }
			set
			{
				_itemsObj = value;
				// A null value clears the JSON form but leaves the array untouched. When both
				// parties are set, Organisation wins over Individual.
				if (value != null)
				{
					var list = new List<object>();
					if (value.Organisation != null)
					{
						list.Add(value.Organisation);
						list.Add(value.AcctHolderTypeJSON!);
					}
					else if (value.Individual != null)
						{
						list.Add(value.Individual);
					}
					_items = list.ToArray();
				}
			}
		}
		#endregion
	}


	public class AccountHolderJSON
	{
		/// <summary>Тип контрагента</summary>
		[JsonIgnore, XmlIgnore]
		public CrsAcctHolderType? AcctHolderType
		{
			// Returns CrsAcctHolderType.Null rather than null when the string is empty or not an
			// enum name.
			get => (!string.IsNullOrEmpty(AcctHolderTypeJSON) && Enum.IsDefined(typeof(CrsAcctHolderType), AcctHolderTypeJSON)
				? Enum.Parse<CrsAcctHolderType>(AcctHolderTypeJSON) : CrsAcctHolderType.Null);
			set { AcctHolderTypeJSON = value.HasValue ? value.ToString() : null; }
		}

		[JsonProperty("AcctHolderType"), XmlElement("AcctHolderType")]
		public string? AcctHolderTypeJSON { get; set; }

		/// <summary> Сведения об физ. лице </summary>
		public Person? Individual { get; set; }

		/// <summary> Сведения об юр. лице </summary>
		public Organisation? Organisation { get; set; }
	}
}

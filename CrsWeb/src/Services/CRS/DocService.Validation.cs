/*
 * Checks each personal name in a list, field by field, for prohibited symbols and for text not
 * written in Latin letters, and collects one ProtocolError for every failed check. For each name
 * it runs ValidateForProhibitedSymbols and then ValidateForLatin over these fields in turn: last
 * name, first name, each title, preceding title, name prefix, each generation identifier, each
 * suffix, general suffix, name type and each middle name. Each error receives the caller's tab
 * ids, account id, control-person id and optional text prefix, so the protocol can point back to
 * the offending field. Validation does not stop at the first failure. The full list of findings is
 * returned once every name has been walked.
 */
using CrsWeb.Models.Doc;

namespace CrsWeb.Services.CRS;

// ============================================================
// Секція 3: Валідаційні методи
// ============================================================
public partial class DocService : IDocService
{
	/// <summary>
	/// Валідує імена ФО
	/// </summary>
	private List<ProtocolError> ValidateFizNames(List<Name> names,
		byte protocolTab,
		bool? isJur = null,
		byte? mainTabId = null,
		byte? subTabId = null,
		byte? subSubTabId = null,
		long? accountId = null,
		string? textPrefix = null,
		int? ctrlPersonId = null)
	{
		// Errors from all names collect in this single list. An empty names list therefore returns
		// an empty list, not null. Because names.Count is read directly, the names argument itself
		// must not be null.
		List<ProtocolError> protocolErrorList = [];

		// The index i is zero-based. It goes unchanged into AccountNameId but is shown as i + 1 in
		// the user-facing text. For example, the first name is reported as №1 while its errors
		// carry AccountNameId 0, so keep both uses in step if the numbering changes.
		for (int i = 0; i < names.Count; i++)
		{
			// All checks below read from this one name. Its list fields (Title,
			// GenerationIdentifier, Suffix, MiddleName) are read through .Count, so each must be
			// non-null.
			Name name = names[i];
			
			#region LastName
			// LastName.Value
			if (!ValidateForProhibitedSymbols(name.LastName.Value))
			{
				// The symbol check and the Latin check on a field are independent. A value that
				// fails both produces two errors, with the symbol error first. Text holds the
				// optional prefix plus the name number, while ValidationText is the same message
				// without prefix or number. textPrefix is pasted in verbatim with no separator
				// added, so a prefix such as "Owner 2: " must carry its own trailing space. A null
				// and an empty prefix both add nothing.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Прізвище\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Прізвище\" містить заборонені символи.",
					Name = "LastName.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 1,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// The Latin check runs even when the symbol check above has already failed for the
			// same value. Its error differs only in wording, so Name and the ids stay identical.
			if (!ValidateForLatin(name.LastName.Value))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Прізвище\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Прізвище\" заповнено не на латиниці.",
					Name = "LastName.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 1,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// LastName.xnlNameType
			if (!ValidateForProhibitedSymbols(name.LastName.xnlNameType))
			{
				// Name records the property path of the checked value, here LastName.xnlNameType,
				// beside the shared ids. Both last-name fields tag AccountNameTabId 1, unlike the
				// first-name fields that follow.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип прізвища\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Тип прізвища\" містить заборонені символи.",
					Name = "LastName.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 1,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// This is the Latin check on the last-name type. It has the same ids and path as the
			// symbol error above, so a bad type value yields two errors with the same Name.
			if (!ValidateForLatin(name.LastName.xnlNameType))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип прізвища\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Тип прізвища\" заповнено не на латиниці.",
					Name = "LastName.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 1,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}
			#endregion

			#region FirstName
			// FirstName.Value
			if (!ValidateForProhibitedSymbols(name.FirstName.Value))
			{
				// First-name errors, and those of every field down to GeneralSuffix, use
				// AccountNameTabId 0. Last-name errors use 1 and middle-name errors use 2. Editing
				// these values changes how the error is tagged for whoever reads AccountNameTabId.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Ім'я\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Ім'я\" містить заборонені символи.",
					Name = "FirstName.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// This is the Latin check on the first-name value, with the same ids as the symbol
			// check just above.
			if (!ValidateForLatin(name.FirstName.Value))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Ім'я\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Ім'я\" заповнено не на латиниці.",
					Name = "FirstName.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// FirstName.xnlNameType
			if (!ValidateForProhibitedSymbols(name.FirstName.xnlNameType))
			{
				// This is the type attached to the first name. The user text calls it the type of
				// the given name and keeps Name as FirstName.xnlNameType.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип власного імені\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Тип власного імені\" містить заборонені символи.",
					Name = "FirstName.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			if (!ValidateForLatin(name.FirstName.xnlNameType))
			{
				// This is the Latin counterpart for the first-name type. It follows the same
				// pattern as the last-name type, apart from AccountNameTabId 0.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип власного імені\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Тип власного імені\" заповнено не на латиниці.",
					Name = "FirstName.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}
			#endregion

      #region Title
			// Title (List<string>)
			for (int j = 0; j < name.Title.Count; j++)
			{
				// Title is a list, and each entry is checked on its own, so an empty list adds no
				// errors. The entry index j goes only into Name, as Title[j], and not into the
				// user text. Two bad titles in name №1 therefore read alike and differ only by
				// Name. For example, a bad third title in the second name gives Name Title[2] and
				// AccountNameId 1.
				string title = name.Title[j];

				// The symbol check runs per title entry. It uses the local copy of the entry
				// rather than re-indexing the list.
				if (!ValidateForProhibitedSymbols(title))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Звернення\" в імені №{i + 1} " +
							$"містить заборонені символи.",
						ValidationText = $"Поле \"Звернення\" містить заборонені символи.",
						Name = $"Title[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				// The same entry then goes through the Latin check. A single title can add up to
				// two errors.
				if (!ValidateForLatin(title))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Звернення\" в імені №{i + 1} " +
							$"заповнено не на латиниці.",
						ValidationText = $"Поле \"Звернення\" заповнено не на латиниці.",
						Name = $"Title[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}
			}
			#endregion

			#region PrecedingTitle
			// PrecedingTitle
			if (!ValidateForProhibitedSymbols(name.PrecedingTitle))
			{
				// PrecedingTitle is a single string on the name, not a list, so Name carries no
				// index here.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Статусне звернення\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Статусне звернення\" містить заборонені символи.",
					Name = "PrecedingTitle",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			if (!ValidateForLatin(name.PrecedingTitle))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Статусне звернення\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Статусне звернення\" заповнено не на латиниці.",
					Name = "PrecedingTitle",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}
			#endregion

			#region NamePrefix
			// NamePrefix.Value
			if (!ValidateForProhibitedSymbols(name.NamePrefix?.Value))
			{
				// NamePrefix may be null. The ?. operator then passes null to the checker, so
				// whether a missing prefix counts as valid is decided inside
				// ValidateForProhibitedSymbols, not here.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Префікс імені\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Префікс імені\" містить заборонені символи.",
					Name = "NamePrefix.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// The Latin check gets the same null-propagated value and decides for itself how to
			// treat null.
			if (!ValidateForLatin(name.NamePrefix?.Value))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Префікс імені\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Префікс імені\" заповнено не на латиниці.",
					Name = "NamePrefix.Value",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// NamePrefix.xnlNameType
			if (!ValidateForProhibitedSymbols(name.NamePrefix?.xnlNameType))
			{
				// The prefix type uses the same null propagation. When NamePrefix is null, both
				// its Value and its type reach the checkers as null.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип префіксу\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Тип префіксу\" містить заборонені символи.",
					Name = "NamePrefix.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// This is the Latin check on the prefix type, and the last check on NamePrefix.
			if (!ValidateForLatin(name.NamePrefix?.xnlNameType))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип префіксу\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Тип префіксу\" заповнено не на латиниці.",
					Name = "NamePrefix.xnlNameType",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}
			#endregion

			#region GenerationIdentifier
			// GenerationIdentifier (List<string>)
			for (int j = 0; j < name.GenerationIdentifier.Count; j++)
			{
				// Generation identifiers follow the same per-entry pattern as Title. Name is
				// GenerationIdentifier[j], and only the name number appears in the text.
				string generationIdent = name.GenerationIdentifier[j];

				if (!ValidateForProhibitedSymbols(generationIdent))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Покоління\" в імені №{i + 1} " +
							$"містить заборонені символи.",
						ValidationText = $"Поле \"Покоління\" містить заборонені символи.",
						Name = $"GenerationIdentifier[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				// This is the Latin check for the same generation identifier entry.
				if (!ValidateForLatin(generationIdent))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Покоління\" в імені №{i + 1} " +
							$"заповнено не на латиниці.",
						ValidationText = $"Поле \"Покоління\" заповнено не на латиниці.",
						Name = $"GenerationIdentifier[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}
			}
			#endregion

			#region Suffix
			// Suffix (List<string>)
			for (int j = 0; j < name.Suffix.Count; j++)
			{
				// Suffix entries are checked one by one, like titles. GeneralSuffix, further on,
				// is a separate single string.
				string suffix = name.Suffix[j];

				if (!ValidateForProhibitedSymbols(suffix))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Суфікс імені\" в імені №{i + 1} " +
							$"містить заборонені символи.",
						ValidationText = $"Поле \"Суфікс імені\" містить заборонені символи.",
						Name = $"Suffix[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				// This is the Latin check for the same suffix entry, with Name Suffix[j].
				if (!ValidateForLatin(suffix))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Суфікс імені\" в імені №{i + 1} " +
							$"заповнено не на латиниці.",
						ValidationText = $"Поле \"Суфікс імені\" заповнено не на латиниці.",
						Name = $"Suffix[{j}]",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 0,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}
			}
			#endregion

			#region GeneralSuffix
			// GeneralSuffix
			if (!ValidateForProhibitedSymbols(name.GeneralSuffix))
			{
				// GeneralSuffix is a single string, checked directly, with no index in Name.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Загальний суфікс\" в імені №{i + 1} " +
						$"містить заборонені символи.",
					ValidationText = $"Поле \"Загальний суфікс\" містить заборонені символи.",
					Name = "GeneralSuffix",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}

			// This is the Latin check on the general suffix. It is the last text field of the name
			// before the name type.
			if (!ValidateForLatin(name.GeneralSuffix))
			{
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = protocolTab,
					Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Загальний суфікс\" в імені №{i + 1} " +
						$"заповнено не на латиниці.",
					ValidationText = $"Поле \"Загальний суфікс\" заповнено не на латиниці.",
					Name = "GeneralSuffix",
					IsJur = isJur,
					MainTabId = mainTabId,
					SubTabId = subTabId,
					SubSubTabId = subSubTabId,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i,
					CtrlPersonId = ctrlPersonId
				});
			}
			#endregion

			#region NameType
			// NameType (int)
			if (!ValidateForLatin(name.NameType.ToString()))
			{
				// NameType is converted to its string form with ToString before the check, and
				// only the Latin check is applied to it. No prohibited-symbol check is run for
				// this field. The error text here does not use textPrefix and has its own wording.
				protocolErrorList.Add(new ProtocolError()
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 2,
					Text = $"Поле \"Тип імені\" особи власника №{i + 1}  заповнено не на латиниці.",
					ValidationText = $"Поле \"Тип імені\" заповнено не на латиниці.",
					Name = "NameType",
					MainTabId = 1,
					SubTabId = 0,
					SubSubTabId = 0,
					AccountId = accountId,
					AccountNameTabId = 0,
					AccountNameId = i
				});
			}
			#endregion

			#region MiddleName
      // MiddleName (List<Name_MiddleName>)
			for (int j = 0; j < name.MiddleName.Count; j++)
			{
				// MiddleName is the only list whose entry number appears in the user text, as "№{j
				// + 1} in name №{i + 1}". For example, a bad second middle name in the first name
				// gives Text with №2 and №1, Name MiddleName[1].Value and AccountNameId 0.
				Name_MiddleName middleName = name.MiddleName[j];

				// MiddleName.Value
				if (!ValidateForProhibitedSymbols(middleName.Value))
				{
					// Middle-name errors carry AccountNameTabId 2. Name includes both the entry
					// index and the sub-field, so value and type errors of the same entry can be
					// told apart.
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Середнє ім’я/по батькові\" №{j + 1} в імені №{i + 1} " +
							$"містить заборонені символи.",
						ValidationText = $"Поле \"Середнє ім’я/по батькові\" містить заборонені символи.",
						Name = $"MiddleName[{j}].Value",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 2,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				if (!ValidateForLatin(middleName.Value))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Середнє ім’я/по батькові\" №{j + 1} в імені №{i + 1} " +
							$"заповнено не на латиниці.",
						ValidationText = $"Поле \"Середнє ім’я/по батькові\" заповнено не на латиниці.",
						Name = $"MiddleName[{j}].Value",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 2,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				// MiddleName.xnlNameType
				if (!ValidateForProhibitedSymbols(middleName.xnlNameType))
				{
					// The type of each middle name gets the same two checks. Name is
					// MiddleName[j].xnlNameType.
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип середнього імені\" №{j + 1} в імені №{i + 1} " +
							$"містить заборонені символи.",
						ValidationText = $"Поле \"Тип середнього імені\" містить заборонені символи.",
						Name = $"MiddleName[{j}].xnlNameType",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 2,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}

				if (!ValidateForLatin(middleName.xnlNameType))
				{
					protocolErrorList.Add(new ProtocolError()
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = protocolTab,
						Text = $"{(string.IsNullOrEmpty(textPrefix) ? string.Empty : textPrefix)}Поле \"Тип середнього імені\" №{j + 1} в імені №{i + 1} " +
							$"заповнено не на латиниці.",
						ValidationText = $"Поле \"Тип середнього імені\" заповнено не на латиниці.",
						Name = $"MiddleName[{j}].xnlNameType",
						IsJur = isJur,
						MainTabId = mainTabId,
						SubTabId = subTabId,
						SubSubTabId = subSubTabId,
						AccountId = accountId,
						AccountNameTabId = 2,
						AccountNameId = i,
						CtrlPersonId = ctrlPersonId
					});
				}
			}
			#endregion
		}

		// The returned errors are ordered by name, then by field in the sequence above, then by
		// list entry, with the symbol error before the Latin error for each value.
		return protocolErrorList;
	}
}

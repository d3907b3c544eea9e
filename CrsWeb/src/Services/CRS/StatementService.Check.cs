/*
 * Checks a stored statement and its attached documents, and returns what it finds as a list of
 * protocol entries instead of failing. CheckAsync loads the statement through
 * GetStatementDataAsync and its attachments through GetAttachmentsAsync. If either load fails, it
 * returns that failure. Otherwise it runs a fixed series of rule blocks, and each block appends to
 * one shared errors list. The rules cover the format of single fields, fields required by
 * whichever of the flags H11, H12 and H13 are set, fields that must stay empty for a given flag,
 * and agreement between R021G3S and the Tab1 rows. Each entry names the form keys to highlight,
 * such as EDRPOU or TAB1(i).TAB1_A3 for zero-based row i, and records whether it concerns the
 * statement or one attachment.
 */
using Ardalis.Result;
using CrsWeb.Models.Statement;
using Dapper;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using CrsWeb.Models.Doc;

namespace CrsWeb.Services.CRS;

public partial class StatementService : IStatementService
{

    /// <summary>
    /// Returns a failed Result only when loading data fails; every rule violation becomes an entry
    /// in a successful Result's list. The rule blocks do not depend on one another, so all of them
    /// run and one statement can collect many entries, sometimes more than one for the same key.
    /// The order of the blocks only sets the order of the list.
    /// </summary>
    public async Task<Result<List<StatementProtocolError>>> CheckAsync(long statementId)
    {
        // get data
        Result<DocStatementModel> statementResult = await GetStatementDataAsync(statementId);
        // The statement is loaded first because every later rule reads its fields; if this fails,
        // attachments are never queried.
        if (!statementResult.IsSuccess)
        {
            // Carries the failure status and its messages into this method's result type.
            // Ardalis.Result invokes the mapping function only for a successful result, so a null
            // mapper is never called on this path.
            return statementResult.Map<DocStatementModel, List<StatementProtocolError>>(null);
        }
        // From here on statement is non-null in practice, and the rules read its members without
        // further null checks.
        DocStatementModel statement = statementResult.Value;

        // A failed attachment load also ends the whole check, returned in the same way as a failed
        // statement load.
        Result<List<DocAttachmentStmtModel>> attachmentResult = await GetAttachmentsAsync(statementId, false);
        if (!attachmentResult.IsSuccess)
        {
            return attachmentResult.Map<List<DocAttachmentStmtModel>, List<StatementProtocolError>>(null);
        }

        // Attachments must be set before the rules run, because the H13/M522 attachment check and
        // the per-document loop at the end both read statement.Attachments.
        statement.Attachments = attachmentResult.Value;

        // check errors
        List<StatementProtocolError> errors = new();
        
        #region Regex
        // Accepts exactly one @ with at least one character on each side and checks nothing else:
        // "a@b" matches, while "a@@b", "@b" and "a@" do not.
        string mailRegex = @"^[^@]+@[^@]+$"; // будь-який без @ [@] будь-який без @ 
        // At least four characters, each a digit, space, parenthesis, hyphen, plus, dot, comma or
        // semicolon: "+380 (44)" passes, while "123" (too short) and "12a4" (letter) fail.
        string phoneRegex = @"^[0-9 ()\-+\.,;]{4,}$";
        // Nine digits not starting with 0, or exactly eight digits, optionally followed by a
        // hyphen and 1 to 20 ASCII letters or digits. "12345678-AB1" and "123456789" match.
        // "012345678" fails both branches: the first needs a non-zero lead and the second allows
        // only eight digits before the end or the hyphen.
        string innRegex = @"^([1-9][0-9]{8})(\-[0-9A-Za-z]{1,20})?$|^(\d{8})(\-[0-9A-Za-z]{1,20})?$";
        // One to twenty ASCII letters or digits with no hyphen or space, so "AB12" passes and
        // "AB-12" fails.
        string inrRegex = @"^([0-9A-Za-z]{1,20})$";
        #endregion


        //Заяви. Розділ 2. Значення елементу "Адреса електронної пошти для листування" недопустиме.
        if (!string.IsNullOrEmpty(statement.R023G3S) && !System.Text.RegularExpressions.Regex.IsMatch(statement.R023G3S ?? "", mailRegex))
        {
            // As in every format check here, an empty value is skipped; whether the field must be
            // filled is decided by the type rules further down. Statement-level entries use
            // AttachmentId 0, entries from the document loop use the attachment's Id, and the
            // missing-attachments entry uses null.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "MAIL" },
                Text = "Невірний формат електронної пошти.",
            });
        }
        //Заяви. Розділ 3. Значення елементу "Електронна пошта" недопустиме.
        if (!string.IsNullOrEmpty(statement.R035G3S) && !System.Text.RegularExpressions.Regex.IsMatch(statement.R035G3S ?? "", mailRegex))
        {
            // MAIL and EMAIL share the same pattern but are reported under their own keys, so each
            // field is highlighted separately.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "EMAIL" },
                Text = "Невірний формат електронної пошти.",
            });
        }
        //Заяви. Розділ 3. Значення елементу "Контактний номер телефону" недопустиме.
        if (!string.IsNullOrEmpty(statement.R034G3S) && !System.Text.RegularExpressions.Regex.IsMatch(statement.R034G3S ?? "", phoneRegex))
        {
            // SecurityElement.Escape replaces <, >, &, quotes and apostrophes in the entered value
            // before it is embedded in the text. Entry texts in this method can carry HTML, as the
            // document label in the final loop shows.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "PHONENUM" },                
                Text = $"Значення елементу Номер телефону недопустиме. Значення {System.Security.SecurityElement.Escape(statement.R034G3S)} має недопустимий формат даних.",
            });
        }
        //Заяви. Розділ 2. Значення елементу "Податковий (реєстраційний) номер" недопустиме.
        if (!string.IsNullOrEmpty(statement.R021G3S) && !System.Text.RegularExpressions.Regex.IsMatch(statement.R021G3S ?? "", innRegex))
        {
            // A value such as "012345678" or "1234567-X" lands here; an empty EDRPOU is reported
            // only by the H11 and H12 rules below.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "EDRPOU" },                
                Text = $"Розділ 2. Значення елементу \"Податковий (реєстраційний) номер\" недопустиме. " +
                $"Значення {System.Security.SecurityElement.Escape(statement.R021G3S)} має недопустимий тип даних.",
                ErrorCode = "st_xsd_R021G3S_template"
            });
        }

        //Заяви. Розділ 4. Значення елементу "Код за ЄДРІСІ або інший ідентифікаційний номер" недопустиме.
        // Значення 123 має недопустимий формат даних.
        for (int i = 0; i < statement.Tab1.Count; i++)
        {
            // Rows are walked by index because the index becomes part of the key; row 0 is the
            // first element of Tab1.
            DocStatementsTab1Model tab1 = statement.Tab1[i];
            // Table codes use the stricter inrRegex, so unlike R021G3S they cannot carry a
            // hyphenated suffix; "12345678-AB" is rejected here even though it passes innRegex.
            if (!string.IsNullOrEmpty(tab1.T4RXXXXG3S) && !System.Text.RegularExpressions.Regex.IsMatch(tab1.T4RXXXXG3S ?? "", inrRegex))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { $"TAB1({i}).TAB1_A3" },                    
                    Text = $"Розділ 4. Значення елементу \"Код за ЄДРІСІ або інший ідентифікаційний номер\" недопустиме. " +
                    $"Значення {System.Security.SecurityElement.Escape(tab1.T4RXXXXG3S)} має недопустимий тип даних.",
                    ErrorCode = "st_xsd_T4RXXXXG3S_template"
                });
            }
        }

        //Заяви.Розділ 5. Значення елементу "Номер останнього звіту" недопустиме.Значення  має недопустимий тип даних.
        if (statement.H13 && string.IsNullOrEmpty(statement.R0521G1S))
        {
            // Under H13 both R0521G1S (key N7) and R051G1S (key PFUNUM) are required; under H11 or
            // H12 the st_5 block reports the same fields when they are filled.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "N7" },
                Text = "Розділ 5. Не вказаний Номер останнього звіту у пункті 5.2.",
            });
        }
        //Заяви.Розділ 5. Значення елементу "Реєстраційний номер ПФУ" недопустиме. Значення 123 має недопустимий тип даних.
        if (statement.H13 && string.IsNullOrEmpty(statement.R051G1S))
        {
            // This only tests presence; the format of a filled R051G1S is checked separately
            // below, so one value can produce at most one of the two entries.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "PFUNUM" },
                Text = "Розділ 5. Не вказаний Реєстраційний номер ПФУ у пункті 5.1.",
            });
        }

        //Заяви. Тип заяви не вибрано.
        if (!(statement.H11 || statement.H12 || statement.H13))
        {
            // Fires only when none of H11, H12 and H13 is set. Nothing here stops more than one
            // from being set; in that case the blocks for every set flag run and may report
            // conflicting expectations.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "TYPEZ_1", "TYPEZ_2", "TYPEZ_3" },
                Text = "Тип заяви не вибрано.",
            });
        }
        //Заяви. Розділ 5. Значення елементу "Реєстраційний номер ПФУ" недопустиме.Значення 123 має недопустимий тип даних.
        if (!string.IsNullOrEmpty(statement.R051G1S) && !System.Text.RegularExpressions.Regex.IsMatch(statement.R051G1S ?? "", innRegex))
        {

            // Uses innRegex, the same pattern as R021G3S, so "87654321-7" passes and "8765432"
            // fails. The ErrorCode is the one used for the EDRPOU format entry.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "PFUNUM" },                
                Text = $"Розділ 5. Значення елементу \"Реєстраційний номер ПФУ\" недопустиме. " +
                $"Значення {System.Security.SecurityElement.Escape(statement.R051G1S)} має недопустимий тип даних.",
                ErrorCode = "st_xsd_R021G3S_template"
            });
        }

           

        //Значення елементу "Реєстраційний номер облікової картки платника податків" недопустиме. - Значення  має недопустимий тип даних.
        if (string.IsNullOrEmpty(statement.HKBOS) || !System.Text.RegularExpressions.Regex.IsMatch(statement.HKBOS ?? "", @"^([0-9]{10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6}|[0-9]{9})$")
            || (statement.HKBOS?.Length > 10)
            )
        {
            // Unlike the format checks above, an empty value is itself an error. The pattern
            // allows ten digits, nine digits, or two uppercase Cyrillic letters from the listed
            // set followed by six digits: "1234567890" and "АБ123456" pass, while "AB123456" with
            // Latin letters fails.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "RUKINN" },                                
                Text = "Значення елементу Реєстраційний номер облікової картки платника податків недопустиме. - Значення  має недопустимий тип даних.",
            });
        }

        //Значення елементу "Дата заповнення" недопустиме. - Значення  має недопустимий тип даних.

        if (statement.HFILL == null || (statement.HFILL != null && statement.HFILL == DateTime.MinValue))
        errors.Add(new StatementProtocolError()
        {
            AttachmentId = 0,
            Type = ProtocolErrorType.Error,
            Names = new List<string>() { "CRDATE" },
            Text = "Значення елементу Дата заповнення недопустиме. - Значення  має недопустимий тип даних.",
        });
        // A null or DateTime.MinValue HFILL gets the CRDATE entry above. MinValue has year 1, so
        // it also reaches this test and adds a second CRDATE entry. A real date before 1900, such
        // as 1899-12-31, gets only this one.
        if (statement.HFILL != null)
        {
            // Only the year is compared, so 1900-01-01 passes and anything in 1899 or earlier
            // fails.
            if (statement.HFILL.Value.Year < 1900)
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "CRDATE" },
                    Text = "Дата менше допустимої(1900).",
                });
            }
        }
        //Значення елементу "Власне Ім'я ПРІЗВИЩЕ" недопустиме. - Значення  має недопустимий тип даних.
        if(string.IsNullOrEmpty(statement.HBOS))
        {
            // HBOS is only checked for presence; whitespace alone counts as filled because
            // IsNullOrEmpty does not trim.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "RUK" },
                
                Text = "Значення елементу Власне Ім'я ПРІЗВИЩЕ недопустиме. - Значення  має недопустимий тип даних.",
            });
        }
        //у разі подання заяви з типом "Про внесення змін про Підзвітну Фінансову Установу (далі – ПФУ)" необхідно заповнити пункт 2.1 "Податковий (реєстраційний) номер" , параметр "edrpou" 
        if (statement.H12 && string.IsNullOrEmpty(statement.R021G3S))
        {
            // H12 and H11 each require EDRPOU with their own message, so with both flags set and
            // EDRPOU empty, two EDRPOU entries are added.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "EDRPOU" },
                Text = "Розділ 2. Для заяви з типом \"Про внесення змін про Підзвітну Фінансову Установу (далі – ПФУ)\" необхідно заповнити пункт 2.1 \"Податковий (реєстраційний) номер\".",
            });
        }
        // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 2.1 "Податковий (реєстраційний) номер" 
        if (statement.H11)
        {
            // Each required field is tested on its own so every missing one gets its own entry and
            // key; the format rules above have already handled any of these that are filled.
            if (string.IsNullOrEmpty(statement.R021G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "EDRPOU" },
                    Text = "Розділ 2. Для заяви з типом \"Про взяття на облік\" повинен бути заповненим пункт 2.1 \"Податковий (реєстраційний) номер\".",
                });
            }            
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 2.2 "Найменування" 
            if (string.IsNullOrEmpty(statement.R022G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "NAME" },
                    Text = "Розділ 2. Для заяви з типом \"Про взяття на облік\" повинен бути заповненим пункт 2.2 \"Найменування\".",
                });
            }            
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 2.3 "Адреса електронної пошти для листування" 
            if (string.IsNullOrEmpty(statement.R023G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "MAIL" },
                    Text = "Розділ 2. Для заяви з типом \"Про взяття на облік\"повинен бути заповненим пункт 2.3 \"Адреса електронної пошти для листування\".",
                });
            }
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 3.1 "Прізвище" 
            if (string.IsNullOrEmpty(statement.R031G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "LASTNAME" },
                    Text = "Розділ 3. Для заяви з типом \"Про взяття на облік\" повинен бути заповненим пункт 3.1 \"Прізвище\".",
                });
            }
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 3.2 "Ім'я" 
            if (string.IsNullOrEmpty(statement.R032G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "FIRSTNAME" },
                    Text = "Розділ 3. Для заяви з типом \"Про взяття на облік\" повинен бути заповненим пункт 3.2 \"Ім'я\".",
                });
            }
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 3.4 "Контактний номер телефону"
            if (string.IsNullOrEmpty(statement.R034G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "PHONENUM" },
                    Text = "Розділ 3. Для заяви з типом \"Про взяття на облік\" повинен бути заповненим пункт 3.4 \"Контактний номер\u00A0телефону\".",
                });
            }
            // у разі подання заяви з типом "Про взяття на облік" повинен бути заповнений пункт 3.5 "Адреса електронної пошти" 
            if (string.IsNullOrEmpty(statement.R035G3S))
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "EMAIL" },
                    Text = "Розділ 3. Для заяви з типом \"Про взяття на облік\"повинен бути заповненим пункт 3.5 \"Адреса електронної\u00A0пошти\".",
                });
            }
        }
        //Заяви. У разі подання заяви з типом "Про взяття на облік" у пункті 2.4 повинно бути позначене одне поле.
        if (statement.H11 && statement.M241 == statement.M242)
        {
            // M241 equal to M242 means both or neither are marked, and under H11 exactly one must
            // be; both keys are listed because either could be the one to change.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "N3", "N4" },
                Text = "Розділ 2. У разі подання заяви з типом \"Про взяття на облік\" у пункті 2.4 повинно бути позначене одне поле.",
                ErrorCode = "st_1"
            });
        }
        //Заяви. У разі подання заяви "Про зняття з обліку", заявник заповнює лише розділ 5 Заяви.
        if (statement.H13)
        {
            // Gathers every filled field that H13 forbids, across the flags, text fields, address
            // parts and Tab1 cells, into one st_2 entry with all their keys instead of one entry
            // per field. For example, with only NAME and CITY filled, the entry lists NAME and
            // CITY.
            List<string> names = new List<string>();
            if (statement.H21) names.Add("TYPEF_1");
            if (statement.H22) names.Add("TYPEF_2");
            if (statement.H23) names.Add("TYPEF_3");
            if (statement.H24) names.Add("TYPEF_4");
            if (statement.M11) names.Add("N1");
            if (statement.M12) names.Add("N2");
            if (!string.IsNullOrEmpty(statement.R021G3S)) names.Add("EDRPOU");
            if (!string.IsNullOrEmpty(statement.R022G3S)) names.Add("NAME");
            if (!string.IsNullOrEmpty(statement.R023G3S)) names.Add("MAIL");
            if (statement.M241) names.Add("N3");
            if (statement.M242) names.Add("N4");
            if (!string.IsNullOrEmpty(statement.HZIP)) names.Add("ZIP");
            if (!string.IsNullOrEmpty(statement.HCOUNTRY)) names.Add("COUNTRY");
            if (!string.IsNullOrEmpty(statement.HREG)) names.Add("OBL");
            if (!string.IsNullOrEmpty(statement.HRAJ)) names.Add("RAYON");
            if (!string.IsNullOrEmpty(statement.HCITY)) names.Add("CITY");
            if (!string.IsNullOrEmpty(statement.HTSTREET)) names.Add("STREETCAT");
            if (!string.IsNullOrEmpty(statement.HSTREET)) names.Add("STREET");
            if (!string.IsNullOrEmpty(statement.HBUILD)) names.Add("DOM1");
            if (!string.IsNullOrEmpty(statement.HSHOT)) names.Add("DOM2");
            if (!string.IsNullOrEmpty(statement.HCORP)) names.Add("KORPUS");
            if (!string.IsNullOrEmpty(statement.HAPT)) names.Add("KVART");            
            if (!string.IsNullOrEmpty(statement.R031G3S)) names.Add("LASTNAME");
            if (!string.IsNullOrEmpty(statement.R032G3S)) names.Add("FIRSTNAME");
            if (!string.IsNullOrEmpty(statement.R033G3S)) names.Add("SURNAME");
            if (!string.IsNullOrEmpty(statement.R034G3S)) names.Add("PHONENUM");
            if (!string.IsNullOrEmpty(statement.R035G3S)) names.Add("EMAIL");

           
            // Tab1 cells are added with their row index, so a filled code in the third row adds
            // TAB1(2).TAB1_A3.
            for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                if (!string.IsNullOrEmpty(tab.T4RXXXXG2S))
                    names.Add($"TAB1({i}).TAB1_A2");
                if (!string.IsNullOrEmpty(tab.T4RXXXXG3S))
                    names.Add($"TAB1({i}).TAB1_A3");
                // T4RXXXXG4 is a nullable flag; only an explicit true counts as filled, so null
                // and false are both ignored.
                if (tab.T4RXXXXG4 != null)
                    if ((bool)tab.T4RXXXXG4)
                        names.Add($"TAB1({i}).TAB1_A4");
            }

            // The entry is added only when at least one forbidden field is filled, so a clean H13
            // statement gets no st_2 entry.
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "У разі подання заяви \"Про зняття з обліку\", заявник заповнює лише розділ 5 Заяви.",
                    ErrorCode = "st_2"
                });
            }
        }
        //Заяви. Розділ 1. Необхідно позначити одне з полів.
        if (statement.H11 || statement.H12)
        {
            // Under H11 or H12, exactly one of M11 and M12 must be marked; both or neither gives
            // st_3 with both keys. Later blocks branch on M11 and M12, so their results assume
            // this rule holds.
            if (statement.M11 == statement.M12)
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "N1", "N2" },
                    Text = "Розділ 1. Необхідно позначити одне з полів.",
                    ErrorCode = "st_3"
                });
            }
        }
        //Заяви. Розділ 5. У разі подання заяви "Про зняття з обліку", у пункті 5.2 необхідно позначити одну з підстав для зняття з обліку.
        if (statement.H13 && statement.M521 == statement.M522)
        {
            // The same both-or-neither test as st_3, applied to M521 and M522 under H13.
            errors.Add(new StatementProtocolError()
            {
                AttachmentId = 0,
                Type = ProtocolErrorType.Error,
                Names = new List<string>() { "N5", "N6" },
                Text = "Розділ 5. У разі подання заяви \"Про зняття з обліку\", у пункті 5.2 необхідно позначити одну з підстав для зняття з обліку.",
            });
        }
        //Заяви. Визначення: Розділ 5 заяви заповнюється лише у разі подання заяви "Про зняття з обліку". Описання: Коли вибрано "Про внесення змін та Про взяття на облік", а в розділі 5 - заповнено поляд. A_PFUREGNUM - 	Реєстраційний номер ПФУ A_PFUREGNUM_YN - ​У разі подання контролюючому органу звіту, у якому вказуються дані, що раніше не були надані контролюючому органу або містили помилки (неповні або недостовірні дані) і виявлення невідповідності...
        if (statement.H11 || statement.H12)
        {
            // This is the opposite of the H13 block above: under H11 or H12, any filled R051G1S or
            // R0521G1S, either of M521 and M522, or a filled Tab2 row is gathered into one st_5
            // entry.
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(statement.R051G1S)) names.Add("PFUNUM");
            if (statement.M521) names.Add("N5");
            if (statement.M522) names.Add("N6");
            if (!string.IsNullOrEmpty(statement.R0521G1S)) names.Add("N7");            
            // Tab2 keys follow the Tab1 pattern, TAB2(i).TAB2_A2 with i counted from zero.
            for (int i = 0; i < statement.Tab2.Count; i++)
            {
                DocStatementsTab2Model tab = statement.Tab2[i];
                if (!string.IsNullOrEmpty(tab.T5RXXXXG2S))
                    names.Add($"TAB2({i}).TAB2_A2");
            }
            // No entry when nothing is filled; with only M521 marked, for example, the entry lists
            // N5 alone.
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 5 заяви заповнюється лише у разі подання заяви \"Про зняття з обліку\".",
                    ErrorCode = "st_5"
                });
            }
        }

        //Заяви. Визначення:Розділ 4 заяви заповнюється лише у разі, якщо заявник подаватиме звіт про підзвітні рахунки за іншу Організацію - ПФУ, що не є юридичною особою. Описання:Коли вибрано Про взяття на облік або Про внесення змін та вони виконуються не для юридичної особи, а для неюридичної 
        if ((statement.H11 || statement.H12) && statement.M12)
        {
            // Applies when M12 is marked under H11 or H12: any filled Tab1 cell, including a true
            // T4RXXXXG4, goes into one st_5/1 entry.
            List<string> names = new List<string>();            
            for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                if (!string.IsNullOrEmpty(tab.T4RXXXXG2S))
                    names.Add($"TAB1({i}).TAB1_A2");
                if (!string.IsNullOrEmpty(tab.T4RXXXXG3S))
                    names.Add($"TAB1({i}).TAB1_A3");
                if (tab.T4RXXXXG4 != null)
                    if ((bool)tab.T4RXXXXG4)
                        names.Add($"TAB1({i}).TAB1_A4");
            }
            // An empty Tab1, or rows holding only empty values and non-true flags, produce nothing
            // here.
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 4 заяви заповнюється лише у разі, якщо заявник подаватиме звіт про підзвітні рахунки за іншу Організацію - ПФУ, що не є юридичною особою.",
                    ErrorCode = "st_5/1"
                });
            }
        }
        
        //Заяви. Визначення: Розділ 4 та В параметрах є ​Хоча б один Організація – ПФУ, один із яких буде перевірятись далі Описання: Звіт складений для Юридичної особи та вказана мінімум інформація про одного заявника

        if (statement.H11 && statement.M11)
        {
            // With M11 under H11, Tab1 must hold at least one row with both T4RXXXXG2S and
            // T4RXXXXG3S filled.
            List<string> names = new List<string>();
            // An empty table is reported against the two cells of row 0, the row that would have
            // to be added.
            if (statement.Tab1.Count == 0)
            {
                names.Add($"TAB1({0}).TAB1_A2");
                names.Add($"TAB1({0}).TAB1_A3");
            }
                // Each row missing a value adds its own key; for example, rows 0 and 2 with empty
                // codes give TAB1(0).TAB1_A3 and TAB1(2).TAB1_A3. T4RXXXXG4 is not required.
                for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                if (string.IsNullOrEmpty(tab.T4RXXXXG2S))
                    names.Add($"TAB1({i}).TAB1_A2");
                if (string.IsNullOrEmpty(tab.T4RXXXXG3S))
                    names.Add($"TAB1({i}).TAB1_A3");                
            }
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 4. Необхідно заповнити інформацію про Інші\u00A0Організації – ПФУ, за які заявник подає звіти про підзвітні рахунки.",
                    ErrorCode = "st_10"
                });
            }
        }

        //Заяви. Розділ 4. Виявлено дублікати значень.
        if (statement.H11 && statement.M11)
        {
            // Runs under the same condition as st_10; empty codes are skipped here because st_10
            // already reports them.
            List<string> names = new List<string>();
            for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                // A row is flagged when its non-empty code equals the code of another row with a
                // different Id, using an ordinal, case-sensitive comparison. Both rows of a pair
                // are listed: codes A, B, A give TAB1(0).TAB1_A3 and TAB1(2).TAB1_A3, while "ab"
                // and "AB" are not treated as duplicates.
                if (!string.IsNullOrEmpty(tab.T4RXXXXG3S) && statement.Tab1.FirstOrDefault(x => x.Id != tab.Id && string.Equals(x.T4RXXXXG3S, tab.T4RXXXXG3S)) != null)
                    names.Add($"TAB1({i}).TAB1_A3");
            }
            if (names.Any())
            {
                // All duplicated rows, across any number of distinct repeated codes, share this
                // single st_10/1 entry.
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 4. Виявлено дублікати значень.",
                    ErrorCode = "st_10/1"
                });
            }
        }
        //Заяви. Розділ 2. У разі подання заяви "Про внесення змін про Підзвітну Фінансову Установу (далі – ПФУ)" за іншу Організацію -ПФУ, заповнюється лише пункт 2.1. 
        if (statement.H12 && statement.M11)
        {
            // Under H12 with M11, only EDRPOU may be filled among the section 2 text fields; NAME
            // and MAIL are reported together if present.
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(statement.R022G3S)) names.Add("NAME");
            if (!string.IsNullOrEmpty(statement.R023G3S)) names.Add("MAIL");
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 2. У разі подання заяви \"Про внесення змін про Підзвітну Фінансову Установу (далі – ПФУ)\" за іншу Організацію -ПФУ, заповнюється лише пункт 2.1.",
                    ErrorCode = "st_25"
                });
            }
        }
        //Заяви Визначення: Розділ 4 і може бути тільки одна Організація в Розділ4 Описание: Редагуються звіти у яких вказана лише одна організація в Розділі 4
        if (statement.H12 && statement.M11)
        {
            // Two lists are built: names collects rows beyond the first and is reported as st_26,
            // and error26_1 collects a missing or incomplete first row and is reported as st_26_1.
            // Either, both or neither entry can be added.
            List<string> names = new List<string>();
            List<string> error26_1 = new List<string>();
            // No rows means the one required row is missing, so the cells of row 0 go into
            // error26_1.
            if (statement.Tab1.Count == 0)
            {

                error26_1.Add($"TAB1({0}).TAB1_A2");
                error26_1.Add($"TAB1({0}).TAB1_A3");
            }
            for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                // Every row after the first is flagged on all three cells, whatever they contain:
                // with three rows, rows 1 and 2 add six keys.
                if (i > 0)
                {
                    names.Add($"TAB1({i}).TAB1_A2");
                    names.Add($"TAB1({i}).TAB1_A3");
                    names.Add($"TAB1({i}).TAB1_A4");
                }
                else
                {

                    // Only row 0 is checked for content, and only T4RXXXXG2S and T4RXXXXG3S are
                    // required.
                    if (string.IsNullOrEmpty(tab.T4RXXXXG2S))
                        error26_1.Add($"TAB1({i}).TAB1_A2");
                    if (string.IsNullOrEmpty(tab.T4RXXXXG3S))
                        error26_1.Add($"TAB1({i}).TAB1_A3");
                }
            }
            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 4. Може бути вказана тільки одна Організація у разі подання заяви \"Про внесення змін про Підзвітну Фінансову Установу (далі – ПФУ)\" за іншу Організацію -ПФУ.",
                    ErrorCode = "st_26"
                });
            }
            if (error26_1.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = error26_1,
                    Text = "Розділ 4. Необхідно заповнити інформацію про Іншу Організацію – ПФУ, за яку заявник подає звіти про підзвітні рахунки.",
                    ErrorCode = "st_26_1"
                });
            }
        }

        //Заяви. Визначення: Розділ 2. Код за ЄДРПОУ Описание:Параметр A_ORGREGNUM - ​2-га частина для найменування - Податковий номер або його еквівалент Визначення:Розділ 4. Код за ЄДРПОУ Описание:Параметр T4RXXXXG2 – ​Податковий номер або його еквівалент ст_27 Якщо A_ORGREGNUM <> T4RXXXXG2
        if (statement.H12 && statement.M11)
        {
            // Under H12 with M11, the code in every filled Tab1 row must equal the part of R021G3S
            // after its first hyphen.
            List<string> names = new List<string>();

            // ids stays null when no suffix can be taken from R021G3S.
            string? ids = null;
            // A null R021G3S or one with no hyphen gives a null or one-element array, so EDRPOU is
            // flagged and ids stays null.
            string[]? inn = statement.R021G3S?.Split('-');
            if (inn == null || inn.Length < 2)
                names.Add("EDRPOU");
            else
            {
                // Blanking the first part leaves only the suffix: "12345678-AB1" splits to
                // ["12345678", "AB1"], becomes ["", "AB1"], and ids becomes "AB1".
                inn[0] = string.Empty;
                // Joining with no separator also drops any further hyphens, so "12345678-A-B"
                // yields "AB".
                ids = string.Join(string.Empty, inn);
                
            }

            for (int i = 0; i < statement.Tab1.Count; i++)
            {
                DocStatementsTab1Model tab = statement.Tab1[i];
                // string.Equals is ordinal and case-sensitive, so "ab1" does not match "AB1".
                // While ids is null, every filled row code differs from it and is flagged. Empty
                // codes are skipped here and are covered by st_26_1.
                if (!string.IsNullOrEmpty(tab.T4RXXXXG3S) && !string.Equals(tab.T4RXXXXG3S, ids))
                    names.Add($"TAB1({i}).TAB1_A3");
            }
            if (names.Any())
            {
                // EDRPOU is added once, so a row mismatch also highlights R021G3S, and a missing
                // suffix is not listed twice.
                if(!names.Contains("EDRPOU")) names.Add("EDRPOU");
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Друга частина Податкового (реєстраційного) номера в розділі 2 не відповідає коду в розділі 4."
                });
            }
        }

        //Заяви. Розділ 2. У пункті 2.4 не заповнено інформацію щодо поштової адреси.
        if (statement.M241)
        {
            // Runs whenever M241 is marked, whatever the statement type, and is reported as a
            // Warning rather than an Error.
            List<string> names = new List<string>();
            if (string.IsNullOrEmpty(statement.HZIP)) names.Add("ZIP");
            if (string.IsNullOrEmpty(statement.HCOUNTRY)) names.Add("COUNTRY");
            if (string.IsNullOrEmpty(statement.HREG)) names.Add("OBL");
            if (string.IsNullOrEmpty(statement.HRAJ)) names.Add("RAYON");
            if (string.IsNullOrEmpty(statement.HCITY)) names.Add("CITY");
            if (string.IsNullOrEmpty(statement.HTSTREET)) names.Add("STREETCAT");
            if (string.IsNullOrEmpty(statement.HSTREET)) names.Add("STREET");
            if (string.IsNullOrEmpty(statement.HBUILD)) names.Add("DOM1");
            // A count of eight means all eight required parts above are missing, so no address was
            // entered at all; then DOM2, KORPUS and KVART are highlighted too. When only some
            // parts are missing, just those parts are listed.
            if (names.Count == 8)
            {
                names.Add("DOM2");
                names.Add("KORPUS");
                names.Add("KVART");
            }
            if (names.Any())
            {
                // This is the Warning type; callers reading the list must check Type to tell it
                // from the blocking entries around it.
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Warning,
                    Names = names,
                    Text = "Розділ 2. У пункті 2.4 не заповнено інформацію щодо поштової адреси.",
                    ErrorCode = "st_102"
                });
            }
        }


        //Заяви. Визначення: Розділ 5 та Файли до Розділу 5 відсутні Описание: Редагуються звіти у яких не вказані файли для Розділу 5. Параметр простий - A_PFUREGNUM_YN_DESCR - ​у разі якщо у п. 5.2.(6) зазначено так, обов’язково повинен бути заповнений розділ 5, файли маю бути приєднані лише в описовій формі.
        if (statement.H13 && statement.M522)
        {
            // Under H13 with M522, every Tab2 row needs T5RXXXXG2S; the row check and the
            // attachment check below add separate entries that share code st_202.
            List<string> names = new List<string>();            
            for (int i = 0; i < statement.Tab2.Count; i++)
            {
                DocStatementsTab2Model tab = statement.Tab2[i];
                if (string.IsNullOrEmpty(tab.T5RXXXXG2S))
                    names.Add($"TAB2({i}).TAB2_A2");
            }
            
            // With no Tab2 rows at all, row 0 is flagged as the place to fill in.
            if (statement.Tab2.Count == 0)
                names.Add($"TAB2({0}).TAB2_A2");

            if (names.Any())
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = 0,
                    Type = ProtocolErrorType.Error,
                    Names = names,
                    Text = "Розділ 5. Відсутні копії документів або інформація в описовій формі, що обґрунтовують підставу для зняття з обліку.",
                    ErrorCode = "st_202"
                });
            }


            // This entry concerns the attachments as a whole, so it has a null AttachmentId and no
            // keys. It is added alongside the Tab2 entry when both are lacking.
            if(statement.Attachments == null || statement.Attachments.Count == 0)
            {
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = null,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>(),
                    Text = "Відсутні копії документів або інформація в описовій формі, що обґрунтовують підставу для зняття з обліку.",
                    ErrorCode = "st_202"
                });
            }
        }

        //Заяви. Розділ 6. Перевірка доданих документів
        for (int i = 0; i < statement.Attachments.Count; i++)
        {
            // Each attachment is checked on its own, and every entry carries a.Id so it belongs to
            // that document rather than to the statement.
            DocAttachmentStmtModel a = statement.Attachments[i];
            // The label numbers documents from 1 in list order, so the first attachment shows as
            // number 1. It is HTML and is put at the start of every text for this document.
            string num = $"<span class=\"fw-semibold\">Документ № {i+1}:</span>";
            // Requires at least one non-whitespace character: "   " fails and "  x  " passes.
            string baseRegex = @"^([\s]*[\S]+[\s]*)+$";
            // As with the statement date, a null or MinValue HFILL adds this REP_DATE entry, and
            // MinValue also adds the pre-1900 one below.
            if (a.HFILL == null || (a.HFILL != null && a.HFILL == DateTime.MinValue))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "REP_DATE" },
                    Text = $"{num} Значення елементу дата недопустиме. - Значення має недопустимий тип даних."
                });
            // Year 1900 passes and 1899 fails, the same boundary as CRDATE.
            if (a.HFILL != null)
            {
                if (a.HFILL.Value.Year < 1900)
                {
                    errors.Add(new StatementProtocolError()
                    {
                        AttachmentId = a.Id,
                        Type = ProtocolErrorType.Error,
                        Names = new List<string>() { "REP_DATE" },
                        Text = $"{num} Дата менше допустимої(1900)."
                    });
                }
            }
            // FILLDOC is checked for missing or MinValue further down, so a MinValue FILLDOC also
            // gets two N4 entries.
            if (a.FILLDOC != null)
            {
                if (a.FILLDOC.Value.Year < 1900)
                {
                    errors.Add(new StatementProtocolError()
                    {
                        AttachmentId = a.Id,
                        Type = ProtocolErrorType.Error,
                        Names = new List<string>() { "N4" },                        
                        Text = $"{num} Дата менше допустимої(1900).",
                    });
                }
            }
            // Zero and negative values are both rejected; any positive HNUM passes.
            if (a.HNUM == 0 || a.HNUM < 0)
    errors.Add(new StatementProtocolError()
    {
        AttachmentId = a.Id,
        Type = ProtocolErrorType.Error,
        Names = new List<string>() { "N1" },
                    Text = $"{num} Значення елементу номер недопустиме. - Значення має недопустимий тип даних."
                });
            // An empty name fails the first test, and a non-empty name made only of whitespace
            // fails baseRegex.
            if (string.IsNullOrEmpty(a.NAMEDOC) || !System.Text.RegularExpressions.Regex.IsMatch(a.NAMEDOC ?? "", baseRegex))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "N2" },
                    Text = $"{num} Значення елементу назва документу недопустиме. - Значення має недопустимий тип даних."
                });
            if (string.IsNullOrEmpty(a.NUMDOC) || !System.Text.RegularExpressions.Regex.IsMatch(a.NUMDOC ?? "", baseRegex))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "N3" },
                    Text = $"{num} Значення елементу номер документу недопустиме. - Значення має недопустимий тип даних."
                });
            if (a.FILLDOC == null || (a.FILLDOC != null && a.FILLDOC == DateTime.MinValue))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "N4" },
                    Text = $"{num} Значення елементу дата документу недопустиме. - Значення має недопустимий тип даних."
                });
            if (string.IsNullOrEmpty(a.HSTI))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "REP_DPANM" },
                    Text = $"{num} Значення елементу Найменування ДПА, куди подається звіт недопустиме. - Значення  має недопустимий тип даних."
                });
            if (string.IsNullOrEmpty(a.HNAME))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "FIRM_NAME" },
                    Text = $"{num} Значення елементу Найменування підприємства недопустиме. - Значення  має недопустимий тип даних."
                });
            if (string.IsNullOrEmpty(a.HTIN))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "FIRM_EDRPOU" },
                    Text = $"{num} Значення елементу код за ЄДРПОУ/реєстраційний номер облікової картки платника податків недопустиме. - Значення  має недопустимий тип даних."
                });
            // R01G1S can get two entries: an Error here if it is empty or blank, and the Warning
            // below if it is non-empty but holds other characters.
            if (string.IsNullOrEmpty(a.R01G1S) || !System.Text.RegularExpressions.Regex.IsMatch(a.R01G1S ?? "", baseRegex))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "N8" },
                    Text = $"{num} Значення елементу Назва файлу недопустиме. - Значення  має недопустимий тип даних."
                });
                // This is a separate statement and runs for every attachment. It allows 1 to 256
                // characters drawn from word characters, hyphen, dot, space and the listed
                // Cyrillic letters: "scan 1.pdf" passes, while "scan(1).pdf" gets the Warning. A
                // name over 256 characters also gets it.
                if (!string.IsNullOrEmpty(a.R01G1S) && !System.Text.RegularExpressions.Regex.IsMatch(a.R01G1S ?? "", @"^[\w\-. А-Яа-яІіЇїҐґЄє]{1,256}$"))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Warning,
                    Names = new List<string>() { "N8" },
                    Text = $"{num} Ім'я файлу може містити лише букви, цифри, пробіл, крапку та тире."
                });

            // Like HSTI, HNAME and HTIN, HBOS is only checked for presence, with no pattern
            // applied.
            if (string.IsNullOrEmpty(a.HBOS))
                errors.Add(new StatementProtocolError()
                {
                    AttachmentId = a.Id,
                    Type = ProtocolErrorType.Error,
                    Names = new List<string>() { "FIRM_RUK" },
                    Text = $"{num} Значення елементу Керівник підприємства недопустиме. - Значення  має недопустимий тип даних."
                });            
        }

        // The list converts implicitly to a successful Result, so an empty list means nothing was
        // found, and callers separate blocking Errors from Warnings by each entry's Type.
        return errors;
    }



}

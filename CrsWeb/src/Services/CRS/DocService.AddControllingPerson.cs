/*
 * Inserts one controlling-person row into CRS_CTRL_PERSON with its type, birth details and a flag
 * for whether the data came from 701. The generated ID is read back through an output parameter
 * and passed to AddIndividualRepDataAsync, so the individual's details are stored against the new
 * row. All work runs on the caller's connection and transaction, so the caller decides commit or
 * rollback.
 */
using System.Data;
using ComponentsCommon.Interfaces;
using System.Linq.Expressions;
using CrsWeb.Models.Doc;
using Dapper;

namespace CrsWeb.Services.CRS
{
	public partial class DocService : IDocService
	{
		private async Task AddCtrlgPersonRepDataAsync(ControllingPerson person, long? accRepId, IDbConnection connect, IDbTransaction trn)
		{
			// Every placeholder name here must match a key added to parametrs below, because
			// Dapper binds by name.
			string SQL =
					$@"INSERT INTO CRS_CTRL_PERSON 
                                (CTRL_PERSON_TYPE, 
                                 BIRTH_DATE, BIRTH_CITY, BIRTH_CITY_SUBENTITY, BIRTH_COUNTRY_CODE, BIRTH_FORMER_COUNTRY_NAME, 
                                 ACCOUNT_REPORTS_ID, ISFROM701)
                               VALUES({_db.Param("CTRL_PERSON_TYPE")},
                               {_db.Param("BIRTH_DATE")}, {_db.Param("BIRTH_CITY")}, {_db.Param("BIRTH_CITY_SUBENTITY")}, {_db.Param("BIRTH_COUNTRY_CODE")}, 
							   {_db.Param("BIRTH_FORMER_COUNTRY_NAME")}, {_db.Param("ACCOUNT_REPORTS_ID")}, {_db.Param("ISFROM701")}) 
                               {_db.Returning("ID")}";
			DynamicParameters parametrs = new DynamicParameters();
			// 704.1: Добавляем выходной параметр для получения сгенерированного ID
			parametrs.Add("ID", dbType: DbType.Int64, direction: ParameterDirection.Output);
			// A null CtrlgPersonTypeValue is stored as a null column value rather than throwing.
			parametrs.Add("CTRL_PERSON_TYPE", person.CtrlgPersonTypeValue?.ToString());
			
			parametrs.Add("ACCOUNT_REPORTS_ID", accRepId);
			// 704.1, 704.8: Добавляем ISFROM701 — признак данных из 701 (1) или из карты приложения (0)
			parametrs.Add("ISFROM701", person.IsFrom701 ? 1 : 0);

			// Each branch below adds all five birth parameters, using null where data is absent,
			// so the INSERT always has every binding it names.
			if (person.Individual != null && person.Individual.BirthInfo != null)
			{
				// The date is stored only when BirthDateSpecified is true; otherwise null is
				// stored even if BirthDate holds a value.
				parametrs.Add("BIRTH_DATE", person.Individual.BirthInfo.BirthDateSpecified ? person.Individual.BirthInfo.BirthDate : null);
				parametrs.Add("BIRTH_CITY", person.Individual.BirthInfo.City);
				parametrs.Add("BIRTH_CITY_SUBENTITY", person.Individual.BirthInfo.CitySubentity);
				
				if (person.Individual.BirthInfo.CountryInfo != null)
				{
					// The country code wins: if both a code and a former name are set, only the
					// code is stored and the former name is stored as null.
					if (person.Individual.BirthInfo.CountryInfo.CountryCode != null)
					{
						parametrs.Add("BIRTH_COUNTRY_CODE", person.Individual.BirthInfo.CountryInfo.CountryCode.ToString());
						parametrs.Add("BIRTH_FORMER_COUNTRY_NAME", null);
					}
					else if (!String.IsNullOrEmpty(person.Individual.BirthInfo.CountryInfo.FormerCountryName))
					{
						parametrs.Add("BIRTH_COUNTRY_CODE", null);
						parametrs.Add("BIRTH_FORMER_COUNTRY_NAME", person.Individual.BirthInfo.CountryInfo.FormerCountryName);
					}
					else
					{
						parametrs.Add("BIRTH_COUNTRY_CODE", null);
						parametrs.Add("BIRTH_FORMER_COUNTRY_NAME", null);
					}
				}
				else
				{
					parametrs.Add("BIRTH_COUNTRY_CODE", null);
					parametrs.Add("BIRTH_FORMER_COUNTRY_NAME", null);
				}
			}
			else
			{
				parametrs.Add("BIRTH_DATE", null);
				parametrs.Add("BIRTH_CITY", null);
				parametrs.Add("BIRTH_CITY_SUBENTITY", null);
				parametrs.Add("BIRTH_COUNTRY_CODE", null);
				parametrs.Add("BIRTH_FORMER_COUNTRY_NAME", null);
			}

			// 704.1: Получаем ID вставленной записи через выходной параметр
			await connect.ExecuteAsync(SQL, parametrs, trn);
			// The output ID is read only after ExecuteAsync has run.
			long id = parametrs.Get<long>("ID");

			// When there is no Individual, only the controlling-person row is written.
			if (person.Individual != null)
			{
				await AddIndividualRepDataAsync(person.Individual, null, id, connect, trn);
			}
		}
	}
}

/*
 * Financial institution kinds run in steps of ten from Default, which is 0, to 40. Each
 * Description holds a Ukrainian label.
 */
using System.ComponentModel;

namespace CrsWeb.Models.Statement;

public enum CrsTypeFI
{
    [Description("Невизначено")] Default = 0,
    [Description("Депозитарна Установа")] DepositoryInst = 10,
    [Description("Кастодіальна Установа")] CastidialInst = 20,
    [Description("Визначена Страхова Компанія")] InsuranceCo = 30,
    [Description("Інвестиційна Компанія")] InvestmentCo = 40,
}

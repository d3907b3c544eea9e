/*
 * Report statuses run in steps of ten from 0 to 60, and each Description holds a Ukrainian label.
 * The values are explicit, so reordering the members leaves every stored number unchanged.
 */
using System.ComponentModel;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Статус звіту в картотеці
/// </summary>
public enum CrsReportStatusType
{
    [Description("В обробці")] InProcessing = 0,
    [Description("Відхилено")] Rejected = 10,
    [Description("Актуальний")] Actual = 20,
    [Description("Актуальний з зауваженнями")] ActualWithComments = 30,
    [Description("Неактуальний")] Irrelevant = 40,
    [Description("Сформовано в пакет")] FormedIntoPackage = 50,
    [Description("Прийнято з простроченням")] AcceptedWithDelay = 60,
}

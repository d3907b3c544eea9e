namespace CrsWeb.Models.Doc;

/// <summary>
/// Інформація для перевірки доступу
/// </summary>
public class DocInfoForAccessCheck
{
    /// <summary>
    /// Document id whose owner fields are checked against the user's organisation codes.
    /// </summary>
    public long Id { get; set; }

    /// <summary>Код ДПІ (OTKR)</summary>
    public long OrgMainCode { get; set; }

    /// <summary>Код ПФУ (REGN/RAEM)</summary>
    public long OrgPFUCode { get; set; }

    /// <summary>Код ТІН (PodType.INN)</summary>
    public string SendingCompanyIN { get; set; }
}

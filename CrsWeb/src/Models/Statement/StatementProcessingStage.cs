using CrsWeb.Models.Docs;

namespace CrsWeb.Models.Statement;

/// <summary>
/// Stages of a statement before it is sent, as kept in its status (the ReportStatus numbers).
/// </summary>
public enum StatementProcessingStage
{
    NoProcessing = (int)ReportStatus.New,
    Error = (int)ReportStatus.Erroneous,
    FormedWithErrors = (int)ReportStatus.Erroneous,
    FormedCorrect = (int)ReportStatus.Ready
}

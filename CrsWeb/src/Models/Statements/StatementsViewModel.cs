/*
 * Row for a list of statements, holding ids, names, type, status, editor, change date and
 * attachment count. The type and status are also exposed as description texts.
 */
using ComponentsCommon.Extensions;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statement;

namespace CrsWeb.Models.Statements
{
	public class StatementsViewModel
	{
		public long? StatementId { get; set; }
		public long? DecisionId { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public string NamePFU { get; set; }
		public DocStmtType? Type { get; set; }
		/// <summary>
		/// Null when Type is null; otherwise the enum's description text from GetDescription.
		/// </summary>
		public string TypeName => Type != null ? ((DocStmtType)Type).GetDescription() : null;
		public DateTime ChangeDate { get; set; }
		public string Editor { get; set; }
		public ReportStatus Status { get; set; }
		/// <summary>
		/// Always computed from Status, which is a non-nullable enum.
		/// </summary>
		public string StateName => Status.GetDescription();
		public string EdrpouSender { get; set; }
		public bool IsDeleted { get; set; }
		public string? SendingCompanyIn { get; set; }
		public int AttachmentsCount { get; set; }
	}
}

using ComponentsCommon.Interfaces;

namespace CrsWeb.Data;
public partial class NoneDb : IDb
{
	/// <summary>
	/// Identifies this IDb implementation to callers as backed by no database engine.
	/// </summary>
	public RDBMS DbKind => RDBMS.None;
}

/*
 * Three report routes: InRep is 0, InPkg is 1 and OutPkg is 2.
 */
namespace CrsWeb.Models.Doc;

public enum CrsReportRouteType
{
    InRep = 0,
    InPkg = 1,
    OutPkg = 2
}

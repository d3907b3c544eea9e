/*
 * Six document groups, numbered 0 to 5, with All as 0.
 */
namespace CrsWeb.Models.Docs;

public enum DocsGroup
{
    All = 0,
    New = 1,
    Enroute = 2,
    Accepted = 3,
    Canceled = 4,
    Deleted = 5,
}

/*
 * Carries a numeric code, a display name and an access flag, with no logic of its own.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Text.Json.Serialization;

namespace CrsWeb.Models.Org;

public class OrgPfuTreeViewModel
{
    public long Code { get; set; }
    public string Name { get; set; }
    public bool Access { get; set; }
}

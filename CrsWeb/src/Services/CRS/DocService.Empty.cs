using System.Text.Json;
using CrsWeb.Extensions;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using Dapper;
using Ardalis.Result;
using CrsWeb.Services;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
    }
}

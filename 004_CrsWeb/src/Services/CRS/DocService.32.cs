using System.Text.Json;
using CrsWeb.Extensions;
using CrsWeb.Httpd.File;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using Dapper;
using CrsWeb.Database;
using Ardalis.Result;
using CrsWeb.Models.File;
using CrsWeb.Extensions.Validation;
using CrsWeb.Models.Security.Crypto;
using CrsWeb.Security.Services.Interface;
using CrsWeb.Services;
using CrsWeb.Services.Interfaces;
using CrsWeb.Camunda;
using CrsWeb.Models.Info;
using CrsWeb.Models.NotificationRegistration;
using CrsWeb.Models.ReplyFsm;
using CrsWeb.Models.Reply;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
    }
}

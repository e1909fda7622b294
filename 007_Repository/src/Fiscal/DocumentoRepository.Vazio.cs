using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Models.Movimentacao;
using Repository.Movimentacao;
using Repository.Seguranca;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Transactions;
using Dapper;
using FiscalBr.Common;
using NFe.Classes;
using RestSharp;
using Business.Movimentacao;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using System.Data.SqlClient;
using Integration;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Models.Fiscal.Documento>
    {
        
    }
}

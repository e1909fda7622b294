using Infra.Integracao;
using Infra.Resource;
using Location.Library.NFePrime;
using Models;
using Models.DTO.Fiscal;
using Models.Fiscal;
using Models.Model;
using Models.Seguranca;
using Models.ViewModel;
using Models.Movimentacao;
using Models.Report;
using Repository.Movimentacao;
using Infra.Enumerador;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using Repository.Seguranca;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Transactions;
using Dapper;
using FiscalBr.Common;
using NFe.Classes;
using RestSharp;
using Rabbit;
using Business.Integracao.Financeiro;
using Integration.Integracao;
using DAL.Seguranca;
using DAL.SQLServer;
using DAL.Movimentacao;
using Business.Fiscal;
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

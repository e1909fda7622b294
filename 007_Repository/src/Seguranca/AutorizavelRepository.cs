/*
 * Reads authorizable entries and shapes them, along with users and permission groups, into
 * anonymous objects for serialization. Navigation properties that are dereferenced are checked for
 * null first, with empty strings in their place.
 */
using Models;
using Models.Seguranca;
using Infra.Resource;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace Repository.Seguranca
{
    public class AutorizavelRepository : GenericRepository<Autorizavel>
    {
        public AutorizavelRepository(EntitiesContext context)
          : base(context)
        {
        }

        public List<Autorizavel> ObterTodosComInclude()
        {
            // Include loads each entry's Autorizacao collection in the same query, so it is
            // already filled when the entries are passed to GetJson.
            return context.Autorizavel.Include(i => i.Autorizacao).ToList();
        }

        public object GetJson(List<Autorizavel> objetos)
        {
            // Autorizacao is passed through as the entity collection itself rather than projected,
            // so its shape follows the Autorizacao entity.
            return objetos.Select(i => new { ID = i.ID, GUID = i.GUID, Nome = i.Nome, Autorizacao = i.Autorizacao, Chave = i.Chave, ModuloID = i.ModuloID, Tipo = i.Tipo, Movimentacao = i.Movimentacao, Titular = i.Titular, InclusaoFormatado = i.InclusaoFormatado, EdicaoFormatado = i.EdicaoFormatado });
        }

        public object GetJsonUsuarios(List<Usuario> objetos)
        {
            // Pessoa and Estabelecimento may be null; their GUID and name fields then come out as
            // empty strings.
            return objetos.Select(i => new { Id = i.Id, GUID = i.GUID, InclusaoFormatado = i.InclusaoFormatado, EdicaoFormatado = i.EdicaoFormatado, GrupoPermissaoID = i.GrupoPermissaoID, Nome = i.Nome, EmpresaID = i.EmpresaID, EstabelecimentoID = i.EstabelecimentoID, Ativo = i.Ativo, CNPJ = i.CNPJ, PessoaID = i.PessoaID, PessoaGUID = i.Pessoa != null ? i.Pessoa.GUID.ToString() : "", PessoaApelidoOuNome = i.Pessoa != null ? i.Pessoa.ApelidoOuNome : "", PhoneNumber = i.PhoneNumber, PhoneNumberConfirmed = i.PhoneNumberConfirmed, Portal = i.Portal, ResponsavelEmpresa = i.ResponsavelEmpresa, Rota = i.Rota, Tela = i.Tela, Email = i.Email, EmailConfirmed = i.EmailConfirmed, TwoFactorEnabled = i.TwoFactorEnabled, LockoutEnabled = i.LockoutEnabled, LockoutEndDateUtc = i.LockoutEndDateUtc, AccessFailedCount = i.AccessFailedCount, UserName = i.UserName, EstabelecimentoGUID = i.Estabelecimento != null ? i.Estabelecimento.GUID.ToString() : "" });
        }
        public object GetJsonGrupoPermissao(List<GrupoPermissao> objetos)
        {
            // Access hours use the formatted properties rather than the raw values.
            return objetos.Select(i => new { Id = i.Id, Name = i.Name, Descricao = i.Descricao, AcessoDomingo = i.AcessoDomingo, AcessoQuarta = i.AcessoQuarta, AcessoQuinta = i.AcessoQuinta, AcessoSabado = i.AcessoSabado, AcessoSegunda = i.AcessoSegunda, AcessoSexta = i.AcessoSexta, AcessoTerca = i.AcessoTerca, AcessoHoraFim = i.AcessoHoraFimFormatado, AcessoHoraInicio = i.AcessoHoraInicioFormatado });
        }
    }
}

/*
 * Manages database registration records: a lookup by GUID, active rows sorted by name, a
 * name-sorted combo box query, and saving. Connection strings are stored encoded with
 * Cryptography.Codificar and read back through GetConexao, which decodes them. Saving requires the
 * permission on the view route, creates or updates by ID, and rethrows any failure as a plain
 * Exception that carries the formatted message.
 */
using Infra.Security;
using Models;
using Models.Gerencia;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Validation;
using System.Linq;
using System.Transactions;
using ViewModels.Componente;

namespace Repository.Movimentacao
{
    public class BaseDadosRepository : GenericRepository<BaseDados>
    {
        public BaseDadosRepository(EntitiesContext context)
            : base(context)
        {
        }

        public BaseDados ObterPorGuid(Guid guid)
        {
            // Returns null when no record has this GUID.
            return (from x in context.BaseDados
                    where x.GUID == guid
                    select x).FirstOrDefault();
        }

        public IList<BaseDados> ObterTodosAtivo()
        {
            return (from w in context.BaseDados
                    where w.Ativo == true
                    orderby w.Nome
                    select w).ToList();
        }

        public IEnumerable<ComboBoxGrandeID> ObterComboBox()
        {
            // The query is returned unexecuted, so the sorting and the database call happen when
            // the caller enumerates it.
            var query =
                from s in context.BaseDados
                select new ComboBoxGrandeID { id = s.ID, nome = s.Nome };
            return query.OrderBy(o => o.nome);
        }

        public string GetConexao(string conexao)
        {
            return Cryptography.Decodificar(conexao);
        }

        public void Salvar(BaseDados baseDados, Usuario usuario)
        {
            try
            {
                AutorizacaoRepository autorizacaoRepository = new AutorizacaoRepository(context);

                if (!autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Gerencia/BaseDados/Visualizar", ""))
                {
                    throw new Exception("Atenção: Você não tem autorização para esta ação");
                }
                if (baseDados.ID == 0)
                {
                    // A new record's connection string is encoded once before it is inserted
                    // through Novo.
                    baseDados.Conexao = Cryptography.Codificar(baseDados.Conexao);
                    Novo(baseDados, usuario);
                }
                else
                {
                    BaseDados baseDadosAlterar = ObterPorId(baseDados.ID);
                    baseDadosAlterar.Ativo = baseDados.Ativo;
                    baseDadosAlterar.Nome = baseDados.Nome;
                    baseDadosAlterar.QtdeClientes = baseDados.QtdeClientes;
                    // The stored value is already encoded, so a client that sends the stored
                    // encoded value back unchanged does not get it encoded a second time.
                    if (baseDadosAlterar.Conexao != baseDados.Conexao)
                    {
                        baseDadosAlterar.Conexao = Cryptography.Codificar(baseDados.Conexao);
                    }
                    context.SaveChanges(usuario);
                }
            }
            catch (Exception err)
            {
                // Any failure, including the authorization one above, reaches the caller as a new
                // Exception whose message comes from InnerException.Exception.
                throw new Exception((Infra.Resource.InnerException.Exception(err, false)));
            }
        }
    }
}

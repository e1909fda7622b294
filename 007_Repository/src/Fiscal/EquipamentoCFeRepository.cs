/*
 * Stores and reads CFe equipment records for one company, keeping every lookup and update inside
 * the caller's EmpresaID. Salvar runs inside a database transaction. A record with ID 0 is created
 * after a "/Fiscal/EquipamentoCFe/Novo" permission check. Any other ID is loaded by ID and
 * company, checked against "/Fiscal/EquipamentoCFe/Editar", and has its editable fields copied
 * over. GetJson turns loaded entities into anonymous objects for serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Infra;
using Repository.Seguranca;
using System.Data.Entity;

namespace Repository.Fiscal
{
    public class EquipamentoCFeRepository : GenericRepository<EquipamentoCFe>
    {
        public EquipamentoCFeRepository(EntitiesContext context) : base(context) { }

        /// <summary>
        /// AsNoTracking means the returned entity is not attached to the context, so changing it
        /// and calling SaveChanges writes nothing. It returns null when the ID belongs to another
        /// company.
        /// </summary>
        public EquipamentoCFe ObterPorIdDetachado(long id, int empresaId)
        {
            return context.EquipamentoCFe.AsNoTracking().Where(x => x.ID == id && x.EmpresaID == empresaId).FirstOrDefault();
        }

        /// <summary>
        /// The entity's current values are overwritten with the database row. Automatic change
        /// detection is switched off only for the Reload call and then switched back on.
        /// </summary>
        public EquipamentoCFe Reload(EquipamentoCFe item)
        {
            context.Configuration.AutoDetectChangesEnabled = false;
            context.Entry(item).Reload();
            context.Configuration.AutoDetectChangesEnabled = true;
            return item;
        }

        /// <summary>
        /// The query is deferred: it runs against the context each time the result is enumerated,
        /// not when the method returns.
        /// </summary>
        public IEnumerable<EquipamentoCFe> ObterPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.EquipamentoCFe.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId);
        }

        /// <summary>
        /// Returns null when the establishment has no equipment. When it has several, one arbitrary
        /// match is returned, because no ordering is applied.
        /// </summary>
        public EquipamentoCFe ObterPorEstabelecimento(long estabelecimentoId, Usuario usuario)
        {
            return context.EquipamentoCFe.Where(x => x.EmpresaID == usuario.EmpresaID && x.EstabelecimentoID == estabelecimentoId).FirstOrDefault();
        }

        public void Salvar(EquipamentoCFe equipamento, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The value is forced before either branch, so the Ambiente copy in the edit
                    // path also stores 1, whatever the caller sent.
                    equipamento.Ambiente = 1;

                    AutorizacaoRepository autorizacaoRepo = new AutorizacaoRepository(context);
                    if (equipamento.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/EquipamentoCFe/Novo"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        equipamento.EmpresaID = usuario.EmpresaID;
                        Novo(equipamento, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/EquipamentoCFe/Editar"))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }

                        // The company filter makes another company's ID surface as "Registro não
                        // encontrado" rather than allowing a cross-company edit.
                        EquipamentoCFe bd = context.EquipamentoCFe.Where(x => x.ID == equipamento.ID && x.EmpresaID == usuario.EmpresaID).FirstOrDefault();
                        if (bd == null)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        // Only these fields change. EmpresaID, GUID and EmProcessamento on the
                        // stored row are kept.
                        bd.Nome = equipamento.Nome;
                        bd.Modelo = equipamento.Modelo;
                        bd.Ambiente = equipamento.Ambiente;
                        bd.CaminhoLog = equipamento.CaminhoLog;
                        bd.CaminhoDLL = equipamento.CaminhoDLL;
                        bd.PaginaDeCodigo = equipamento.PaginaDeCodigo;
                        bd.UTF8 = equipamento.UTF8;
                        bd.VersaoDadosEntrada = equipamento.VersaoDadosEntrada;
                        bd.MFEIntegradorInput = equipamento.MFEIntegradorInput;
                        bd.MFEIntegradorOutput = equipamento.MFEIntegradorOutput;
                        bd.MFEIntegradorTimeout = equipamento.MFEIntegradorTimeout;
                        bd.Assinatura = equipamento.Assinatura;
                        bd.NumeroSerial = equipamento.NumeroSerial;
                        bd.CodigoAtivacao = equipamento.CodigoAtivacao;
                        bd.EstabelecimentoID = equipamento.EstabelecimentoID;
                        bd.Fabricante = equipamento.Fabricante;
                        context.SaveChanges(usuario);
                    }

                    // Any exception thrown before this line skips the commit, so disposing the
                    // transaction rolls back the work.
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Every failure, including the authorization and not-found messages, is
                    // rethrown as a plain Exception whose message comes from
                    // InnerException.Exception.
                    throw new Exception(Infra.Resource.InnerException.Exception(e));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// An ID that is not found for the user's company is ignored silently. No transaction and
        /// no permission check are used here.
        /// </summary>
        public void SalvarEmProcessamento(long id, bool emProcessamento, Usuario usuario)
        {
            var equipamento = context.EquipamentoCFe.Where(f => f.ID == id && f.EmpresaID == usuario.EmpresaID).FirstOrDefault();
            if (equipamento != null)
            {
                equipamento.EmProcessamento = emProcessamento;
                context.SaveChangesBasic();
            }
        }

        /// <summary>
        /// Each entity must have Estabelecimento loaded and non-null, because its GUID is read and
        /// converted to a string.
        /// </summary>
        public object GetJson(List<EquipamentoCFe> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.InclusaoFormatado,
                i.EdicaoFormatado,
                i.GUID,
                i.EmpresaID,
                i.EstabelecimentoID,
                i.Modelo,
                i.Ambiente,
                i.CaminhoLog,
                i.CaminhoDLL,
                i.PaginaDeCodigo,
                i.UTF8,
                i.VersaoDadosEntrada,
                i.MFEIntegradorInput,
                i.MFEIntegradorOutput,
                i.MFEIntegradorTimeout,
                i.Assinatura,
                i.NumeroSerial,
                i.CodigoAtivacao,
                Estabelecimento = i.Estabelecimento.GUID.ToString(),
                i.Fabricante,
            });
        }
    }
}

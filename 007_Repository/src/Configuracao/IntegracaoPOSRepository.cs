/*
 * Keeps POS terminal integration records for a company's establishments and syncs them with the
 * Stone payment services. Salvar validates the record, optionally checks permissions, and inserts
 * or updates it. If the record is active, it finds the Stone establishment by CNPJ and links the
 * terminal serial number, storing the reference Stone returns. If it is inactive, it deactivates
 * the stored reference and clears it. All of these writes share one database transaction, and any
 * error is rethrown with a message built by InnerException.Exception. GetJson shapes a list of
 * records for JSON output.
 */
using Infra.Resource;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Models;
using Models.Configuracao;
using Models.Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Dapper;
using ViewModels.Componente;
using Integration.Pagamentos.Stone.Services;
using Integration.Pagamentos.Stone.Models.Payloads;
using System.Dynamic;
using Integration.Pagamentos.Stone.Models.Responses;
using Integration.Pagamentos.Stone.Models.List;
using Repository.Seguranca;

namespace Repository.Configuracao
{
    public class IntegracaoPOSRepository : GenericRepository<IntegracaoPOS>
    {
        public IntegracaoPOSRepository(Models.EntitiesContext context) : base(context) { }

        /// <summary>
        /// Returns tracked entities for one company and one establishment, sorted by Nome and
        /// loaded into a list.
        /// </summary>
        public List<IntegracaoPOS> ObterTodosPorEstabelecimento(long empresaId, long estabelecimentoId)
        {
            return this.context.IntegracaoPOS
                             .Where(w =>  w.EmpresaID == empresaId && w.EstabelecimentoID == estabelecimentoId)
                             .OrderBy(o => o.Nome)
                             .ToList();

        }        

        public void Salvar(IntegracaoPOS integracao, Usuario usuario, bool validaAutorizacoes = false)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The checks run before any permission check or write, so invalid input fails
                    // with nothing saved.
                    if (string.IsNullOrEmpty(integracao.Nome))
                    {
                        throw new Exception("Campo Nome Obrigatório");
                    }

                    if (integracao.EstabelecimentoID == 0)
                    {
                        throw new Exception("Campo Estabelecimento Obrigatório");
                    }

                    // Only Tipo 0 requires EstabelecimentoCodigo and Codigo. Other Tipo values
                    // skip both checks.
                    if (integracao.Tipo == 0 && string.IsNullOrEmpty(integracao.EstabelecimentoCodigo))
                    {
                        throw new Exception("Informe o STONECODE referente ao seu estabelecimento");
                    }
                    if (integracao.Tipo == 0 && string.IsNullOrEmpty(integracao.Codigo))
                    {
                        throw new Exception("Nenhum código identificador do estabelecimento configurado, Inicie o procediemnto de cadastro novamente");
                    }

                    // The authorization repository shares this context, so its reads happen inside
                    // the same open transaction.
                    var autorizacaoRepository = new AutorizacaoRepository(context);
                    if (integracao.ID == 0)
                    {
                        // Permissions are checked only when validaAutorizacoes is true. A new
                        // record and an edit are checked against different paths.
                        if (validaAutorizacoes && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/IntegracaoPOS/Novo", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }
                        integracao.EmpresaID = usuario.EmpresaID;

                        // A new record is always set active, so it always goes through the linking
                        // branch below. That branch uses integracao.ID, so it relies on the ID the
                        // record holds after Novo.
                        integracao.Ativo = true;
                        Novo(integracao, usuario);
                    }
                    else
                    {
                        if (validaAutorizacoes && !autorizacaoRepository.Autorizar(usuario.GrupoPermissaoID, "/Movimentacao/IntegracaoPOS/Editar", ""))
                        {
                            throw new Exception("Atenção: Você não tem autorização para esta ação");
                        }                        

                        // The lookup is scoped to the user's company, so a record from another
                        // company reads as not found.
                        var model = this.context.IntegracaoPOS
                            .FirstOrDefault(p => p.ID == integracao.ID && p.EmpresaID == usuario.EmpresaID);
                        if (model == null)
                        {
                            throw new Exception("Registro não encontrado");
                        }
                        model.EmpresaID = usuario.EmpresaID;
                        model.EstabelecimentoID = integracao.EstabelecimentoID;
                        model.Nome = integracao.Nome;
                        model.Ativo = integracao.Ativo;
                        model.Tipo= integracao.Tipo;
                        model.EstabelecimentoCodigo = integracao.EstabelecimentoCodigo;
                        model.Codigo = integracao.Codigo;
                        model.NumeroSerialPOS = integracao.NumeroSerialPOS;
                        context.SaveChanges(usuario);
                    }

                   

                    // This tests the incoming integracao.Ativo, not the stored model. On an edit,
                    // the flag sent by the caller decides whether the terminal is linked or
                    // unlinked.
                    if (integracao.Ativo)
                    {
                        var establishmentService = new StoneEstablishmentService();
                        // The first page is fetched without a page number, and its page_amount
                        // tells how many further pages the loop below requests.
                        StoneEstablishmentsListResponse dadosEstabelecimento = establishmentService.GetEstablishments();
                        // The list comes in pages; the later ones join the first page's list, so
                        // the CNPJ match below sees every establishment of the account.
                        for (int pagina = 2; pagina <= dadosEstabelecimento.page_amount; pagina++)
                        {
                            dadosEstabelecimento.establishments.AddRange(establishmentService.GetEstablishments(pagina).establishments);
                        }

                        // The establishment is loaded when its navigation property is empty,
                        // because the CNPJ match below needs it.
                        if (integracao.Estabelecimento == null) { 
                            integracao.Estabelecimento = context.Estabelecimento.FirstOrDefault(p => p.ID == integracao.EstabelecimentoID);
                        }
                                           

                        // A Stone establishment matches only when its document equals the unmasked
                        // CNPJ and it is active. With no match, nothing is linked, no error is
                        // raised, and the transaction still commits.
                        if (dadosEstabelecimento.establishments.Any(p => p.document == integracao.Estabelecimento.CNPJCompletoSemMascara && p.establishment_is_active)) { 

                            var dadosEstabelecimentoStone = dadosEstabelecimento.establishments.FirstOrDefault(p => p.document == integracao.Estabelecimento.CNPJCompletoSemMascara && p.establishment_is_active);
                            if (dadosEstabelecimentoStone != null) {

                                StonePosService posService = new StonePosService();                               
                                // The terminal list is requested with the Stone establishment id,
                                // not the local EstabelecimentoID.
                                StonePosListResponse listaPos = posService.GetPosList(dadosEstabelecimentoStone.id);

                                // If the list call fails, the terminal is left unlinked without an
                                // error.
                                if (listaPos.success)
                                {
                                    // A null list, or one without this serial number, leads to
                                    // activating the terminal. If the serial is already listed,
                                    // its existing reference is copied instead.
                                    if (listaPos.available_pos_list == null || !listaPos.available_pos_list.Any(p => p.pos_serial_number == integracao.NumeroSerialPOS))
                                    {

                                        // Cashier and PDV numbers both carry the local record ID
                                        // as text. For example, ID 42 sends "42" for each.
                                        var resultPosService = posService.ActivePos(new RegisterPos() { cashier_number = integracao.ID.ToString(), pdv_number = integracao.ID.ToString(), pos_serial_number_to_link = integracao.NumeroSerialPOS });
                                        if (resultPosService.success)
                                        {                                                                                        
                                            UpdatePosReferenceId(integracao, usuario, resultPosService);
                                        }
                                        else
                                        {
                                            // A failed activation throws, so Commit is never
                                            // reached and the record writes in this transaction
                                            // are not committed.
                                            throw new Exception(resultPosService.msg.ToString());
                                        }
                                    }
                                    else
                                    {
                                        var posLink = listaPos.available_pos_list.FirstOrDefault(p => p.pos_serial_number == integracao.NumeroSerialPOS);

                                        if (posLink != null)
                                        {                                            
                                                // The record is fetched again by ID, and the found
                                                // terminal's pos_reference_id is saved on it.
                                                this.ObterPorId(integracao.ID).NumeroReferenciaPOS = posLink.pos_reference_id;
                                                context.SaveChanges(usuario);                                            
                                        }
                                    }
                                }
                            }
                        }

                        
                    }
                    else
                    {
                        // Unlinking happens only when a reference is stored. If DectivePos fails,
                        // the reference is kept and no error is raised.
                        if (!string.IsNullOrEmpty(integracao.NumeroReferenciaPOS))
                        {
                            var posService = new StonePosService();
                            var x = posService.DectivePos(integracao.NumeroReferenciaPOS);
                            if (x.success)
                            {                                
                                    this.ObterPorId(integracao.ID).NumeroReferenciaPOS = "";
                                    context.SaveChanges(usuario);                                
                            }
                        }
                    }
                    // The commit is reached only when every step above finished without an
                    // exception.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Only the message text is kept. The original exception is not attached as the
                    // inner exception.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves the pos_reference_id from the activation response onto the record, fetched again
        /// by ID, using the same context and transaction as Salvar.
        /// </summary>
        private void UpdatePosReferenceId(IntegracaoPOS integracaopos, Usuario usuario, StonePosResponse resultPosService)
        {            
                this.ObterPorId(integracaopos.ID).NumeroReferenciaPOS = resultPosService.pos_link.pos_reference_id;
                context.SaveChanges(usuario);            
        }





        /// <summary>
        /// Each item needs its Estabelecimento loaded, since its GUID is read for
        /// EstabelecimentoId. Inclusao and Edicao are sent both raw and as day/month/year 24-hour
        /// text. The projection is deferred until the result is enumerated.
        /// </summary>
        public object GetJson(List<IntegracaoPOS> objetos)
        {
            return objetos.Select(i => new
            {
                i.ID,
                i.GUID,
                i.Nome,
                i.Inclusao,
                i.Edicao,
                i.Codigo,
                i.EstabelecimentoCodigo,
                i.Tipo,
                i.NumeroReferenciaPOS,
                i.NumeroSerialPOS,
                EstabelecimentoId = i.Estabelecimento.GUID.ToString(),
                Inclusao_LocalTime = i.Inclusao.ToString("dd/MM/yyyy HH:mm:ss"),
                Edicao_LocalTime = i.Edicao.ToString("dd/MM/yyyy HH:mm:ss")
            });
        }

    }
}

/*
 * Stores records of document number ranges per company and establishment, and finds the number
 * ranges not yet used by issued documents. Salvar and SalvarVarios each run inside one database
 * transaction and stamp new records with the user's EmpresaID, EstabelecimentoID and Situacao 1.
 * An update moves a record to Situacao 4 only when a Chave arrives. GetNumeros reads Documento
 * numbers to propose ranges, and GetPendente returns the records still at Situacao 1.
 */
using Infra.Resource;
using Models;
using Models.Fiscal;
using Models.Seguranca;
using Repository.Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using ViewModels.Fiscal;
using ViewModels.Seguranca;
using Integration;
using System.IO.Compression;
using Infra;

namespace Repository.Fiscal
{
    public class DFEInutilizarRepository : GenericRepository<DFEInutilizar>
    {
        public DFEInutilizarRepository(EntitiesContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Creates the record when ID is 0 and otherwise updates the stored one. Any exception
        /// leaves the method before Commit, so nothing in the transaction is committed.
        /// </summary>
        public void Salvar(DFEInutilizar dfeInutilizar, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepo = new AutorizacaoRepository(context);
                    if (dfeInutilizar.ID == 0)
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DFEInutilizar/Novo")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        dfeInutilizar.EmpresaID = usuario.EmpresaID;
                        dfeInutilizar.EstabelecimentoID = usuario.EstabelecimentoID;
                        dfeInutilizar.Situacao = 1; //Pendente

                        this.Novo(dfeInutilizar, usuario);
                    }
                    else
                    {
                        if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DFEInutilizar/Novo")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                        var dfeInutilizarBanco = this.ObterPorId(dfeInutilizar.ID);

                        // A record of another company is reported as not found, so updates stay
                        // inside the user's EmpresaID.
                        if (dfeInutilizarBanco == null || dfeInutilizarBanco.EmpresaID != usuario.EmpresaID)
                            throw new Exception("Registro não encontrado");

                        // Without a Chave no field of the stored record is changed. With one, the
                        // record becomes Situacao 4 and keeps that Chave.
                        if (!string.IsNullOrEmpty(dfeInutilizar.Chave))
                        {
                            dfeInutilizarBanco.Situacao = 4; //Autorizada
                            dfeInutilizarBanco.Chave = dfeInutilizar.Chave;
                        }

                        context.SaveChanges(usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rethrows as a new Exception whose message comes from
                    // InnerException.Exception, so callers see a plain Exception instead of the
                    // original type.
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts every range in the list as a new Situacao 1 record in one transaction; if any
        /// Novo call throws, none of them is committed.
        /// </summary>
        public void SalvarVarios(List<DFEInutilizar> dados, Usuario usuario)
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var autorizacaoRepo = new AutorizacaoRepository(context);
                    if (!autorizacaoRepo.Autorizar(usuario.GrupoPermissaoID, "/Fiscal/DFEInutilizar/Novo")) { throw new Exception("Atenção: Você não tem autorização para esta ação"); }

                    if (dados.Count == 0)
                        throw new Exception("Não existe nenhuma faixa para salvar");

                    var data = dados.FirstOrDefault();

                    if (data == null)
                        throw new Exception("Não existe nenhuma faixa para salvar");

                    // Only the first item's Motivo is checked, and the other items are saved with
                    // whatever Motivo they carry.
                    if (string.IsNullOrEmpty(data.Motivo))
                        throw new Exception("Campo Motivo Obrigatório");

                    var documentoRepo = new DocumentoRepository(context);

                    foreach (var item in dados)
                    {
                        item.EmpresaID = usuario.EmpresaID;
                        item.EstabelecimentoID = usuario.EstabelecimentoID;
                        item.Situacao = 1; //Pendente

                        this.Novo(item, usuario);
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    throw new Exception(InnerException.Exception(ex, false));
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the gaps between the numbers used by this company's documents of this model and
        /// series inside inicio..fim, scanning only up to the highest used number. Example with
        /// inicio 1, fim 10 and used numbers 1, 2, 5 and 8: the scan runs over 1..8 and yields 3-4
        /// and 6-7, while 9 and 10 are left out. With no used number in the range the list is
        /// empty.
        /// </summary>
        public List<DFEInutilizarViewModel> GetNumeros(string modelo, string serie, long inicio, long fim, Usuario usuario)
        {
            // Serie is compared as a three-digit string, so "1" becomes "001".
            serie = serie.PadLeft(3, '0');

            // This stays a query, so Any, Max and each Contains below are evaluated by the
            // database. It filters by company only, not by establishment.
            var lista = this.context.Documento.Where(w => w.EmpresaID == usuario.EmpresaID && w.Modelo == modelo && w.Serie == serie && (w.NF != null && w.NF.Value >= inicio && w.NF.Value <= fim)).Select(s => s.NF.Value);

            long maximo = lista.Any() ? lista.Max() : 0;

            List<DFEInutilizarViewModel> listaNumeros = new List<DFEInutilizarViewModel>();
            bool isNumero = false;
            DFEInutilizarViewModel numero = new DFEInutilizarViewModel();

            // isNumero is true while a gap is open. A used number closes the gap with NFFim = i -
            // 1, and the NFInicio <= NFFim test drops the empty range that forms when inicio is
            // used or two used numbers are adjacent.
            for (long i = inicio; i <= maximo; i++)
            {
                if (!isNumero)
                {
                    numero = new DFEInutilizarViewModel();
                    numero.NFInicio = i;
                }

                if (lista.Contains(i))
                {
                    numero.NFFim = i - 1;

                    if (numero.NFInicio != 0 && numero.NFFim != 0 && numero.NFInicio <= numero.NFFim)
                    {
                        numero.Modelo = modelo;
                        numero.Serie = serie;
                        listaNumeros.Add(numero);
                        isNumero = false;
                    }
                }
                else
                {
                    if (i == fim)
                    {
                        numero.NFFim = i;
                        numero.Modelo = modelo;
                        numero.Serie = serie;
                        listaNumeros.Add(numero);
                    }

                    isNumero = true;
                }
            }

            return listaNumeros;
        }

        /// <summary>
        /// Returns the records still at Situacao 1 for one company and establishment.
        /// </summary>
        public List<DFEInutilizar> GetPendente(int empresaId, long estabelecimentoId)
        {
            return context.DFEInutilizar.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId && x.Situacao == 1).ToList();
        }

        public List<DFEInutilizar> ObterTodosPorEstabelecimento(int empresaId, long estabelecimentoId)
        {
            return context.DFEInutilizar.Where(x => x.EmpresaID == empresaId && x.EstabelecimentoID == estabelecimentoId).ToList();
        }
    }
}

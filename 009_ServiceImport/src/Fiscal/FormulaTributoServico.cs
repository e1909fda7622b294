/*
 * Imports tax formulas and their CFOP child rows from the remote API, keyed by GUID. Sincroniza
 * upserts each formula and resolves its establishment and tax by GUID through EmpresaServico and
 * TributoServico, both sharing this context. It then reconciles the formula's FormulaTributoCFOP
 * collection with the payload: children missing from the payload are removed, and the rest are
 * updated or added. Each formula is saved before the next one is processed. BuscaOuCriacaoPorGuid
 * returns a local formula or imports that single one remotely.
 */
using Infra.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Infra;
using ViewModels.dbo;
using Models;
using ViewModels;
using ViewModels.Fiscal;
using ServiceImport.Configuracao;

namespace ServiceImport.Fiscal
{
    public class FormulaTributoServico : BaseServico
    {
        #region Construtor
        public FormulaTributoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public FormulaTributoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        #endregion

        #region Sincroniza
        public void Sincroniza(Models.dbo.Empresa empresa, List<Models.Fiscal.FormulaTributo> retornoObjetos)
        {
            try
            {
                // An empty list switches to downloading every formula. A null list throws inside
                // the try and is wrapped.
                if (!retornoObjetos.Any())
                {
                    var retornoString = ObterDados("/api/SincronizaFormulaTributo/GetTodos?guid=");
                    if (retornoString.Success)
                    {
                        retornoObjetos = JsonConvert.DeserializeObject<List<Models.Fiscal.FormulaTributo>>(retornoString.Message);
                    }
                    else
                    {
                        throw new Exception(retornoString.Message);
                    }
                }
                foreach (var objeto in retornoObjetos)
                {
                    Guid guid = Guid.Parse(objeto.GUID.ToString());
                    var objetoExiste = _context.FormulaTributo
                        .FirstOrDefault(x => x.GUID == guid);

                    if (objetoExiste == null)
                        objetoExiste = new Models.Fiscal.FormulaTributo();

                    objetoExiste.Edicao = Convert.ToDateTime(objeto.EdicaoFormatado);
                    objetoExiste.Nome = objeto.Nome;
                    objetoExiste.EmpresaID = empresa.ID;

                    // A null or malformed EstabelecimentoGUID or TributoGUID makes Guid.Parse
                    // throw, which aborts the remaining formulas.
                    Guid EstabelecimentoGUID = Guid.Parse(objeto.EstabelecimentoGUID);
                    var empresaServico = new EmpresaServico(_context, _caminhoServidor, _guid, _token);
                    var estabelecimento = empresaServico.BuscaOuCriacaoEstabelecimentoPorGuid(empresa, EstabelecimentoGUID);
                    if(estabelecimento != null)
                    {
                        objetoExiste.EstabelecimentoID = estabelecimento.ID;
                    }

                    Guid TributoGUID = Guid.Parse(objeto.TributoGUID);
                    var tributoServico = new TributoServico(_context, _caminhoServidor, _guid, _token);
                    // The tax is resolved by GUID through TributoServico. When it returns null,
                    // TributoID is left unchanged.
                    var tributo = tributoServico.BuscaOuCriacaoPorGuid(empresa, TributoGUID);
                    if(tributo != null)
                    {
                        objetoExiste.TributoID = tributo.ID;
                    }

                    
                    objetoExiste.Regime = objeto.Regime;
                    objetoExiste.Modalidade = objeto.Modalidade;
                    // SituacaoTributariaID is copied as a raw ID from the payload, with no GUID
                    // lookup, unlike Estabelecimento and Tributo above.
                    objetoExiste.SituacaoTributariaID = objeto.SituacaoTributariaID;
                    objetoExiste.Origem = objeto.Origem;
                    objetoExiste.Aliquota = objeto.Aliquota;
                    objetoExiste.ReducaoBase = objeto.ReducaoBase;

                    //ST
                    objetoExiste.STModalidade = objeto.STModalidade;
                    objetoExiste.STTipo = objeto.STTipo;
                    objetoExiste.STSomarIPIBase = objeto.STSomarIPIBase;
                    objetoExiste.STMVA = objeto.STMVA;
                    objetoExiste.STReducaoBase = objeto.STReducaoBase;
                    objetoExiste.STAliquota = objeto.STAliquota;
                    objetoExiste.Tipo = objeto.Tipo;

                    //FormulaTributoCFOP
                    for (int i = objetoExiste.FormulaTributoCFOP.Count - 1; i >= 0; i--)
                    {
                        // Walks the existing children from the end so that, if Remove shrinks the
                        // collection, indices not yet visited stay valid. A child is removed when
                        // no payload child has its GUID. For example, existing {A, B} and payload
                        // {B, C} removes A.
                        if (objeto.FormulaTributoCFOP.All(x => x.GUID != objetoExiste.FormulaTributoCFOP.ElementAt(i).GUID))
                        {
                            _context.FormulaTributoCFOP.Remove(objetoExiste.FormulaTributoCFOP.ElementAt(i));
                        }
                    }

                    // Each payload child is matched by GUID within this formula's own collection.
                    // Continuing the example, B is updated and C is created.
                    foreach (var tributoCFOP in objeto.FormulaTributoCFOP)
                    {
                        // A child added earlier in this loop is already in the collection, so a
                        // GUID repeated in the payload updates that child instead of adding a
                        // second one.
                        var tributocfopExistente = objetoExiste.FormulaTributoCFOP.FirstOrDefault(x => x.GUID == tributoCFOP.GUID);
                        if (tributocfopExistente == null)
                            tributocfopExistente = new Models.Fiscal.FormulaTributoCFOP();

                        tributocfopExistente.GUID = tributoCFOP.GUID;
                        // CFOPID, like SituacaoTributariaID, is taken as sent, with no GUID
                        // lookup.
                        tributocfopExistente.CFOPID = tributoCFOP.CFOPID;
                        tributocfopExistente.Principal = tributoCFOP.Principal;
                        
                        // New children are attached only through the parent's collection, not
                        // added to the DbSet directly.
                        if (tributocfopExistente.ID == 0)
                        {
                            objetoExiste.FormulaTributoCFOP.Add(tributocfopExistente);
                        }
                    }

                    // A new formula gets Inclusao and GUID and is added to the set. An existing
                    // one keeps its inclusion date.
                    if (objetoExiste.ID == 0)
                    {
                        objetoExiste.Inclusao = Convert.ToDateTime(objeto.InclusaoFormatado);
                        objetoExiste.GUID = objeto.GUID;

                        _context.FormulaTributo.Add(objetoExiste);
                    }
                    _context.Save();
                }
            }
            catch (Exception ex)
            {
                // Errors from the fetch, any GUID parse, the child reconciliation or Save all
                // surface under this prefix.
                throw new Exception("Fórmula Tributo: " + InnerException.Exception(ex, false));
            }
        }
        #endregion

        #region BuscaOuCriacaoPorGuid
        public Models.Fiscal.FormulaTributo BuscaOuCriacaoPorGuid(Models.dbo.Empresa empresa, Guid guid)
        {
            var retorno = _context.FormulaTributo.FirstOrDefault(x => x.GUID == guid);

            if (retorno != null)
            {
                return retorno;
            }

            // Fetches only this GUID, scoped by the company. An empty reply returns null without
            // calling Sincroniza, which would otherwise import every formula.
            var json = ObterPorGuid("SincronizaFormulaTributo", empresa.GUID, guid);
            var lista = JsonConvert.DeserializeObject<List<Models.Fiscal.FormulaTributo>>(json);
            if (!lista.Any())
            {
                return null;
            }
            Sincroniza(empresa, lista.ToList());

            return _context.FormulaTributo.FirstOrDefault(x => x.GUID == guid);
        }
        #endregion
    }
}

/*
 * Creates sale movements (Movimento) from MovimentoViewModel records that the caller supplies,
 * matched by GUID. A sale already in the database is skipped, so this import only inserts and
 * never updates. There is no remote download here: an empty list simply does nothing.
 */
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Movimentacao;
using Newtonsoft.Json;
using Repository.Movimentacao;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Movimentacao;

namespace ServiceImport.Movimentacao
{
    public class VendaServico : BaseServico
    {
        public VendaServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }

        public VendaServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token)
        {
        }
        public void Sincroniza(Models.dbo.Empresa empresa, List<MovimentoViewModel> retornoObjetos)
        {
            try
            {
                ItemPrecoRepository itemPrecoRepository = new ItemPrecoRepository(_context);
                // Each view-model GUID is a string. Guid.Parse throws on null or malformed text,
                // which aborts the run through the catch.
                foreach (var item in retornoObjetos)
                {
                    Guid guid = Guid.Parse(item.GUID);
                    Models.Movimentacao.Movimento venda = _context.Movimento.FirstOrDefault(x => x.GUID == guid);
                    // Fields are written only for a sale not found locally; an existing sale keeps
                    // all of its stored values.
                    if (venda == null)
                    {
                        venda = new Movimento();
                        venda.GUID = guid;
                        venda.Inclusao = item.Inclusao;
                        // Formatting to minutes and parsing back drops the seconds: 14:37:52
                        // becomes 14:37.
                        venda.Edicao = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        venda.GUID = guid;
                        // Emissao is truncated to the minute in the same way.
                        venda.Emissao = Convert.ToDateTime(item.Emissao.ToString("yyyy-MM-dd HH:mm"));
                        // A missing delivery forecast is stored as DateTime.MinValue, because this
                        // property takes no null.
                        venda.PrevisaoEntrega = item.PrevisaoEntrega.HasValue ? item.PrevisaoEntrega.Value : DateTime.MinValue;
                        venda.Codigo = item.Codigo;
                        venda.SubTotal = item.SubTotal;
                        venda.Acrescimo = item.Acrescimo;
                        venda.Desconto = item.Desconto;
                        venda.Total = item.Total;
                        venda.Frete = item.Frete;
                        venda.Observacao = item.Observacao;
                        venda.Modalidade = item.Modalidade;
                        _context.Movimento.Add(venda);
                    }
                    // Save runs for every item, including skipped ones, so new sales before a
                    // failing item stay stored.
                    _context.Save();
                }
            }
            catch (Exception e)
            {
                // Failures are rethrown with the "Venda: " prefix so that the caller can tell
                // which import failed.
                throw new Exception("Venda: " + InnerException.Exception(e));
            }
        }
    }
}

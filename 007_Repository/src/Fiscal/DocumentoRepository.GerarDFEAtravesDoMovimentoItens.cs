/*
 * Turns one movement item into a fiscal document line with its tax rows. It first asks
 * GetTributacao for the item's computed taxation, checks that its NCM and CFOP exist in the
 * database, and fills in a missing unit of measure from the product's principal measure. It then
 * finds the document line by the item's GUID, or creates one, and copies prices, quantities,
 * discounts and interstate ICMS figures onto it. A line that already has an ID gets its ICMS, IPI,
 * PIS and COFINS rows reused or added; a line without an ID gets fresh rows and is added to the
 * document. Along the way it adjusts the entity state of the item's CEST, NCM and Item objects in
 * the shared context, and rethrows any failure as a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Data;
using System.Data.Entity.SqlServer;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;

using Models.Fiscal;
using Models.Financeiro;
using Models.Movimentacao;
using Models.Seguranca;
using Models.Sped;
using Repository.Estoque;
using Enumerador;
using Infra;
using Infra.Resource;
using Library;
using ViewModels;
using ViewModels.Movimentacao;
using KellermanSoftware.CompareNetObjects;
using Enumerador;
using Enumerador.Fiscal;

namespace Repository.Fiscal
{
    public partial class DocumentoRepository : GenericRepository<Documento>
    {
        /// <summary>
        /// Writes into documento only through its DocumentoItem collection, and also changes the
        /// movement item itself (MedidaID, GUID, Item, Item.NCM). item.Item must be loaded, since
        /// it is read on the first line. When acrescimoSemValorFiscal is true, the surcharge is
        /// left out of OutrasDespesasValor and taken off PrecoTotal.
        /// </summary>
        private void GerarDFEAtravesDoMovimentoItens(ref Documento documento, Movimento movimento, Operacao operacao, Usuario usuario, Item produto, MovimentoItem item, bool acrescimoSemValorFiscal = false)
        {
            try
            {
                // A null TributacaoInteligente flag counts as false. The CFOP and every tax figure
                // written below come from this one result, computed for this person, operation,
                // user, quantity and unit value.
                ItemTributacaoViewModel tributacao = this.GetTributacao(item.Item.TributacaoInteligente.GetValueOrDefault(), item.Item, movimento.Pessoa, operacao, usuario, item.Qde, item.Valor);

                // A null NCMID and a zero NCMID are both rejected. The same message is used when
                // the ID is set but the row is missing, so the text cannot tell the two cases
                // apart.
                if (item.Item.NCMID == null || item.Item.NCMID == 0)
                {
                    throw new Exception(String.Format("NCM obrigatório no produto {0} - {1}", item.Item.Codigo, item.Item.Nome));
                }
                else
                {
                    // AsNoTracking keeps this existence check from attaching an NCM entity to the
                    // context that is saved later.
                    NCM ncm = context.NCM.AsNoTracking().Where(x => x.ID == item.Item.NCMID).FirstOrDefault();
                    if (ncm == null)
                    {
                        throw new Exception(String.Format("NCM obrigatório no produto {0} - {1}", item.Item.Codigo, item.Item.Nome));
                    }
                }

                // A CFOPID of 0 means the taxation lookup chose no CFOP. A non-zero ID must also
                // match an existing CFOP row.
                if (tributacao.CFOPID == 0)
                {
                    throw new Exception(String.Format("CFOP obrigatório no produto {0} - {1}", item.Item.Codigo, item.Item.Nome));
                }
                else
                {
                    CFOP cfop = context.CFOP.AsNoTracking().Where(x => x.ID == tributacao.CFOPID).FirstOrDefault();
                    if (cfop == null)
                    {
                        throw new Exception(String.Format("CFOP obrigatório no produto {0} - {1}", item.Item.Codigo, item.Item.Nome));
                    }
                }

                // Fallback unit of measure. The product's loaded ItemMedida collection is used
                // first and is re-queried from the database only when it is empty. The first entry
                // marked Principal wins.
                if (item.MedidaID == null || item.MedidaID == 0)
                {
                    ICollection<ItemMedida> medidas = produto.ItemMedida;
                    if (!medidas.Any())
                    {
                        medidas = context.ItemMedida.AsNoTracking().Where(w => w.ItemID == produto.ID).ToList();
                    }

                    ItemMedida medida = medidas.FirstOrDefault(x => x.Principal);
                    if (medida == null)
                    {
                        throw new Exception(String.Format("Medida obrigatório no produto {0} - {1}", item.Item.Codigo, item.Item.Nome));
                    }
                    else
                    {
                        // Written back onto the movement item, so the MedidaID copies and the
                        // measure-name lookup further down see this value.
                        item.MedidaID = medida.MedidaID;
                    }
                }

                // The GUID links the movement item to its document line, and in the update branch
                // to its tax rows. Assigning it here lets later calls for the same item find the
                // same line instead of creating another.
                if (item.GUID == Guid.Empty)
                    item.GUID = Guid.NewGuid();
                
                // A line created here gets both timestamps. A line matched by GUID keeps its
                // existing Edicao, because nothing below refreshes it.
                DocumentoItem documentoItem = documento.DocumentoItem.FirstOrDefault(x => x.GUID == item.GUID);
                if (documentoItem == null)
                {
                    documentoItem = new DocumentoItem();
                    documentoItem.Inclusao = DateTime.Now;
                    documentoItem.Edicao = DateTime.Now;
                }

                documentoItem.GUID = item.GUID;
                documentoItem.ItemMontagemID = item.ItemMontagemID;
                documentoItem.ItemID = item.ItemID;
                // A custom name on the movement item takes precedence over the product's
                // registered name.
                if (String.IsNullOrEmpty(item.ItemNome))
                {
                    documentoItem.ItemNome = produto.Nome;
                }
                else
                {
                    documentoItem.ItemNome = item.ItemNome;
                }
                documentoItem.ItemSequencia = item.Sequencial;
                documentoItem.Preco = item.Valor;
                documentoItem.Quantidade = item.Qde;
                // SubTotal takes the gross value, while PrecoTotal below takes the net total.
                documentoItem.SubTotal = item.ValorBruto;

                // Caso seja um acréscimo que não seja um erro do CT-e, gera apenas o valor totalizador
                if (!acrescimoSemValorFiscal)
                    documentoItem.OutrasDespesasValor = item.Acrescimo;

                // Discount, insurance and freight are copied whatever the value of
                // acrescimoSemValorFiscal.
                documentoItem.DescontoValor = item.Desconto;
                documentoItem.Seguro = item.Seguro;
                documentoItem.Frete = item.Frete;

                // Example: ValorTotal 110.00 with Acrescimo 10.00 and the flag set gives
                // PrecoTotal 100.00. With the flag set and Acrescimo 0, the else branch keeps
                // 110.00.
                if (acrescimoSemValorFiscal == true && item.Acrescimo > 0)
                {
                    documentoItem.PrecoTotal = Math.Round((item.ValorTotal - item.Acrescimo), 2);
                }
                else
                {
                    documentoItem.PrecoTotal = item.ValorTotal;
                }

                // Fator and MedidaID are assigned again further down. The later MedidaID copy runs
                // even when MedidaID is null, so that is the value the line ends up with.
                documentoItem.Fator = item.Fator;

                if (item.MedidaID != null)
                    documentoItem.MedidaID = item.MedidaID.Value;

                // .Value cannot fail here, because a null NCMID has already thrown above.
                documentoItem.NCMID = item.Item.NCMID.Value;
                documentoItem.CFOPID = tributacao.CFOPID;

                // A CEST entity marked Added would be inserted as a new row on save. Setting it to
                // Unchanged makes EF treat it as an existing row.
                if (item.Item.Cest != null && context.Entry(item.Item.Cest).State == EntityState.Added)
                {
                    context.Entry(item.Item.Cest).State = EntityState.Unchanged;
                }

                // A detached NCM is removed from the navigation property so that saving does not
                // try to attach or insert it. An NCM marked Added is switched to Unchanged for the
                // same reason.
                if (item.Item.NCM != null)
                {
                    if (context.Entry(item.Item.NCM).State == EntityState.Detached)
                    {
                        item.Item.NCM = null;
                    }

                    // The empty catch discards any exception raised while reading or changing the
                    // NCM entry's state, so this block never stops the method.
                    try
                    {
                        if ((item.Item != null) &&
                            (context.Entry(item.Item.NCM).State == EntityState.Added || context.Entry(item.Item.NCM).State == EntityState.Detached))
                        {
                            context.Entry(item.Item.NCM).State = EntityState.Unchanged;
                        }
                    }
                    catch { }
                }

                // A detached product entity is dropped from the navigation property. The line
                // already holds ItemID, and the NCM and CFOP IDs were copied above, so the line
                // keeps its references without the product object graph.
                if (item.Item != null && context.Entry(item.Item).State == EntityState.Detached)
                {
                    item.Item = null;
                }

                // Destination-state and interstate ICMS figures go straight from the taxation
                // result onto the line, with no defaults for nulls.
                documentoItem.AliquotaIntUFDestinatario = tributacao.AliquotaIntUFDestinatario;
                documentoItem.AliquotaInterestadual = tributacao.AliquotaInterestadual;
                documentoItem.BaseCalculoUFDestinatario = tributacao.BaseCalculoUFDestinatario;
                documentoItem.Fator = item.Fator;
                documentoItem.MedidaID = item.MedidaID;
                // MedidaNome uses the FatorMedida text when one is present. Otherwise it looks up
                // the measure by company and MedidaID, and stores an empty string when nothing
                // matches, including when MedidaID is null.
                if (string.IsNullOrEmpty(item.FatorMedida))
                {
                    Medida medida = context.Medida.AsNoTracking().Where(x => x.EmpresaID == movimento.EmpresaID && x.ID == item.MedidaID).FirstOrDefault();
                    documentoItem.MedidaNome = medida == null ? "" : medida.Nome;
                }
                else
                {
                    documentoItem.MedidaNome = item.FatorMedida;
                }

                documentoItem.PercFCPUFDestino = tributacao.PercFCPUFDestino;
                documentoItem.PercProvisorio = tributacao.PercProvisorio;
                documentoItem.ValorICMSFCPUFDestino = tributacao.ValorICMSFCPUFDestino;
                documentoItem.ValorICMSUFDestinatario = tributacao.ValorICMSUFDestinatario;
                documentoItem.ValorICMSUFRemetente = tributacao.ValorICMSUFRemetente;

                // A line with a database ID may already own tax rows, so each tax type is looked
                // up and updated in place, or created when absent. A line with ID 0 always gets
                // four new rows in the else branch.
                if (documentoItem.ID != 0)
                {
                    #region ICMS

                    // The ICMS row is matched by TributoTipo, at most one row per tax type.
                    DocumentoItemTributo docItemImp = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (int)TributoTipo.ICMS);
                    if (docItemImp == null)
                    {
                        docItemImp = new DocumentoItemTributo();
                        docItemImp.Inclusao = DateTime.Now;
                        docItemImp.Edicao = DateTime.Now;
                    }

                    // Rows created in this branch take the movement item's GUID. Rows that already
                    // have a GUID keep it.
                    if (docItemImp.GUID == Guid.Empty)
                        docItemImp.GUID = item.GUID;

                    docItemImp.Origem = tributacao.ICMSOrigem;
                    docItemImp.TributoTipo = (byte)TributoTipo.ICMS;
                    docItemImp.CST = tributacao.ICMSCST;
                    docItemImp.Aliquota = tributacao.ICMSAliquota;
                    // Null amounts and bases become 0, while CST and Aliquota are copied as they
                    // are, nulls included.
                    docItemImp.Valor = tributacao.ICMSValor ?? 0;
                    docItemImp.BaseCalculo = tributacao.ICMSBaseCalculo ?? 0;
                    // A missing ST modality is stored as 0.
                    docItemImp.STModalidade = tributacao.ICMSModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.ICMSModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemImp.Modalidade = Convert.ToByte(tributacao.ICMSModalidadeDeterminacaoBaseCalculo);
                    docItemImp.STReducaoBase = tributacao.ICMSReducaoBCST ?? 0;
                    docItemImp.STBaseCalculo = tributacao.ICMSBaseCalculoST ?? 0;
                    docItemImp.STAliquota = tributacao.ICMSAliquotaST ?? 0;
                    docItemImp.ValorST = tributacao.ICMSValorST ?? 0;

                    // A missing ICMS tribute ID aborts the whole item. The check runs after the
                    // fields are filled, but before the row is added, so nothing half-built joins
                    // the line. The ?? 0 on the next line therefore never applies.
                    if (tributacao.ICMSTributoID == null)
                        throw new Exception(String.Format("Tributação do produto {0} - {1} não configurada", item.Item.Codigo, item.Item.Nome));

                    docItemImp.TributoID = tributacao.ICMSTributoID ?? 0;
                    // Only rows created above have ID 0 and need adding. Rows that already exist
                    // are already in the collection.
                    if (docItemImp.ID == 0)
                        documentoItem.DocumentoItemTributo.Add(docItemImp);

                    #endregion

                    #region IPI

                    // IPI sets no Origem or Modalidade and has no tribute-ID check. Its ST
                    // reduction, base and rate are copied without null defaults.
                    DocumentoItemTributo docItemIPI = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.IPI);
                    if (docItemIPI == null)
                    {
                        docItemIPI = new DocumentoItemTributo();
                        docItemIPI.Inclusao = DateTime.Now;
                        docItemIPI.Edicao = DateTime.Now;
                    }

                    if (docItemIPI.GUID == Guid.Empty)
                        docItemIPI.GUID = item.GUID;

                    docItemIPI.TributoTipo = (byte)TributoTipo.IPI;
                    docItemIPI.CST = tributacao.IPICST;
                    docItemIPI.Aliquota = tributacao.IPIAliquota;
                    docItemIPI.Valor = tributacao.IPIValor ?? 0;
                    docItemIPI.BaseCalculo = tributacao.IPIBaseCalculo ?? 0;
                    docItemIPI.STModalidade = tributacao.IPIModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.IPIModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemIPI.TributoID = tributacao.IPITributoID;

                    docItemIPI.STReducaoBase = tributacao.IPIReducaoBCST;
                    docItemIPI.STBaseCalculo = tributacao.IPIBaseCalculoST;
                    docItemIPI.STAliquota = tributacao.IPIAliquotaST;
                    docItemIPI.ValorST = tributacao.IPIValorST ?? 0;

                    if (docItemIPI.ID == 0)
                        documentoItem.DocumentoItemTributo.Add(docItemIPI);
                    #endregion

                    #region PIS

                    // PIS also stamps ItemID on the row. Valor and BaseCalculo are copied without
                    // a null default, unlike the other taxes.
                    DocumentoItemTributo docItemPIS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.PIS);
                    if (docItemPIS == null)
                    {
                        docItemPIS = new DocumentoItemTributo();
                        docItemPIS.Inclusao = DateTime.Now;
                        docItemPIS.Edicao = DateTime.Now;
                    }

                    if (docItemPIS.GUID == Guid.Empty)
                        docItemPIS.GUID = item.GUID;

                    docItemPIS.TributoTipo = (byte)TributoTipo.PIS;
                    docItemPIS.ItemID = item.ItemID;
                    docItemPIS.CST = tributacao.PISCST;
                    docItemPIS.Aliquota = tributacao.PISAliquota;
                    docItemPIS.Valor = tributacao.PISValor;
                    docItemPIS.BaseCalculo = tributacao.PISBaseCalculo;
                    docItemPIS.STModalidade = tributacao.PISModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.PISModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemPIS.TributoID = tributacao.PISTributoID;

                    docItemPIS.STReducaoBase = tributacao.PISReducaoBCST ?? 0;
                    docItemPIS.STBaseCalculo = tributacao.PISBaseCalculoST ?? 0;
                    docItemPIS.STAliquota = tributacao.PISAliquotaST ?? 0;
                    docItemPIS.ValorST = tributacao.PISValorST ?? 0;
                    if (docItemPIS.ID == 0)
                        documentoItem.DocumentoItemTributo.Add(docItemPIS);
                    #endregion

                    #region COFINS

                    // COFINS follows the same reuse-or-create pattern as PIS.
                    DocumentoItemTributo docItemCOFINS = documentoItem.DocumentoItemTributo.FirstOrDefault(x => x.TributoTipo == (byte)TributoTipo.COFINS);
                    if (docItemCOFINS == null)
                    {
                        docItemCOFINS = new DocumentoItemTributo();
                        docItemCOFINS.Inclusao = DateTime.Now;
                        docItemCOFINS.Edicao = DateTime.Now;
                    }

                    if (docItemCOFINS.GUID == Guid.Empty)
                        docItemCOFINS.GUID = item.GUID;

                    docItemCOFINS.TributoTipo = (byte)TributoTipo.COFINS;
                    docItemCOFINS.ItemID = item.ItemID;
                    docItemCOFINS.CST = tributacao.COFINSCST;
                    docItemCOFINS.Aliquota = tributacao.COFINSAliquota;
                    // The value goes through Convert.ToDecimal after null becomes 0.
                    docItemCOFINS.Valor = Convert.ToDecimal(tributacao.COFINSValor ?? 0);
                    docItemCOFINS.BaseCalculo = tributacao.COFINSBaseCalculo ?? 0;
                    docItemCOFINS.STModalidade = tributacao.COFINSModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.COFINSModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemCOFINS.TributoID = tributacao.COFINSTributoID;

                    docItemCOFINS.STReducaoBase = tributacao.COFINSReducaoBCST ?? 0;
                    docItemCOFINS.STBaseCalculo = tributacao.COFINSBaseCalculoST ?? 0;
                    docItemCOFINS.STAliquota = tributacao.COFINSAliquotaST ?? 0;
                    docItemCOFINS.ValorST = tributacao.COFINSValorST ?? 0;

                    if (docItemCOFINS.ID == 0)
                        documentoItem.DocumentoItemTributo.Add(docItemCOFINS);
                    #endregion
                }
                else
                {
                    #region ICMS

                    // New-line branch: each tax row gets its own new GUID rather than the item's
                    // GUID. Unlike the update branch, ICMS and IPI also receive ItemID here.
                    DocumentoItemTributo docItemImp = new DocumentoItemTributo();
                    docItemImp.Inclusao = DateTime.Now;
                    docItemImp.Edicao = DateTime.Now;
                    docItemImp.GUID = Guid.NewGuid();
                    docItemImp.Origem = tributacao.ICMSOrigem;
                    docItemImp.TributoTipo = (byte)TributoTipo.ICMS;
                    docItemImp.ItemID = item.ItemID;
                    docItemImp.CST = tributacao.ICMSCST;
                    docItemImp.Aliquota = tributacao.ICMSAliquota;
                    docItemImp.Valor = tributacao.ICMSValor ?? 0;
                    docItemImp.BaseCalculo = tributacao.ICMSBaseCalculo ?? 0;
                    docItemImp.STModalidade = tributacao.ICMSModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.ICMSModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemImp.Modalidade = Convert.ToByte(tributacao.ICMSModalidadeDeterminacaoBaseCalculo);
                    docItemImp.STReducaoBase = tributacao.ICMSReducaoBCST ?? 0;
                    docItemImp.STBaseCalculo = tributacao.ICMSBaseCalculoST ?? 0;
                    docItemImp.STAliquota = tributacao.ICMSAliquotaST ?? 0;
                    docItemImp.ValorST = tributacao.ICMSValorST ?? 0;
                    
                    // The same ICMS tribute check as in the update branch. It runs before the row
                    // and the line are added, so a failure leaves documento without this line.
                    if (tributacao.ICMSTributoID == null)
                        throw new Exception(String.Format("Tributação do produto {0} - {1} não configurada", item.Item.Codigo, item.Item.Nome));

                    docItemImp.TributoID = tributacao.ICMSTributoID ?? 0;
                    documentoItem.DocumentoItemTributo.Add(docItemImp);

                    #endregion

                    #region IPI

                    // IPI on a new line sets the same fields as in the update branch, plus ItemID.
                    DocumentoItemTributo docItemIPI = new DocumentoItemTributo();
                    docItemIPI.Inclusao = DateTime.Now;
                    docItemIPI.Edicao = DateTime.Now;
                    docItemIPI.GUID = Guid.NewGuid();
                    docItemIPI.TributoTipo = (byte)TributoTipo.IPI;
                    docItemIPI.ItemID = item.ItemID;
                    docItemIPI.CST = tributacao.IPICST;
                    docItemIPI.Aliquota = tributacao.IPIAliquota;
                    docItemIPI.Valor = tributacao.IPIValor ?? 0;
                    // On a new line, IPI BaseCalculo is set as in the update branch.
                    docItemIPI.BaseCalculo = tributacao.IPIBaseCalculo ?? 0;
                    docItemIPI.STModalidade = tributacao.IPIModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.IPIModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemIPI.TributoID = tributacao.IPITributoID;

                    docItemIPI.STReducaoBase = tributacao.IPIReducaoBCST;
                    docItemIPI.STBaseCalculo = tributacao.IPIBaseCalculoST;
                    docItemIPI.STAliquota = tributacao.IPIAliquotaST;
                    docItemIPI.ValorST = tributacao.IPIValorST ?? 0;
                    documentoItem.DocumentoItemTributo.Add(docItemIPI);
                    #endregion

                    #region PIS

                    // PIS on a new line copies the same taxation fields as the update branch, plus
                    // ItemID and a new GUID.
                    DocumentoItemTributo docItemPIS = new DocumentoItemTributo();
                    docItemPIS.Inclusao = DateTime.Now;
                    docItemPIS.Edicao = DateTime.Now;
                    docItemPIS.GUID = Guid.NewGuid();
                    docItemPIS.TributoTipo = (byte)TributoTipo.PIS;
                    docItemPIS.ItemID = item.ItemID;
                    docItemPIS.CST = tributacao.PISCST;
                    docItemPIS.Aliquota = tributacao.PISAliquota;
                    docItemPIS.Valor = tributacao.PISValor;
                    docItemPIS.STModalidade = tributacao.PISModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.PISModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemPIS.TributoID = tributacao.PISTributoID;

                    docItemPIS.STReducaoBase = tributacao.PISReducaoBCST ?? 0;
                    docItemPIS.BaseCalculo = tributacao.PISBaseCalculo;
                    docItemPIS.STBaseCalculo = tributacao.PISBaseCalculoST ?? 0;
                    docItemPIS.STAliquota = tributacao.PISAliquotaST ?? 0;
                    docItemPIS.ValorST = tributacao.PISValorST ?? 0;

                    if (docItemPIS.ID == 0)
                        documentoItem.DocumentoItemTributo.Add(docItemPIS);

                    documentoItem.DocumentoItemTributo.Add(docItemPIS);
                    #endregion

                    #region COFINS

                    // COFINS on a new line, with the same null defaults as the update branch but
                    // without the Convert.ToDecimal call.
                    DocumentoItemTributo docItemCOFINS = new DocumentoItemTributo();
                    docItemCOFINS.Inclusao = DateTime.Now;
                    docItemCOFINS.Edicao = DateTime.Now;
                    docItemCOFINS.GUID = Guid.NewGuid();
                    docItemCOFINS.TributoTipo = (byte)TributoTipo.COFINS;
                    docItemCOFINS.ItemID = item.ItemID;
                    docItemCOFINS.CST = tributacao.COFINSCST;
                    docItemCOFINS.Aliquota = tributacao.COFINSAliquota;
                    docItemCOFINS.Valor = tributacao.COFINSValor ?? 0;
                    docItemCOFINS.STModalidade = tributacao.COFINSModalidadeDeterminacaoBaseCalculoST.HasValue ? tributacao.COFINSModalidadeDeterminacaoBaseCalculoST.Value : (byte)0;
                    docItemCOFINS.TributoID = tributacao.COFINSTributoID;

                    docItemCOFINS.STReducaoBase = tributacao.COFINSReducaoBCST ?? 0;
                    docItemCOFINS.BaseCalculo = tributacao.COFINSBaseCalculo ?? 0;
                    docItemCOFINS.STBaseCalculo = tributacao.COFINSBaseCalculoST ?? 0;
                    docItemCOFINS.STAliquota = tributacao.COFINSAliquotaST ?? 0;
                    docItemCOFINS.ValorST = tributacao.COFINSValorST ?? 0;

                    documentoItem.DocumentoItemTributo.Add(docItemCOFINS);
                    #endregion

                    // A line joins the document only in this branch. A line with an ID was found
                    // in documento.DocumentoItem at the GUID lookup, so it is already there.
                    documento.DocumentoItem.Add(documentoItem);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation messages above, comes back as a plain
                // Exception. Its message is built by InnerException.Exception, so callers cannot
                // catch by the original exception type.
                throw new Exception(InnerException.Exception(ex, false));
            }
        }
    }
}

/*
 * Imports a stock closing (Fechamento) and its item lines from the sync service into the local
 * database. Sincroniza first upserts the closing header through the Entity Framework context,
 * matching on GUID. It saves the header so it has a local ID. It then writes each new item line
 * with a parameterized SQL INSERT on the connection string passed in as cnx, not through the
 * context. Establishments are resolved through EmpresaServico, products are looked up by GUID in
 * the local Item set, and a failure in the import is rethrown with a "Fechamento: " prefix.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Infra.Resource;
using Models;
using Models.dbo;
using Models.Estoque;
using Models.Movimentacao;
using Newtonsoft.Json;
using ServiceImport.Configuracao;

namespace ServiceImport.Estoque
{
    /// <summary>
    /// Both constructors pass the same context, server path, guid and token to BaseServico, and
    /// those values are reused to build EmpresaServico during the sync.
    /// </summary>
    public class FechamentoServico: BaseServico
    {
        public FechamentoServico(EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }
        public FechamentoServico(ref EntitiesContext context, string caminhoServidor, string guid, string token) : base(context, caminhoServidor, guid, token) { }

        /// <summary>
        /// Upserts the header by GUID, then walks retornoObjetos.FechamentoItem. For a closing
        /// already stored, only Edicao, Periodo, PeriodoData, company and establishment are
        /// overwritten, and its ID, Inclusao and GUID are kept.
        /// </summary>
        public void Sincroniza(Empresa empresa, Fechamento retornoObjetos, string cnx)
        {
            try
            {
                // Going through ToString lets GUID be any value whose text parses as a Guid;
                // malformed text throws FormatException, which the catch at the end rewraps.
                var guidFechamento = Guid.Parse(retornoObjetos.GUID.ToString());

                var fechamento = _context.Fechamento.FirstOrDefault(x => x.GUID == guidFechamento);

                if (fechamento == null)
                {
                    fechamento = new global::Models.Estoque.Fechamento();
                }

                // The company is the local one given, and the establishment is resolved by its
                // GUID to the local ID, as in the other services.
                fechamento.Edicao = retornoObjetos.Edicao;
                fechamento.Periodo = retornoObjetos.Periodo;
                fechamento.PeriodoData = retornoObjetos.PeriodoData;
                fechamento.EmpresaID = empresa.ID;
                // Precondition: EstabelecimentoGuid must hold a valid GUID, because Guid.Parse
                // throws on null or malformed text.
                var guidEstabelecimento = Guid.Parse(retornoObjetos.EstabelecimentoGuid);
                var estabelecimento = new EmpresaServico(_context, _caminhoServidor, _guid, _token).BuscaOuCriacaoEstabelecimentoPorGuid(empresa, guidEstabelecimento);
                // When no establishment is found, EstabelecimentoID keeps its current value: the
                // stored one for an existing closing, or the default for a new one.
                if (estabelecimento != null)
                {
                    fechamento.EstabelecimentoID = estabelecimento.ID;
                }

                // ID 0 marks a closing not yet in the database, so only a new closing takes
                // Inclusao and GUID from the service and is added to the set.
                if (fechamento.ID == 0)
                {
                    fechamento.Inclusao = retornoObjetos.Inclusao;
                    fechamento.GUID = retornoObjetos.GUID;

                    _context.Fechamento.Add(fechamento);
                }

                // Saving before the item loop means fechamento.ID holds the stored key, which
                // every item insert below writes as its FechamentoID.
                _context.Save();

                foreach (var item in retornoObjetos.FechamentoItem)
                {
                    var guid = Guid.Parse(item.GUID.ToString());

                    // Items are matched by their own GUID. An item already stored is skipped
                    // entirely, so a later sync does not change its quantity or cost.
                    var fechamentoItem = _context.FechamentoItem.FirstOrDefault(x => x.GUID == guid);

                    if (fechamentoItem == null)
                    {
                        fechamentoItem = new FechamentoItem();

                        var guidProduto = Guid.Parse(item.ItemGuid.ToString());

                        // The product is searched only in the local Item set; when no Item has
                        // this GUID, the line is not inserted.
                        var produto = _context.Item.FirstOrDefault(x => x.GUID == guidProduto);

                        if (produto != null)
                        {
                            fechamentoItem.Edicao = item.Edicao;
                            fechamentoItem.FechamentoID = item.FechamentoID;
                            fechamentoItem.Periodo = item.Periodo;
                            // Company and establishment come from the header just saved, not from
                            // the item, so every line carries its closing's values.
                            fechamentoItem.EmpresaID = fechamento.EmpresaID;
                            fechamentoItem.EstabelecimentoID = fechamento.EstabelecimentoID;
                            fechamentoItem.SetorID = item.SetorID;
                            fechamentoItem.ItemID = produto.ID;
                            fechamentoItem.FechamentoID = fechamento.ID;
                            fechamentoItem.Quantidade = item.Quantidade;
                            fechamentoItem.Custo = item.Custo;



                            // fechamentoItem was created just above and is never added to the
                            // context, so its ID is still 0 here and this branch runs for every
                            // line whose product was found.
                            if (fechamentoItem.ID == 0)
                            {
                                fechamentoItem.Inclusao = item.Inclusao;
                                fechamentoItem.GUID = item.GUID;
                                // The row is written on the cnx connection, outside the context's
                                // unit of work. It is therefore committed on its own and does not
                                // wait for any later Save.
                                ExeculteInsertFechamentoItem(fechamentoItem,cnx);
                            }
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fechamento: " + Infra.Resource.InnerException.Exception(ex));
            }
        }

        private void ExeculteInsertFechamento(Fechamento fechamento)
        {
            string connetionString = _context.Database.Connection.ConnectionString;

            string queryString = "INSERT INTO [Estoque].[Fechamento] (GUID, Inclusao, Edicao, Status, Periodo, PeriodoData, EmpresaID, EstabelecimentoID)VALUES (@GUID, @Inclusao, @Edicao, @Status, @Periodo, @PeriodoData, @EmpresaID, @EstabelecimentoID)";

            using (SqlConnection connection = new SqlConnection(connetionString))
            {
                SqlCommand cmd = new SqlCommand(queryString, connection);
                cmd.Parameters.AddWithValue("@GUID", fechamento.GUID);
                cmd.Parameters.AddWithValue("@Inclusao", fechamento.Inclusao);
                cmd.Parameters.AddWithValue("@Edicao", fechamento.Edicao);
                cmd.Parameters.AddWithValue("@Periodo", fechamento.Periodo);
                cmd.Parameters.AddWithValue("@PeriodoData", fechamento.PeriodoData);
                cmd.Parameters.AddWithValue("@EmpresaID", fechamento.EmpresaID);
                cmd.Parameters.AddWithValue("@EstabelecimentoID", fechamento.EstabelecimentoID);

                try
                {
                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                Console.ReadLine();
            }

        }

        /// <summary>
        /// Writes one FechamentoItem row with a parameterized INSERT on a connection built from cnx
        /// and disposed at the end of the using block.
        /// </summary>
        private void ExeculteInsertFechamentoItem(FechamentoItem fechamento, string cnx)
        {
            string connetionString = cnx;

            string queryString = "INSERT INTO [Estoque].[FechamentoItem]  (GUID, Inclusao, Edicao, Status, FechamentoID, Periodo, EmpresaID, EstabelecimentoID, SetorID, ItemID, Quantidade, Custo, Lote, Fabricacao, Serie, Vencimento) values  (@GUID, @Inclusao, @Edicao, @Status, @FechamentoID, @Periodo, @EmpresaID, @EstabelecimentoID, @SetorID, @ItemID, @Quantidade, @Custo, @Lote, @Fabricacao, @Serie, @Vencimento)";

            using (SqlConnection connection = new SqlConnection(connetionString))
            {
                SqlCommand cmd = new SqlCommand(queryString, connection);
                cmd.Parameters.AddWithValue("@GUID", fechamento.GUID);
                cmd.Parameters.AddWithValue("@Inclusao", fechamento.Inclusao);
                cmd.Parameters.AddWithValue("@Edicao", fechamento.Edicao);
                cmd.Parameters.AddWithValue("@Status", fechamento.Status);
                cmd.Parameters.AddWithValue("@FechamentoID", fechamento.FechamentoID);
                cmd.Parameters.AddWithValue("@Periodo", fechamento.Periodo);
                cmd.Parameters.AddWithValue("@EmpresaID", fechamento.EmpresaID);
                cmd.Parameters.AddWithValue("@EstabelecimentoID", fechamento.EstabelecimentoID);
                cmd.Parameters.AddWithValue("@SetorID", fechamento.SetorID);
                cmd.Parameters.AddWithValue("@ItemID", fechamento.ItemID);
                cmd.Parameters.AddWithValue("@Custo", fechamento.Custo);
                cmd.Parameters.AddWithValue("@Quantidade", fechamento.Quantidade);
                // Null Lote, Fabricacao and Serie are replaced by empty strings. AddWithValue with
                // a null value leaves the parameter without a value, and SQL Server rejects the
                // command for a parameter that was not supplied.
                cmd.Parameters.AddWithValue("@Lote", fechamento.Lote != null ? fechamento.Lote : "");
                cmd.Parameters.AddWithValue("@Fabricacao", fechamento.Fabricacao != null ? fechamento.Fabricacao : "");
                cmd.Parameters.AddWithValue("@Serie", fechamento.Serie != null ? fechamento.Serie : "");
                if (fechamento.Vencimento != null)
                {
                    cmd.Parameters.AddWithValue("@Vencimento", fechamento.Vencimento);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@Vencimento", "");
                }
                
                try
                {
                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception) {
                }
            }

        }
    }
}

/*
 * Exports fiscal XML through APIService.EnviarXML in one of two modes picked by the radio buttons.
 * In file mode the export button handler works through every .xml file in the chosen folder on the
 * UI thread. It reads each file as an NF-e (with or without its protocol wrapper), then as an NF-e
 * event, then as a CF-e SAT, and sends whatever key and totals it found. In database mode
 * VerificaXML counts the pending Documento rows and sets the page fields, then the background
 * worker calls ExecutaXML once per page of 25. ExecutaXML flags each row it sends successfully and
 * counts in pendentesMantidos the rows still pending, which later pages skip.
 */
using ACBr.Net.Core.Extensions;
using Infra.Resource;
using Integration;
using Models;
using Models.Fiscal;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Sincronizador.Views
{
    public partial class FormXML : Form
    {
        Principal principal;
        Models.dbo.Empresa empresa;
        Models.dbo.Estabelecimento estabelecimento;
        /// <summary>
        /// Number of 25-row pages set by VerificaXML; the worker loop runs exactly this many times.
        /// </summary>
        public int quantidadePaginas = 0;
        /// <summary>
        /// Shown in the progress label; VerificaXML sets it to 1 and the worker adds one after each
        /// page.
        /// </summary>
        public int paginaAtual = 0;
        /// <summary>
        /// Rows ExecutaXML left still pending, used as its Skip offset. Rows that got fully flagged
        /// drop out of the query by themselves, so only the leftovers need skipping.
        /// </summary>
        private int pendentesMantidos = 0;

        /// <summary>
        /// Leaves principal, empresa and estabelecimento null, while both export paths read empresa
        /// and estabelecimento.
        /// </summary>
        public FormXML()
        {
            InitializeComponent();
        }

        /// <summary>
        /// principal comes by ref, but only the reference is stored.
        /// </summary>
        public FormXML(ref Principal principal, Models.dbo.Empresa empresa, Models.dbo.Estabelecimento estabelecimento)
        {
            InitializeComponent();
            this.principal = principal;
            this.empresa = empresa;
            this.estabelecimento = estabelecimento;
        }

        private void FormXML_Load(object sender, EventArgs e)
        {
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnExportar_Click(object sender, EventArgs e)
        {      
            // In database mode VerificaXML must run before RunWorkerAsync because it sets
            // quantidadePaginas and resets paginaAtual and pendentesMantidos. The button stays
            // disabled until RunWorkerCompleted, so a second run can't start meanwhile.
            if (rbtArquivos.Checked)
            {
                if (string.IsNullOrEmpty(this.txtCaminho.Text))
                {
                    MessageBox.Show("Selecione a pasta");
                    return;
                }

                // An empty path or a folder with no files returns early with a message.
                var d = new DirectoryInfo(this.txtCaminho.Text);

                var files = d.GetFiles();
                if (!files.Any())
                {
                    MessageBox.Show("Nenhum arquivo nessa pasta");
                    return;
                }

                foreach (var file in files)
                {
                    // string == is ordinal and case-sensitive, so only files ending exactly in
                    // ".xml" are read and others are skipped silently.
                    if (file.Extension == ".xml")
                    {
                        try
                        {
                            Cursor.Current = Cursors.WaitCursor;

                            // Defaults kept when no parse step overwrites them: tipoEmissao is 4
                            // unless the event path sets 5, situacao stays 0 for every file, and
                            // dataEvento stays the current time unless an event supplies dhEvento.
                            string chave = "";
                            decimal valorNf = 0;
                            DateTime dataEmissao = DateTime.Now;
                            string cancelamentoChave = "";
                            string nCliente = "";
                            string cpfCnpj = "";
                            byte tipoEmissao = 4;

                            string xml = File.ReadAllText(file.FullName);
                            string evento = "";
                            DateTime dataEvento = DateTime.Now;
                            byte situacao = 0;
                            try
                            {
                                var ret = new NFe.Classes.nfeProc();
                                
                                // A processed NF-e (root nfeProc) is loaded whole; otherwise the
                                // text is read as a bare NFe and wrapped with an empty protocol,
                                // so the reads below work on both.
                                if (xml.ToLower().Contains("<nfeproc"))
                                {
                                    ret = NFe.Utils.Serializacao.ExtNfeProc.CarregarDeXmlString(new NFe.Classes.nfeProc(), xml);
                                }
                                else
                                {
                                    ret = new NFe.Classes.nfeProc()
                                    {
                                        NFe = NFe.Utils.NFe.ExtNFe.CarregarDeXmlString(new NFe.Classes.NFe(), xml),
                                        protNFe = new NFe.Classes.Protocolo.protNFe()
                                    };
                                }

                                // The Id reduced to digits gives the access key. If any read here
                                // throws, control moves to the event parse in the catch.
                                chave = ret.NFe.infNFe.Id.OnlyNumbers();
                                dataEmissao = ret.NFe.infNFe.ide.dhEmi.DateTime;
                                valorNf = ret.NFe.infNFe.total.ICMSTot.vNF;
                               
                                // The recipient is optional; CPF is used when non-empty, otherwise
                                // CNPJ.
                                if (ret.NFe.infNFe.dest != null)
                                {
                                    nCliente = ret.NFe.infNFe.dest.xNome;
                                    if (!string.IsNullOrEmpty(ret.NFe.infNFe.dest.CPF))
                                    {
                                        cpfCnpj = ret.NFe.infNFe.dest.CPF;
                                    }
                                    else
                                    {
                                        cpfCnpj = ret.NFe.infNFe.dest.CNPJ;
                                    }
                                }
                            }
                            catch
                            {
                                // Expects procEventoNFe/evento/infEvento and takes chNFe and
                                // dhEvento from the last infEvento found. The whole XML becomes
                                // the event payload and the cancelled note's key becomes chave.
                                // Any failure is swallowed, leaving chave empty so the CF-e parse
                                // below runs.
                                try
                                {
                                    XmlDocument doc = new XmlDocument();
                                    doc.LoadXml(xml);
                                    foreach (var docEvento in ((XmlElement)((XmlElement)doc.GetElementsByTagName("procEventoNFe")[0]).GetElementsByTagName("evento")[0]).GetElementsByTagName("infEvento").OfType<XmlElement>())
                                    {
                                        XmlNodeList _chNFe = ((XmlElement)docEvento).GetElementsByTagName("chNFe");
                                        XmlNodeList _dhEvento = ((XmlElement)docEvento).GetElementsByTagName("dhEvento");
                                                                               
                                        cancelamentoChave = _chNFe[0].InnerText;
                                        
                                        dataEvento = Convert.ToDateTime(_dhEvento[0].InnerText);
                                    }
                                    evento = xml;
                                    chave = cancelamentoChave;
                                    tipoEmissao = 5;
                                }
                                catch
                                    {

                                }                            
                               
                            }

                            if (string.IsNullOrEmpty(chave))
                            {
                                // Reached whenever neither the NF-e parse nor the event parse set
                                // a key. If this load throws, the outer catch reports the
                                // file and moves on.
                                var ret = ACBr.Net.DFe.Core.Document.DFeDocument<ACBr.Net.Sat.CFe>.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), Encoding.UTF8);

                                // Same reads as the NF-e branch; DhEmissao.Value throws when the
                                // date is absent, and the outer catch then reports the file.
                                chave = ret.InfCFe.Id.OnlyNumbers();
                                dataEmissao = ret.InfCFe.Ide.DhEmissao.Value;
                                valorNf = ret.InfCFe.Total.VCFe;

                                if (ret.InfCFe.Dest != null)
                                {
                                    nCliente = ret.InfCFe.Dest.Nome;
                                    if (!string.IsNullOrEmpty(ret.InfCFe.Dest?.CPF))
                                    {
                                        cpfCnpj = ret.InfCFe.Dest?.CPF;
                                    }
                                    else
                                    {
                                        cpfCnpj = ret.InfCFe.Dest.CNPJ;
                                    }
                                }                                    
                            }

                            // A file that yields no key is neither sent nor reported.
                            if (!string.IsNullOrEmpty(chave))
                            {

                                // dataEvento is always formatted, so NF-e and CF-e files send the
                                // time they were processed.
                                var enviarXML = new APIService().EnviarXML(empresa.GUID.ToString(), empresa.Nome, estabelecimento.GUID.ToString(), estabelecimento.Nome, xml, chave, tipoEmissao, dataEmissao, valorNf, cpfCnpj,
                                                nCliente, "", situacao, evento, cancelamentoChave, dataEvento.ToString("dd/MM/yyyy HH:mm:ss"));
                                // A refused send shows the API message and the loop goes on with
                                // the next file, with the wait cursor restored for the rest.
                                if (!enviarXML.Success)
                                {
                                    Cursor.Current = Cursors.Default;
                                    MessageBox.Show(enviarXML.Message);
                                    Cursor.Current = Cursors.WaitCursor;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception for one file is shown with its path, and the loop
                            // continues; finally resets the cursor either way.
                            MessageBox.Show($"Importando o xml: {file.FullName}, erro: {Infra.Resource.InnerException.Exception(ex)}");
                            continue;
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }
                                                                        
                    }
                    
                }
                // Shown after the loop regardless of how each file ended, refused or failed ones
                // included.
                MessageBox.Show("Importado com sucesso!");
            }
            else
            {
                 
                VerificaXML();
                this.btnExportar.Enabled = false;
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The path box is disabled, so this dialog is the only way to fill it.
        /// </summary>
        private void btnCaminho_MouseClick(object sender, MouseEventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                txtCaminho.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Ignores Checked, so it runs on every state change, unchecking included, and each run
        /// queries the database again through VerificaXML.
        /// </summary>
        private void rbtBancoDados_CheckedChanged(object sender, EventArgs e)
        {
            lblCaminho.Visible = false;
            txtCaminho.Visible = false;
            btnCaminho.Visible = false;
            this.VerificaXML();
        }

        /// <summary>
        /// Also hides the page counter that VerificaXML may have shown.
        /// </summary>
        private void rbtArquivos_CheckedChanged(object sender, EventArgs e)
        {
            lblCaminho.Visible = true;
            txtCaminho.Visible = true;
            btnCaminho.Visible = true;
            lblQuantidade.Visible = false;
        }

        /// <summary>
        /// Runs on the worker thread; each ExecutaXML call opens its own context. The page count is
        /// fixed before the loop starts.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            for (var i = 0; i < quantidadePaginas; i++)
            {
                this.ExecutaXML();
                paginaAtual++;
                // The percentage passed is just the loop index and is not read; ProgressChanged
                // reads the shared fields instead.
                this.backgroundWorker.ReportProgress(i);
                System.Threading.Thread.Sleep(20);
            }

            e.Result = 0;
        }

        private void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Reads the fields the worker updates rather than the event's values.
            lblQuantidade.Text = paginaAtual.ToString() + "/" + quantidadePaginas.ToString();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Counterpart of the disabling in btnExportar_Click; also hides the counter, the
            // "nothing to sync" text included.
            this.btnExportar.Enabled = true;
            lblQuantidade.Visible = false;
        }

        private void VerificaXML()
        {
            using (EntitiesContext context = new EntitiesContext())
            {
                // Keep this filter identical to the one in ExecutaXML, because the page count
                // comes from it. A document is pending when it is Autorizado or Cancelado and its
                // authorized or cancellation XML is present but not flagged as sent.
                var quantidadeTotal = context.Documento.Where(w => (w.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Autorizado || w.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Cancelado) && ((w.XMLDocumentoAutorizado != null && (w.XMLDocumentoAutorizadoSituacao == null || w.XMLDocumentoAutorizadoSituacao == false)) || (w.XMLDocumentoCancelado != null && (w.XMLDocumentoCanceladoSituacao == null || w.XMLDocumentoCanceladoSituacao == false)))).Count();
                // Example: 60 pending rows gives 60/25 = 2, and 2*25 = 50 < 60, so 3 pages; 50
                // gives exactly 2; 24 gives 1 from the branch below.
                if (quantidadeTotal == 0)
                {
                    quantidadePaginas = 0;
                }
                else if (quantidadeTotal < 25)
                {
                    quantidadePaginas = 1;
                }
                else
                {
                    quantidadePaginas = (int)(quantidadeTotal / 25);
                    if ((quantidadePaginas * 25) < quantidadeTotal)
                    {
                        quantidadePaginas++;
                    }
                }
            }
            // Page numbers are 1-based. ExecutaXML skips the rows earlier pages left pending.
            paginaAtual = 1;
            // Reset so the first ExecutaXML call skips nothing.
            pendentesMantidos = 0;
            lblQuantidade.Visible = true;
            if (quantidadePaginas == 0)
            {
                lblQuantidade.Text = "Não existe nada para sincronizar";
            } else
            {
                lblQuantidade.Text = paginaAtual.ToString() + "/" + quantidadePaginas.ToString();
            }            
        }

        private void ExecutaXML()
        {
            // Each page reruns the pending filter ordered by Emissao. Example: page 1 reads 25
            // rows, 22 get fully flagged and 3 stay pending, so page 2 skips those 3 and takes the
            // next 25.
            using (EntitiesContext context = new EntitiesContext())
            {
                //SINCRONIZAR XML
                var documento = (from w in context.Documento
                                 where (w.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Autorizado || w.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Cancelado) &&
                                         ((w.XMLDocumentoAutorizado != null && (w.XMLDocumentoAutorizadoSituacao == null || w.XMLDocumentoAutorizadoSituacao == false)) ||
                                         (w.XMLDocumentoCancelado != null && (w.XMLDocumentoCanceladoSituacao == null || w.XMLDocumentoCanceladoSituacao == false)))
                                 orderby w.Emissao ascending
                                 select w).Skip(pendentesMantidos).Take(25).ToList();

                APIService api = new APIService();
                foreach (var doc in documento)
                {
                    // chave and xml are always the authorized key and XML; the cancellation fields
                    // stay empty unless the branch below fills them.
                    string chave = doc.Chave;
                    string xml = doc.XMLDocumentoAutorizado;
                    string cancelamentoChave = "";
                    string cancelamentoXML = "";
                    string cancelamentoData = "";
                    // A cancelled document goes out with its cancellation data only after its
                    // authorized XML was sent. Until then only the authorized XML is sent, so a
                    // cancellation takes two successful sends.
                    if (doc.XMLDocumentoAutorizadoSituacao != null && doc.XMLDocumentoAutorizadoSituacao == true && doc.Situacao == (byte)Enumerador.Fiscal.DocumentoDFESituacao.Cancelado)
                    {
                        cancelamentoChave = doc.ChaveCancelamento;
                        cancelamentoXML = doc.XMLDocumentoCancelado;
                        // The cancellation time falls back to the emission time when Cancelamento
                        // is null.
                        if (doc.Cancelamento != null)
                        {
                            cancelamentoData = doc.Cancelamento.Value.ToString("dd/MM/yyyy HH:mm:ss");
                        } else
                        {
                            cancelamentoData = doc.Emissao.ToString("dd/MM/yyyy HH:mm:ss");
                        }
                            
                    }

                    var enviarXML = api.EnviarXML(empresa.GUID.ToString(), empresa.Nome, estabelecimento.GUID.ToString(), estabelecimento.Nome, xml, chave, doc.Situacao, doc.Emissao, doc.TotalNota, doc.CPFCNPJ,
                                        doc.PessoaNome, "", doc.TipoEmissao, cancelamentoXML, cancelamentoChave, cancelamentoData);
                    if (enviarXML.Success)
                    {       

                        // One flag per successful send: the cancellation flag when the authorized
                        // one was already set, otherwise the authorized flag. Saving per document
                        // keeps earlier successes even if a later send fails.
                        if (doc.XMLDocumentoAutorizadoSituacao != null && doc.XMLDocumentoAutorizadoSituacao == true)
                        {
                            doc.XMLDocumentoCanceladoSituacao = true;
                        } else
                        {
                            doc.XMLDocumentoAutorizadoSituacao = true;
                        }

                        context.SaveChangesBasic();
                    }
                    // Counts a row that still matches the pending filter after the flags above,
                    // such as one whose send failed. A cancelled document whose first send flagged
                    // only its authorized XML also counts, so later pages skip it.
                    if ((doc.XMLDocumentoAutorizado != null && doc.XMLDocumentoAutorizadoSituacao != true) ||
                        (doc.XMLDocumentoCancelado != null && doc.XMLDocumentoCanceladoSituacao != true))
                    {
                        pendentesMantidos++;
                    }
                }
            }
        }
    }
}

using System;
using System.Linq;
using System.Windows.Forms;
using Infra.Security;
using Models;
using Models.Pdv;

namespace Sincronizador.Views
{
    /// <summary>
    /// First run: asks for the hashes the central server gave this till (company, establishment,
    /// API address) and the API user, and writes the first Parametro row. Principal reads the
    /// table again when this dialog closes and exits if it is still empty.
    /// </summary>
    public partial class FormConfiguracao : Form
    {
        public FormConfiguracao()
        {
            InitializeComponent();
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            if (new[] { txtEmpresaHASH, txtEstabelecimentoHASH, txtAPIHASH, txtUsuario, txtSenha }.Any(t => string.IsNullOrWhiteSpace(t.Text)))
            {
                MessageBox.Show("Preencha todos os campos", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                using (var context = new EntitiesContext())
                {
                    Salvar(context, txtEmpresaHASH.Text.Trim(), txtEstabelecimentoHASH.Text.Trim(), txtAPIHASH.Text.Trim(), txtUsuario.Text.Trim(), txtSenha.Text);
                }
                Close();
            }
            catch (Exception erro)
            {
                MessageBox.Show(Infra.Resource.InnerException.Exception(erro, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The hashes are stored as typed, as FormConfiguracoes does; the password is stored encoded,
        /// and Principal decodes it at login.
        /// </summary>
        public static Parametro Salvar(EntitiesContext context, string empresaHash, string estabelecimentoHash, string enderecoHash, string usuarioEmail, string senha)
        {
            var parametro = context.Parametro.FirstOrDefault();
            if (parametro == null)
            {
                parametro = new Parametro { GUID = Guid.NewGuid(), Inclusao = DateTime.Now };
                context.Parametro.Add(parametro);
            }
            parametro.Edicao = DateTime.Now;
            parametro.EmpresaHash = empresaHash;
            parametro.EstabelecimentoHash = estabelecimentoHash;
            parametro.EnderecoHash = enderecoHash;
            parametro.UsuarioEmail = usuarioEmail;
            parametro.UsuarioSenha = Cryptography.Codificar(senha);
            context.SaveChanges();
            return parametro;
        }
    }
}

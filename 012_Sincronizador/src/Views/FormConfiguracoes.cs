/*
 * Windows Forms dialog that edits the synchronizer's settings, most of them held in the first
 * Parametro row of the database and two in the executable's appSettings. On Load, atualizaDados
 * copies the row and the config values into the controls; salvar validates the controls, writes
 * them back, calls SaveChanges and hands the updated entity and the chosen sync GUID to the
 * Principal given at construction. Checkbox and radio handlers only toggle which controls are
 * visible or enabled, except ckbMonitorarIntegracoes, which also regenerates the monitoring hash.
 * Three buttons run database maintenance: a T-SQL script that reconciles item values with movement
 * totals, a backup, and a separate update dialog.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

using Model = Models;
using Resource = Infra.Resource;
using Security = Infra.Security.Cryptography;
using Util = Infra.Resource.Util;


namespace Sincronizador.Views
{
    public partial class FormConfiguracoes : Form
    {
        /// <summary>
        /// Set to true by ckbUsuarioDefault_CheckedChanged whenever that box changes state,
        /// including a change made by atualizaDados while loading; salvar copies it to
        /// principal.alterouUsuario only after a successful save.
        /// </summary>
        public bool alterouTipoUsuario;
        /// <summary>
        /// Both atualizaDados and salvar dereference this: it supplies the establishment for the
        /// till filter and receives parametros and estabelecimentoGUID on save.
        /// </summary>
        private Principal principal;
        /// <summary>
        /// This constructor leaves principal null, so loading and saving, which dereference it,
        /// need the ref overload.
        /// </summary>
        public FormConfiguracoes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the reference to the caller's Principal object; since Principal is a class,
        /// changes salvar makes to its members are seen by the caller, but reassigning the caller's
        /// variable later would not reach this field.
        /// </summary>
        public FormConfiguracoes(ref Principal principal)
        {
            InitializeComponent();
            this.principal = principal;
        }

        /// <summary>
        /// Fills every control from the database and config before the user sees the form.
        /// </summary>
        private void FormConfiguracoes_Load(object sender, EventArgs e)
        {
            atualizaDados();
        }

        private void btnSalvar_Click(object sender, EventArgs e)
        {
            salvar();
        }

        /// <summary>
        /// Reads the first Parametro row in a fresh context, copies the controls into it, then
        /// validates the interval, the SQL service name and the till in that order; any early
        /// return skips SaveChanges, so the row in the database is left unchanged and the edits are
        /// dropped when the context is disposed. The two appSettings values are written to the
        /// config file as soon as they are reached, outside the database save.
        /// </summary>
        private void salvar()
        {
            try
            {
                using (Model::EntitiesContext context = new Model::EntitiesContext())
                {
                    // FirstOrDefault returns null when the table is empty; the next line would
                    // then throw NullReferenceException, which the outer catch shows in a message
                    // box.
                    Model::Pdv.Parametro parametros = context.Parametro.FirstOrDefault();
                    parametros.EmpresaHash = txtEmpresaHASH.Text;
                    parametros.EstabelecimentoHash = txtEstabelecimentoHASH.Text;
                    parametros.EnderecoHash = txtAPIHASH.Text;

                    // In default-user mode the email and password come from the user flagged
                    // ResponsavelEmpresa, not from the text boxes.
                    if (ckbUsuarioDefault.Checked)
                    {
                        // When several users are flagged, FirstOrDefault takes whichever row the
                        // query returns first.
                        Model::Seguranca.Usuario responsavelEmpresa = context.Users.FirstOrDefault(x => x.ResponsavelEmpresa == true);
                        if (responsavelEmpresa == null) throw new Exception("Usuário responsável não encontrado");
                        // The password is the fixed prefix marker, the user's Id, then the suffix
                        // marker; for Id 7 it is prefix + "7" + suffix. It is stored unencoded,
                        // and atualizaDados recognises this mode by finding both markers in
                        // UsuarioSenha.
                        string senha = "<PREFIXO_SENHA_PADRAO>" + responsavelEmpresa.Id + "<SUFIXO_SENHA_PADRAO>";
                        parametros.UsuarioEmail = responsavelEmpresa.Email;
                        parametros.UsuarioSenha = senha;
                    }
                    else
                    {
                        // Manual mode: the typed email and the typed password, passed through
                        // Security.Codificar; atualizaDados reverses it with Security.Decodificar.
                        parametros.UsuarioEmail = txtUsuario.Text;
                        // An empty txtSenha still goes through Codificar, so the stored value is
                        // whatever that method returns for an empty string.
                        parametros.UsuarioSenha = Security.Codificar(txtSenha.Text);
                    }

                    // The interval is validated and stored only when the manual-interval radio is
                    // chosen; in grid mode the previous HorarioMinutos is kept.
                    if (rdbHorarioIntervaloManual.Checked)
                    {
                        // Returning here happens before SetServicoSqlServer, so neither the
                        // database nor the config file is touched.
                        if (string.IsNullOrEmpty(txtHorarioIntervaloManualMinutos.Text))
                        {
                            MessageBox.Show("Digite o intervalo de Minutos", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        // Convert.ToInt32 throws FormatException for text such as "5.5" or "abc",
                        // which the outer catch reports; "10" becomes 10 and passes both checks
                        // below.
                        int intervaloManualMinutoConvertido = Convert.ToInt32(txtHorarioIntervaloManualMinutos.Text);

                        // Zero gets its own message even though the next check would also reject
                        // it; "0" stops here, "3" stops at the next check.
                        if (intervaloManualMinutoConvertido == 0)
                        {
                            MessageBox.Show("Intervalo de Minutos não pode ser igual a zero!", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        // The lower bound is 5 minutes; 5 itself is accepted and there is no upper
                        // bound beyond the int range.
                        if (intervaloManualMinutoConvertido < 5)
                        {
                            MessageBox.Show("Intervalo de Minutos não pode ser menor que 5!", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        parametros.HorarioMinutos = intervaloManualMinutoConvertido;

                    }


                    // GradeDeHorario is the time-slot grid and IntervaloManual the fixed interval; atualizaDados
                    // reads the same mapping. HorarioMinutos is rewritten only in interval mode.
                    // The 144 slot flags below (24 hours × 6 ten-minute slots) are stored in
                    // either mode.
                    parametros.Horario = (byte)(rdbHorarioGrade.Checked ? Enumerador.Pdv.SincronizadorHorario.GradeDeHorario : Enumerador.Pdv.SincronizadorHorario.IntervaloManual);

                    //Grade de Horário
                    parametros.Horario0000 = ckbHorario0000.Checked;
                    parametros.Horario0010 = ckbHorario0010.Checked;
                    parametros.Horario0020 = ckbHorario0020.Checked;
                    parametros.Horario0030 = ckbHorario0030.Checked;
                    parametros.Horario0040 = ckbHorario0040.Checked;
                    parametros.Horario0050 = ckbHorario0050.Checked;
                    parametros.Horario0100 = ckbHorario0100.Checked;
                    parametros.Horario0110 = ckbHorario0110.Checked;
                    parametros.Horario0120 = ckbHorario0120.Checked;
                    parametros.Horario0130 = ckbHorario0130.Checked;
                    parametros.Horario0140 = ckbHorario0140.Checked;
                    parametros.Horario0150 = ckbHorario0150.Checked;
                    parametros.Horario0200 = ckbHorario0200.Checked;
                    parametros.Horario0210 = ckbHorario0210.Checked;
                    parametros.Horario0220 = ckbHorario0220.Checked;
                    parametros.Horario0230 = ckbHorario0230.Checked;
                    parametros.Horario0240 = ckbHorario0240.Checked;
                    parametros.Horario0250 = ckbHorario0250.Checked;
                    parametros.Horario0300 = ckbHorario0300.Checked;
                    parametros.Horario0310 = ckbHorario0310.Checked;
                    parametros.Horario0320 = ckbHorario0320.Checked;
                    parametros.Horario0330 = ckbHorario0330.Checked;
                    parametros.Horario0340 = ckbHorario0340.Checked;
                    parametros.Horario0350 = ckbHorario0350.Checked;
                    parametros.Horario0400 = ckbHorario0400.Checked;
                    parametros.Horario0410 = ckbHorario0410.Checked;
                    parametros.Horario0420 = ckbHorario0420.Checked;
                    parametros.Horario0430 = ckbHorario0430.Checked;
                    parametros.Horario0440 = ckbHorario0440.Checked;
                    parametros.Horario0450 = ckbHorario0450.Checked;
                    parametros.Horario0500 = ckbHorario0500.Checked;
                    parametros.Horario0510 = ckbHorario0510.Checked;
                    parametros.Horario0520 = ckbHorario0520.Checked;
                    parametros.Horario0530 = ckbHorario0530.Checked;
                    parametros.Horario0540 = ckbHorario0540.Checked;
                    parametros.Horario0550 = ckbHorario0550.Checked;
                    parametros.Horario0600 = ckbHorario0600.Checked;
                    parametros.Horario0610 = ckbHorario0610.Checked;
                    parametros.Horario0620 = ckbHorario0620.Checked;
                    parametros.Horario0630 = ckbHorario0630.Checked;
                    parametros.Horario0640 = ckbHorario0640.Checked;
                    parametros.Horario0650 = ckbHorario0650.Checked;
                    parametros.Horario0700 = ckbHorario0700.Checked;
                    parametros.Horario0710 = ckbHorario0710.Checked;
                    parametros.Horario0720 = ckbHorario0720.Checked;
                    parametros.Horario0730 = ckbHorario0730.Checked;
                    parametros.Horario0740 = ckbHorario0740.Checked;
                    parametros.Horario0750 = ckbHorario0750.Checked;
                    parametros.Horario0800 = ckbHorario0800.Checked;
                    parametros.Horario0810 = ckbHorario0810.Checked;
                    parametros.Horario0820 = ckbHorario0820.Checked;
                    parametros.Horario0830 = ckbHorario0830.Checked;
                    parametros.Horario0840 = ckbHorario0840.Checked;
                    parametros.Horario0850 = ckbHorario0850.Checked;
                    parametros.Horario0900 = ckbHorario0900.Checked;
                    parametros.Horario0910 = ckbHorario0910.Checked;
                    parametros.Horario0920 = ckbHorario0920.Checked;
                    parametros.Horario0930 = ckbHorario0930.Checked;
                    parametros.Horario0940 = ckbHorario0940.Checked;
                    parametros.Horario0950 = ckbHorario0950.Checked;
                    parametros.Horario1000 = ckbHorario1000.Checked;
                    parametros.Horario1010 = ckbHorario1010.Checked;
                    parametros.Horario1020 = ckbHorario1020.Checked;
                    parametros.Horario1030 = ckbHorario1030.Checked;
                    parametros.Horario1040 = ckbHorario1040.Checked;
                    parametros.Horario1050 = ckbHorario1050.Checked;
                    parametros.Horario1100 = ckbHorario1100.Checked;
                    parametros.Horario1110 = ckbHorario1110.Checked;
                    parametros.Horario1120 = ckbHorario1120.Checked;
                    parametros.Horario1130 = ckbHorario1130.Checked;
                    parametros.Horario1140 = ckbHorario1140.Checked;
                    parametros.Horario1150 = ckbHorario1150.Checked;
                    parametros.Horario1200 = ckbHorario1200.Checked;
                    parametros.Horario1210 = ckbHorario1210.Checked;
                    parametros.Horario1220 = ckbHorario1220.Checked;
                    parametros.Horario1230 = ckbHorario1230.Checked;
                    parametros.Horario1240 = ckbHorario1240.Checked;
                    parametros.Horario1250 = ckbHorario1250.Checked;
                    parametros.Horario1300 = ckbHorario1300.Checked;
                    parametros.Horario1310 = ckbHorario1310.Checked;
                    parametros.Horario1320 = ckbHorario1320.Checked;
                    parametros.Horario1330 = ckbHorario1330.Checked;
                    parametros.Horario1340 = ckbHorario1340.Checked;
                    parametros.Horario1350 = ckbHorario1350.Checked;
                    parametros.Horario1400 = ckbHorario1400.Checked;
                    parametros.Horario1410 = ckbHorario1410.Checked;
                    parametros.Horario1420 = ckbHorario1420.Checked;
                    parametros.Horario1430 = ckbHorario1430.Checked;
                    parametros.Horario1440 = ckbHorario1440.Checked;
                    parametros.Horario1450 = ckbHorario1450.Checked;
                    parametros.Horario1500 = ckbHorario1500.Checked;
                    parametros.Horario1510 = ckbHorario1510.Checked;
                    parametros.Horario1520 = ckbHorario1520.Checked;
                    parametros.Horario1530 = ckbHorario1530.Checked;
                    parametros.Horario1540 = ckbHorario1540.Checked;
                    parametros.Horario1550 = ckbHorario1550.Checked;
                    parametros.Horario1600 = ckbHorario1600.Checked;
                    parametros.Horario1610 = ckbHorario1610.Checked;
                    parametros.Horario1620 = ckbHorario1620.Checked;
                    parametros.Horario1630 = ckbHorario1630.Checked;
                    parametros.Horario1640 = ckbHorario1640.Checked;
                    parametros.Horario1650 = ckbHorario1650.Checked;
                    parametros.Horario1700 = ckbHorario1700.Checked;
                    parametros.Horario1710 = ckbHorario1710.Checked;
                    parametros.Horario1720 = ckbHorario1720.Checked;
                    parametros.Horario1730 = ckbHorario1730.Checked;
                    parametros.Horario1740 = ckbHorario1740.Checked;
                    parametros.Horario1750 = ckbHorario1750.Checked;
                    parametros.Horario1800 = ckbHorario1800.Checked;
                    parametros.Horario1810 = ckbHorario1810.Checked;
                    parametros.Horario1820 = ckbHorario1820.Checked;
                    parametros.Horario1830 = ckbHorario1830.Checked;
                    parametros.Horario1840 = ckbHorario1840.Checked;
                    parametros.Horario1850 = ckbHorario1850.Checked;
                    parametros.Horario1900 = ckbHorario1900.Checked;
                    parametros.Horario1910 = ckbHorario1910.Checked;
                    parametros.Horario1920 = ckbHorario1920.Checked;
                    parametros.Horario1930 = ckbHorario1930.Checked;
                    parametros.Horario1940 = ckbHorario1940.Checked;
                    parametros.Horario1950 = ckbHorario1950.Checked;
                    parametros.Horario2000 = ckbHorario2000.Checked;
                    parametros.Horario2010 = ckbHorario2010.Checked;
                    parametros.Horario2020 = ckbHorario2020.Checked;
                    parametros.Horario2030 = ckbHorario2030.Checked;
                    parametros.Horario2040 = ckbHorario2040.Checked;
                    parametros.Horario2050 = ckbHorario2050.Checked;
                    parametros.Horario2100 = ckbHorario2100.Checked;
                    parametros.Horario2110 = ckbHorario2110.Checked;
                    parametros.Horario2120 = ckbHorario2120.Checked;
                    parametros.Horario2130 = ckbHorario2130.Checked;
                    parametros.Horario2140 = ckbHorario2140.Checked;
                    parametros.Horario2150 = ckbHorario2150.Checked;
                    parametros.Horario2200 = ckbHorario2200.Checked;
                    parametros.Horario2210 = ckbHorario2210.Checked;
                    parametros.Horario2220 = ckbHorario2220.Checked;
                    parametros.Horario2230 = ckbHorario2230.Checked;
                    parametros.Horario2240 = ckbHorario2240.Checked;
                    parametros.Horario2250 = ckbHorario2250.Checked;
                    parametros.Horario2300 = ckbHorario2300.Checked;
                    parametros.Horario2310 = ckbHorario2310.Checked;
                    parametros.Horario2320 = ckbHorario2320.Checked;
                    parametros.Horario2330 = ckbHorario2330.Checked;
                    parametros.Horario2340 = ckbHorario2340.Checked;
                    parametros.Horario2350 = ckbHorario2350.Checked;


                    // Stored as is; this form does not act on it.
                    parametros.IniciarAoAbrir = ckbIniciarAoAbrir.Checked;

                    // Written to the executable's config file immediately, before the service-name
                    // check below, so a return at that check leaves this flag saved while the
                    // database changes are discarded.
                    SetServicoSqlServer(ckbVerificarServicoSQLServer.Checked);

                    // A checked box requires a non-empty service name; an unchecked box stores an
                    // empty name.
                    if (ckbVerificarServicoSQLServer.Checked)
                    {
                        // IsNullOrEmpty does not trim, so a name made only of spaces is accepted.
                        if (string.IsNullOrEmpty(txtVerificarServicoSQLServerNome.Text))
                        {
                            MessageBox.Show("Digite o nome do serviço sql server!", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            txtVerificarServicoSQLServerNome.Focus();
                            // Focus moves to the missing field so the user can type the name and
                            // press save again.
                            return;
                        }

                        // Goes through SaveSettings to the same config file and key read back by
                        // GetServicoSqlServerNome.
                        SetServicoSqlServerNome(txtVerificarServicoSQLServerNome.Text);
                    }
                    else
                    {
                        SetServicoSqlServerNome("");
                    }


                    // The sync target decides the GUID handed to principal: the establishment's
                    // own GUID, or the selected till's GUID.
                    if (rbtSincronizacaoPorEstabelecimento.Checked)
                    {
                        // Clearing FrenteCaixaID is what makes atualizaDados select establishment
                        // mode the next time the form opens.
                        parametros.FrenteCaixaID = null;
                        principal.estabelecimentoGUID = principal.estabelecimento.GUID.ToString();
                    }
                    else
                    {
                        // SelectedValue is null when the till list is empty or nothing is
                        // selected.
                        if (cboFrenteCaixa.SelectedValue == null)
                        {
                            MessageBox.Show("Campo Frente de Caixa Obrigatório", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }

                        // The combo's ValueMember is "ID", so SelectedValue holds the till's ID.
                        parametros.FrenteCaixaID = Convert.ToInt32(cboFrenteCaixa.SelectedValue);
                        // AsNoTracking reads the till without attaching it to the context, so only
                        // parametros is tracked for SaveChanges. If the ID no longer exists,
                        // frenteCaixa is null and the next line throws into the outer catch.
                        Model::Movimentacao.FrenteCaixa frenteCaixa = context.FrenteCaixa.AsNoTracking().FirstOrDefault(f => f.ID == parametros.FrenteCaixaID.Value);
                        // This changes principal before SaveChanges; if the save then fails,
                        // principal keeps the new GUID while the database keeps the old row.
                        principal.estabelecimentoGUID = frenteCaixa.GUID.ToString();
                    }

                    // MonitoramentoHash is saved from the text box whether or not monitoring is
                    // checked.
                    parametros.Monitoramento = ckbMonitorarIntegracoes.Checked;
                    parametros.MonitoramentoHash = txtMonitorarIntegracoes.Text;

                    // Writes every change made to parametros above in one call; a database error
                    // lands in the outer catch, so principal.parametros is not replaced and the
                    // form stays open.
                    context.SaveChanges();
                    // The till is loaded while this context is open: principal reads
                    // parametros.FrenteCaixa (the RabbitMQ queue's name) after it is disposed.
                    context.Entry(parametros).Reference(x => x.FrenteCaixa).Load();
                    // The entity is handed over still attached to a context that is disposed at
                    // the end of this using block.
                    principal.parametros = parametros;
                }

                // Reached only after SaveChanges; every validation failure returns before this
                // point.
                MessageBox.Show("Salvo com sucesso", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.None);
                // The flag reaches principal only on a successful save.
                principal.alterouUsuario = alterouTipoUsuario;
                // Close ends the dialog only on success; on any error the user can correct the
                // fields and save again.
                this.Close();
            }
            catch (Exception erro)
            {
                // InnerException.Exception builds the shown text from the caught exception; the
                // form stays open with the user's input intact.
                MessageBox.Show(Resource::InnerException.Exception(erro, false));
            }
        }


        /// <summary>
        /// Copies the "mark all" box's state to all 144 slot boxes, so checking it selects every
        /// ten-minute slot and clearing it clears them all; individual boxes can be changed
        /// afterwards without affecting this box.
        /// </summary>
        private void ckbMarcarTodos_CheckedChanged(object sender, EventArgs e)
        {
            bool marcar = ckbMarcarTodos.Checked;
            ckbHorario0000.Checked = marcar;
            ckbHorario0010.Checked = marcar;
            ckbHorario0020.Checked = marcar;
            ckbHorario0030.Checked = marcar;
            ckbHorario0040.Checked = marcar;
            ckbHorario0050.Checked = marcar;
            ckbHorario0100.Checked = marcar;
            ckbHorario0110.Checked = marcar;
            ckbHorario0120.Checked = marcar;
            ckbHorario0130.Checked = marcar;
            ckbHorario0140.Checked = marcar;
            ckbHorario0150.Checked = marcar;
            ckbHorario0200.Checked = marcar;
            ckbHorario0210.Checked = marcar;
            ckbHorario0220.Checked = marcar;
            ckbHorario0230.Checked = marcar;
            ckbHorario0240.Checked = marcar;
            ckbHorario0250.Checked = marcar;
            ckbHorario0300.Checked = marcar;
            ckbHorario0310.Checked = marcar;
            ckbHorario0320.Checked = marcar;
            ckbHorario0330.Checked = marcar;
            ckbHorario0340.Checked = marcar;
            ckbHorario0350.Checked = marcar;
            ckbHorario0400.Checked = marcar;
            ckbHorario0410.Checked = marcar;
            ckbHorario0420.Checked = marcar;
            ckbHorario0430.Checked = marcar;
            ckbHorario0440.Checked = marcar;
            ckbHorario0450.Checked = marcar;
            ckbHorario0500.Checked = marcar;
            ckbHorario0510.Checked = marcar;
            ckbHorario0520.Checked = marcar;
            ckbHorario0530.Checked = marcar;
            ckbHorario0540.Checked = marcar;
            ckbHorario0550.Checked = marcar;
            ckbHorario0600.Checked = marcar;
            ckbHorario0610.Checked = marcar;
            ckbHorario0620.Checked = marcar;
            ckbHorario0630.Checked = marcar;
            ckbHorario0640.Checked = marcar;
            ckbHorario0650.Checked = marcar;
            ckbHorario0700.Checked = marcar;
            ckbHorario0710.Checked = marcar;
            ckbHorario0720.Checked = marcar;
            ckbHorario0730.Checked = marcar;
            ckbHorario0740.Checked = marcar;
            ckbHorario0750.Checked = marcar;
            ckbHorario0800.Checked = marcar;
            ckbHorario0810.Checked = marcar;
            ckbHorario0820.Checked = marcar;
            ckbHorario0830.Checked = marcar;
            ckbHorario0840.Checked = marcar;
            ckbHorario0850.Checked = marcar;
            ckbHorario0900.Checked = marcar;
            ckbHorario0910.Checked = marcar;
            ckbHorario0920.Checked = marcar;
            ckbHorario0930.Checked = marcar;
            ckbHorario0940.Checked = marcar;
            ckbHorario0950.Checked = marcar;
            ckbHorario1000.Checked = marcar;
            ckbHorario1010.Checked = marcar;
            ckbHorario1020.Checked = marcar;
            ckbHorario1030.Checked = marcar;
            ckbHorario1040.Checked = marcar;
            ckbHorario1050.Checked = marcar;
            ckbHorario1100.Checked = marcar;
            ckbHorario1110.Checked = marcar;
            ckbHorario1120.Checked = marcar;
            ckbHorario1130.Checked = marcar;
            ckbHorario1140.Checked = marcar;
            ckbHorario1150.Checked = marcar;
            ckbHorario1200.Checked = marcar;
            ckbHorario1210.Checked = marcar;
            ckbHorario1220.Checked = marcar;
            ckbHorario1230.Checked = marcar;
            ckbHorario1240.Checked = marcar;
            ckbHorario1250.Checked = marcar;
            ckbHorario1300.Checked = marcar;
            ckbHorario1310.Checked = marcar;
            ckbHorario1320.Checked = marcar;
            ckbHorario1330.Checked = marcar;
            ckbHorario1340.Checked = marcar;
            ckbHorario1350.Checked = marcar;
            ckbHorario1400.Checked = marcar;
            ckbHorario1410.Checked = marcar;
            ckbHorario1420.Checked = marcar;
            ckbHorario1430.Checked = marcar;
            ckbHorario1440.Checked = marcar;
            ckbHorario1450.Checked = marcar;
            ckbHorario1500.Checked = marcar;
            ckbHorario1510.Checked = marcar;
            ckbHorario1520.Checked = marcar;
            ckbHorario1530.Checked = marcar;
            ckbHorario1540.Checked = marcar;
            ckbHorario1550.Checked = marcar;
            ckbHorario1600.Checked = marcar;
            ckbHorario1610.Checked = marcar;
            ckbHorario1620.Checked = marcar;
            ckbHorario1630.Checked = marcar;
            ckbHorario1640.Checked = marcar;
            ckbHorario1650.Checked = marcar;
            ckbHorario1700.Checked = marcar;
            ckbHorario1710.Checked = marcar;
            ckbHorario1720.Checked = marcar;
            ckbHorario1730.Checked = marcar;
            ckbHorario1740.Checked = marcar;
            ckbHorario1750.Checked = marcar;
            ckbHorario1800.Checked = marcar;
            ckbHorario1810.Checked = marcar;
            ckbHorario1820.Checked = marcar;
            ckbHorario1830.Checked = marcar;
            ckbHorario1840.Checked = marcar;
            ckbHorario1850.Checked = marcar;
            ckbHorario1900.Checked = marcar;
            ckbHorario1910.Checked = marcar;
            ckbHorario1920.Checked = marcar;
            ckbHorario1930.Checked = marcar;
            ckbHorario1940.Checked = marcar;
            ckbHorario1950.Checked = marcar;
            ckbHorario2000.Checked = marcar;
            ckbHorario2010.Checked = marcar;
            ckbHorario2020.Checked = marcar;
            ckbHorario2030.Checked = marcar;
            ckbHorario2040.Checked = marcar;
            ckbHorario2050.Checked = marcar;
            ckbHorario2100.Checked = marcar;
            ckbHorario2110.Checked = marcar;
            ckbHorario2120.Checked = marcar;
            ckbHorario2130.Checked = marcar;
            ckbHorario2140.Checked = marcar;
            ckbHorario2150.Checked = marcar;
            ckbHorario2200.Checked = marcar;
            ckbHorario2210.Checked = marcar;
            ckbHorario2220.Checked = marcar;
            ckbHorario2230.Checked = marcar;
            ckbHorario2240.Checked = marcar;
            ckbHorario2250.Checked = marcar;
            ckbHorario2300.Checked = marcar;
            ckbHorario2310.Checked = marcar;
            ckbHorario2320.Checked = marcar;
            ckbHorario2330.Checked = marcar;
            ckbHorario2340.Checked = marcar;
            ckbHorario2350.Checked = marcar;
        }

        /// <summary>
        /// Loads the first Parametro row and the appSettings values into the controls. Any
        /// exception, such as an empty Parametro table, a null UsuarioSenha or a null principal, is
        /// shown in a message box, and every step after the failing line is skipped, leaving those
        /// controls at their designer values.
        /// </summary>
        private void atualizaDados()
        {
            try
            {
                using (Model::EntitiesContext context = new Model::EntitiesContext())
                {
                    // Same row salvar later edits; FirstOrDefault gives null on an empty table and
                    // the next line then throws into the catch.
                    Model::Pdv.Parametro parametros = context.Parametro.FirstOrDefault();

                    txtEmpresaHASH.Text = parametros.EmpresaHash;
                    txtEstabelecimentoHASH.Text = parametros.EstabelecimentoHash;
                    txtAPIHASH.Text = parametros.EnderecoHash;
                    // Filled in both user modes; in default-user mode the box is hidden below, and
                    // salvar ignores it.
                    txtUsuario.Text = parametros.UsuarioEmail;

                    ckbIniciarAoAbrir.Checked = parametros.IniciarAoAbrir;

                    // Only GradeDeHorario and IntervaloManual check a radio button; any other stored value leaves both
                    // unchecked.
                    rdbHorarioGrade.Checked = parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.GradeDeHorario;
                    rdbHorarioIntervaloManual.Checked = parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.IntervaloManual;
                    // Shown for both modes, so switching to manual interval reveals the last
                    // stored value.
                    txtHorarioIntervaloManualMinutos.Text = parametros.HorarioMinutos.ToString();
                    panelHorarios.Visible = parametros.Horario == (byte)Enumerador.Pdv.SincronizadorHorario.GradeDeHorario;

                    // If this changes the box's state, ckbMonitorarIntegracoes_CheckedChanged runs
                    // first and generates a hash; the next line then replaces it with the stored
                    // MonitoramentoHash, so the saved value is what the user sees.
                    ckbMonitorarIntegracoes.Checked = parametros.Monitoramento;
                    txtMonitorarIntegracoes.Text = parametros.MonitoramentoHash;
                    txtMonitorarIntegracoes.Visible = parametros.Monitoramento;
                    // Runs after the radio buttons are set so the grid and interval controls match
                    // the stored mode.
                    mostraHorarioGrade(rdbHorarioGrade.Checked);

                    ckbHorario0000.Checked = parametros.Horario0000;
                    ckbHorario0010.Checked = parametros.Horario0010;
                    ckbHorario0020.Checked = parametros.Horario0020;
                    ckbHorario0030.Checked = parametros.Horario0030;
                    ckbHorario0040.Checked = parametros.Horario0040;
                    ckbHorario0050.Checked = parametros.Horario0050;
                    ckbHorario0100.Checked = parametros.Horario0100;
                    ckbHorario0110.Checked = parametros.Horario0110;
                    ckbHorario0120.Checked = parametros.Horario0120;
                    ckbHorario0130.Checked = parametros.Horario0130;
                    ckbHorario0140.Checked = parametros.Horario0140;
                    ckbHorario0150.Checked = parametros.Horario0150;
                    ckbHorario0200.Checked = parametros.Horario0200;
                    ckbHorario0210.Checked = parametros.Horario0210;
                    ckbHorario0220.Checked = parametros.Horario0220;
                    ckbHorario0230.Checked = parametros.Horario0230;
                    ckbHorario0240.Checked = parametros.Horario0240;
                    ckbHorario0250.Checked = parametros.Horario0250;
                    ckbHorario0300.Checked = parametros.Horario0300;
                    ckbHorario0310.Checked = parametros.Horario0310;
                    ckbHorario0320.Checked = parametros.Horario0320;
                    ckbHorario0330.Checked = parametros.Horario0330;
                    ckbHorario0340.Checked = parametros.Horario0340;
                    ckbHorario0350.Checked = parametros.Horario0350;
                    ckbHorario0400.Checked = parametros.Horario0400;
                    ckbHorario0410.Checked = parametros.Horario0410;
                    ckbHorario0420.Checked = parametros.Horario0420;
                    ckbHorario0430.Checked = parametros.Horario0430;
                    ckbHorario0440.Checked = parametros.Horario0440;
                    ckbHorario0450.Checked = parametros.Horario0450;
                    ckbHorario0500.Checked = parametros.Horario0500;
                    ckbHorario0510.Checked = parametros.Horario0510;
                    ckbHorario0520.Checked = parametros.Horario0520;
                    ckbHorario0530.Checked = parametros.Horario0530;
                    ckbHorario0540.Checked = parametros.Horario0540;
                    ckbHorario0550.Checked = parametros.Horario0550;
                    ckbHorario0600.Checked = parametros.Horario0600;
                    ckbHorario0610.Checked = parametros.Horario0610;
                    ckbHorario0620.Checked = parametros.Horario0620;
                    ckbHorario0630.Checked = parametros.Horario0630;
                    ckbHorario0640.Checked = parametros.Horario0640;
                    ckbHorario0650.Checked = parametros.Horario0650;
                    ckbHorario0700.Checked = parametros.Horario0700;
                    ckbHorario0710.Checked = parametros.Horario0710;
                    ckbHorario0720.Checked = parametros.Horario0720;
                    ckbHorario0730.Checked = parametros.Horario0730;
                    ckbHorario0740.Checked = parametros.Horario0740;
                    ckbHorario0750.Checked = parametros.Horario0750;
                    ckbHorario0800.Checked = parametros.Horario0800;
                    ckbHorario0810.Checked = parametros.Horario0810;
                    ckbHorario0820.Checked = parametros.Horario0820;
                    ckbHorario0830.Checked = parametros.Horario0830;
                    ckbHorario0840.Checked = parametros.Horario0840;
                    ckbHorario0850.Checked = parametros.Horario0850;
                    ckbHorario0900.Checked = parametros.Horario0900;
                    ckbHorario0910.Checked = parametros.Horario0910;
                    ckbHorario0920.Checked = parametros.Horario0920;
                    ckbHorario0930.Checked = parametros.Horario0930;
                    ckbHorario0940.Checked = parametros.Horario0940;
                    ckbHorario0950.Checked = parametros.Horario0950;
                    ckbHorario1000.Checked = parametros.Horario1000;
                    ckbHorario1010.Checked = parametros.Horario1010;
                    ckbHorario1020.Checked = parametros.Horario1020;
                    ckbHorario1030.Checked = parametros.Horario1030;
                    ckbHorario1040.Checked = parametros.Horario1040;
                    ckbHorario1050.Checked = parametros.Horario1050;
                    ckbHorario1100.Checked = parametros.Horario1100;
                    ckbHorario1110.Checked = parametros.Horario1110;
                    ckbHorario1120.Checked = parametros.Horario1120;
                    ckbHorario1130.Checked = parametros.Horario1130;
                    ckbHorario1140.Checked = parametros.Horario1140;
                    ckbHorario1150.Checked = parametros.Horario1150;
                    ckbHorario1200.Checked = parametros.Horario1200;
                    ckbHorario1210.Checked = parametros.Horario1210;
                    ckbHorario1220.Checked = parametros.Horario1220;
                    ckbHorario1230.Checked = parametros.Horario1230;
                    ckbHorario1240.Checked = parametros.Horario1240;
                    ckbHorario1250.Checked = parametros.Horario1250;
                    ckbHorario1300.Checked = parametros.Horario1300;
                    ckbHorario1310.Checked = parametros.Horario1310;
                    ckbHorario1320.Checked = parametros.Horario1320;
                    ckbHorario1330.Checked = parametros.Horario1330;
                    ckbHorario1340.Checked = parametros.Horario1340;
                    ckbHorario1350.Checked = parametros.Horario1350;
                    ckbHorario1400.Checked = parametros.Horario1400;
                    ckbHorario1410.Checked = parametros.Horario1410;
                    ckbHorario1420.Checked = parametros.Horario1420;
                    ckbHorario1430.Checked = parametros.Horario1430;
                    ckbHorario1440.Checked = parametros.Horario1440;
                    ckbHorario1450.Checked = parametros.Horario1450;
                    ckbHorario1500.Checked = parametros.Horario1500;
                    ckbHorario1510.Checked = parametros.Horario1510;
                    ckbHorario1520.Checked = parametros.Horario1520;
                    ckbHorario1530.Checked = parametros.Horario1530;
                    ckbHorario1540.Checked = parametros.Horario1540;
                    ckbHorario1550.Checked = parametros.Horario1550;
                    ckbHorario1600.Checked = parametros.Horario1600;
                    ckbHorario1610.Checked = parametros.Horario1610;
                    ckbHorario1620.Checked = parametros.Horario1620;
                    ckbHorario1630.Checked = parametros.Horario1630;
                    ckbHorario1640.Checked = parametros.Horario1640;
                    ckbHorario1650.Checked = parametros.Horario1650;
                    ckbHorario1700.Checked = parametros.Horario1700;
                    ckbHorario1710.Checked = parametros.Horario1710;
                    ckbHorario1720.Checked = parametros.Horario1720;
                    ckbHorario1730.Checked = parametros.Horario1730;
                    ckbHorario1740.Checked = parametros.Horario1740;
                    ckbHorario1750.Checked = parametros.Horario1750;
                    ckbHorario1800.Checked = parametros.Horario1800;
                    ckbHorario1810.Checked = parametros.Horario1810;
                    ckbHorario1820.Checked = parametros.Horario1820;
                    ckbHorario1830.Checked = parametros.Horario1830;
                    ckbHorario1840.Checked = parametros.Horario1840;
                    ckbHorario1850.Checked = parametros.Horario1850;
                    ckbHorario1900.Checked = parametros.Horario1900;
                    ckbHorario1910.Checked = parametros.Horario1910;
                    ckbHorario1920.Checked = parametros.Horario1920;
                    ckbHorario1930.Checked = parametros.Horario1930;
                    ckbHorario1940.Checked = parametros.Horario1940;
                    ckbHorario1950.Checked = parametros.Horario1950;
                    ckbHorario2000.Checked = parametros.Horario2000;
                    ckbHorario2010.Checked = parametros.Horario2010;
                    ckbHorario2020.Checked = parametros.Horario2020;
                    ckbHorario2030.Checked = parametros.Horario2030;
                    ckbHorario2040.Checked = parametros.Horario2040;
                    ckbHorario2050.Checked = parametros.Horario2050;
                    ckbHorario2100.Checked = parametros.Horario2100;
                    ckbHorario2110.Checked = parametros.Horario2110;
                    ckbHorario2120.Checked = parametros.Horario2120;
                    ckbHorario2130.Checked = parametros.Horario2130;
                    ckbHorario2140.Checked = parametros.Horario2140;
                    ckbHorario2150.Checked = parametros.Horario2150;
                    ckbHorario2200.Checked = parametros.Horario2200;
                    ckbHorario2210.Checked = parametros.Horario2210;
                    ckbHorario2220.Checked = parametros.Horario2220;
                    ckbHorario2230.Checked = parametros.Horario2230;
                    ckbHorario2240.Checked = parametros.Horario2240;
                    ckbHorario2250.Checked = parametros.Horario2250;
                    ckbHorario2300.Checked = parametros.Horario2300;
                    ckbHorario2310.Checked = parametros.Horario2310;
                    ckbHorario2320.Checked = parametros.Horario2320;
                    ckbHorario2330.Checked = parametros.Horario2330;
                    ckbHorario2340.Checked = parametros.Horario2340;
                    ckbHorario2350.Checked = parametros.Horario2350;

                    // A password containing both markers was built by salvar's default-user
                    // branch; a null UsuarioSenha throws here and the rest of the method is
                    // skipped.
                    if (parametros.UsuarioSenha.Contains("<PREFIXO_SENHA_PADRAO>") && parametros.UsuarioSenha.Contains("<SUFIXO_SENHA_PADRAO>"))
                    {
                        // If this changes the box's state, the CheckedChanged handler also runs
                        // and sets alterouTipoUsuario to true.
                        ckbUsuarioDefault.Checked = true;
                        lblUsuario.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        lblSenha.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        txtUsuario.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        txtSenha.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        // The marker-based value is placed in the hidden password box without
                        // decoding.
                        txtSenha.Text = parametros.UsuarioSenha;
                    }
                    else
                    {
                        ckbUsuarioDefault.Checked = false;
                        lblUsuario.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        lblSenha.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        txtUsuario.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        txtSenha.Visible = ckbUsuarioDefault.Checked == true ? false : true;
                        // A manually entered password was stored through Codificar, so it is
                        // decoded before being shown.
                        txtSenha.Text = Security.Decodificar(parametros.UsuarioSenha);
                    }

                    // Offers only FrenteCaixa rows of Tipo Desktop that belong to the current company
                    // and establishment.
                    var frenteCaixa = context.FrenteCaixa
                        .Where(w => w.EmpresaID == principal.estabelecimento.EmpresaID && w.EstabelecimentoID == principal.estabelecimento.ID && w.Tipo == (byte)Enumerador.Movimentacao.FrenteCaixaTipo.Desktop)
                        .ToList();

                    // The query is run with ToList before binding, while the context is still
                    // open, so the combo holds materialized rows.
                    cboFrenteCaixa.DataSource = frenteCaixa;
                    // ValueMember "ID" is what makes SelectedValue comparable with FrenteCaixaID
                    // here and convertible with Convert.ToInt32 in salvar.
                    cboFrenteCaixa.ValueMember = "ID";
                    cboFrenteCaixa.DisplayMember = "Nome";

                    // A stored till ID means the row was saved in till mode; a null ID means
                    // establishment mode.
                    if (parametros.FrenteCaixaID.HasValue)
                    {
                        rbtSincronizacaoPorFrenteCaixa.Checked = true;
                        cboFrenteCaixa.Enabled = true;
                        // If the stored ID is not among the Desktop tills of this establishment,
                        // the combo cannot show it, and salvar then sees whatever SelectedValue
                        // the combo holds.
                        cboFrenteCaixa.SelectedValue = parametros.FrenteCaixaID.Value;
                    }
                    else
                    {
                        rbtSincronizacaoPorEstabelecimento.Checked = true;
                        cboFrenteCaixa.Enabled = false;
                    }

                    // The value comes from the config file rather than the database; a missing key
                    // reads as false.
                    ckbVerificarServicoSQLServer.Checked = GetServicoSqlServer();

                    if (ckbVerificarServicoSQLServer.Checked)
                    {
                        // Reads the name only when checking is enabled; otherwise the text box
                        // keeps its designer text and is disabled.
                        txtVerificarServicoSQLServerNome.Text = GetServicoSqlServerNome();
                        txtVerificarServicoSQLServerNome.Enabled = true;
                    }
                    else
                    {
                        txtVerificarServicoSQLServerNome.Enabled = false;
                    }
                }

            }
            catch (Exception erro)
            {
                MessageBox.Show(Resource::InnerException.Exception(erro, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps the grid and the interval controls in step with this radio button; the other
        /// radio's handler does the same from its side.
        /// </summary>
        private void rdbHorarioGrade_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbHorarioGrade.Checked)
                mostraHorarioGrade(true);
            else
                mostraHorarioGrade(false);
        }

        /// <summary>
        /// The mirror of rdbHorarioGrade_CheckedChanged, passing the opposite value for the same
        /// radio state.
        /// </summary>
        private void rdbHorarioIntervaloManual_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbHorarioIntervaloManual.Checked)
                mostraHorarioGrade(false);
            else
                mostraHorarioGrade(true);
        }

        /// <summary>
        /// All four controls get the same visibility, the negation of sim.
        /// </summary>
        private void mostraHorarioGrade(bool sim)
        {
            panelHorarios.Visible = !sim;
            lblHorarioIntervaloManualACada.Visible = !sim;
            lblHorarioIntervaloManualMinutos.Visible = !sim;
            txtHorarioIntervaloManualMinutos.Visible = !sim;
        }

        /// <summary>
        /// Filters keystrokes in the minutes box: control characters such as Backspace pass, digits
        /// pass, and '.' passes only when the text has none yet. KeyPress does not see pasted text,
        /// so pasted non-digits reach Convert.ToInt32 in salvar, which throws FormatException into
        /// its catch.
        /// </summary>
        private void txtHorarioIntervaloManualMinutos_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!char.IsControl(e.KeyChar)) && (!char.IsDigit(e.KeyChar)) && (e.KeyChar != '.'))
            {
                // Handled = true drops the character before it reaches the text box.
                e.Handled = true;
            }
            // only allow one decimal point
            if ((e.KeyChar == '.') && ((sender as TextBox).Text.IndexOf('.') > -1))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes without saving; any appSettings write happens only inside salvar.
        /// </summary>
        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes one appSettings key into the config file next to the running executable, adding
        /// the key when it is absent. An I/O or permission error propagates to the caller; in
        /// salvar that is its catch.
        /// </summary>
        public void SaveSettings(string key, string value)
        {
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            System.Configuration.KeyValueConfigurationCollection settings = config.AppSettings.Settings;

            // Update it if it already exists otherwise create a new key
            if (settings[key] != null)
            {
                settings[key].Value = value;
            }
            else
            {
                settings.Add(key, value);
            }

            // Save the configuration
            config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            // Without the refresh, ConfigurationManager.AppSettings would keep returning cached
            // values, and the Get methods below would not see this write until the process
            // restarts.
            System.Configuration.ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
        }

        /// <summary>
        /// Stores the bool as "True" or "False", the form bool.ToString produces and
        /// Convert.ToBoolean reads back.
        /// </summary>
        public void SetServicoSqlServer(bool servidorSqlServer)
        {
            SaveSettings("ServicoSqlServer", servidorSqlServer.ToString());
        }

        /// <summary>
        /// A missing key reads as false; text that Convert.ToBoolean cannot parse throws
        /// FormatException, which atualizaDados catches.
        /// </summary>
        public bool GetServicoSqlServer()
        {
            if (System.Configuration.ConfigurationManager.AppSettings["ServicoSqlServer"] == null)
                return false;
            else
                return Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["ServicoSqlServer"].ToString());
        }

        /// <summary>
        /// Stores an empty string rather than removing the key when checking is disabled.
        /// </summary>
        public void SetServicoSqlServerNome(string nome)
        {
            SaveSettings("ServicoSqlServerNome", nome);
        }

        /// <summary>
        /// A missing key reads as an empty string, the same value salvar writes when checking is
        /// disabled.
        /// </summary>
        public string GetServicoSqlServerNome()
        {
            if (System.Configuration.ConfigurationManager.AppSettings["ServicoSqlServerNome"] == null)
                return "";
            else
                return System.Configuration.ConfigurationManager.AppSettings["ServicoSqlServerNome"].ToString();
        }

        /// <summary>
        /// Hides the user and password fields in default-user mode, since salvar then takes both
        /// from the responsible user.
        /// </summary>
        private void ckbUsuarioDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbUsuarioDefault.Checked)
            {
                lblUsuario.Visible = false;
                lblSenha.Visible = false;
                txtUsuario.Visible = false;
                txtSenha.Visible = false;
            }
            else
            {
                lblUsuario.Visible = true;
                lblSenha.Visible = true;
                txtUsuario.Visible = true;
                txtSenha.Visible = true;
            }

            // Records that the user type was switched; salvar passes this on to
            // principal.alterouUsuario.
            this.alterouTipoUsuario = true;
        }

        /// <summary>
        /// Both sync-mode radios route to the same method, which reads the establishment radio's
        /// state.
        /// </summary>
        private void rbtSincronizacaoPorEstabelecimento_CheckedChanged(object sender, EventArgs e)
        {
            SincronizacaoPor();
        }

        private void rbtSincronizacaoPorFrenteCaixa_CheckedChanged(object sender, EventArgs e)
        {
            SincronizacaoPor();
        }

        /// <summary>
        /// The till combo is enabled only in till mode; salvar ignores it in establishment mode.
        /// </summary>
        private void SincronizacaoPor()
        {
            if (rbtSincronizacaoPorEstabelecimento.Checked)
                cboFrenteCaixa.Enabled = false;
            else
                cboFrenteCaixa.Enabled = true;
        }

        /// <summary>
        /// Opens the database update dialog modally; this form waits until it is closed.
        /// </summary>
        private void BtnAtualizarBaseDados_Click(object sender, EventArgs e)
        {
            var atualizarBancoDados = new FormAtualizarBancoDados();
            atualizarBancoDados.ShowDialog();
        }

        /// <summary>
        /// Enables the name box only while checking is on; salvar also requires the name only then.
        /// </summary>
        private void ckbVerificarServicoSQLServer_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbVerificarServicoSQLServer.Checked)
                txtVerificarServicoSQLServerNome.Enabled = true;
            else
                txtVerificarServicoSQLServerNome.Enabled = false;
        }

        /// <summary>
        /// Runs a T-SQL script that makes each movement's total equal the sum of its items'
        /// ValorBruto by adjusting a single item per movement. The wait cursor is restored in
        /// finally; nothing is shown on success.
        /// </summary>
        private void btnAtualizarPagamentos_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                using (Model::EntitiesContext context = new Model::EntitiesContext())
                {
                    // The outer cursor lists movements, joined to their items, whose item
                    // ValorBruto sum differs from Movimento.Total; movements without items are not
                    // listed. For each one, the inner cursor takes the item with the highest
                    // ValorTotal and subtracts the difference from both its ValorBruto and
                    // ValorTotal. Example: items summing 105 against a total of 100 give a
                    // difference of 5, and an item of 60/60 becomes 55/55; with items summing 95,
                    // the difference is -5 and that item grows by 5.
                    string sql = @"SET NOCOUNT ON;  
  
                                    DECLARE @MovimentoID bigint, @TotalItens money, @TotalMovimento money, @MovimentoItemID BIGiNT, @Diferenca mONEY;
  
                                    DECLARE verificatotaiserrado CURSOR FOR   
                                    select * from(
                                    select  MAX(m.ID) id, SUM(MI.ValorBruto) Itens, max( M.Total) movimento
                                    from
	                                    Movimentacao.Movimento M
	                                    INNER joIN Movimentacao.MovimentoItem mi on m.id = mi.MovimentoID
                                    group by m.id
	                                    ) c
	                                    where 
		                                    itens <> movimento
                                    OPEN verificatotaiserrado  
                                    WHILE (1 = 1)
                                    BEGIN
                                    FETCH NEXT FROM verificatotaiserrado   
                                    INTO @movimentoID, @TotalItens, @TotalMovimento
	                                    IF (@@FETCH_STATUS <> 0)
		                                    BREAK;

	                                    DECLARE P CURSOR FOR 
		
		                                    SELECT  top (1) mi.id, (@TotalItens - @TotalMovimento)
		                                    FROM
			                                    Movimentacao.MovimentoItem mi
		                                    WHERE
			                                    mI.movimentoID = @movimentoID
		                                    order by mi.ValorTotal DESC
	                                    OPEN P;
	                                    WHILE (1 = 1)
	                                    BEGIN
		                                    FETCH NEXT FROM P INTO @MovimentoItemID, @Diferenca
		                                    print cast( @MovimentoItemID as varchar(50))
		                                    print cast( @Diferenca as varchar(50))

		                                    IF (@@FETCH_STATUS <> 0)
			                                    BREAK;
		                                    UPDATE top (1) MI
		                                    SET
			                                    MI.ValorBruto = MI.ValorBruto -@Diferenca , MI.ValorTotal = MI.ValorTotal - @Diferenca
		                                    FROM
			                                    Movimentacao.MovimentoItem MI
		                                    WHERE
			                                    MI.id = @MovimentoItemID
	                                    END;
	                                    CLOSE P;
	                                    DEALLOCATE P;
                                    END 
                                    CLOSE verificatotaiserrado;  
                                    DEALLOCATE verificatotaiserrado; ";

                    // A SQL error comes back as an exception and is shown by the catch below.
                    context.Database.ExecuteSqlCommand(sql);
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show(Resource::InnerException.Exception(erro, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Checking the box generates a new monitoring hash from the EstabelecimentoHash stored in
        /// the database, not from the text box; clearing it only hides the box and keeps its text,
        /// which salvar then saves.
        /// </summary>
        private void ckbMonitorarIntegracoes_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbMonitorarIntegracoes.Checked)
            {
                using (Model::EntitiesContext context = new Model::EntitiesContext())
                {
                    Model::Pdv.Parametro parametros = context.Parametro.FirstOrDefault();
                    // A missing Parametro row makes parametros null and throws here; this handler
                    // has no catch.
                    txtMonitorarIntegracoes.Text = Resource::Util.GetHashMonitoramento(parametros.EstabelecimentoHash);
                }
            }

            txtMonitorarIntegracoes.Visible = ckbMonitorarIntegracoes.Checked;
        }

        /// <summary>
        /// After a Yes confirmation, backs up the database over a separate SqlConnection built from
        /// the EntitiesContext connection string, using a 120-second connect timeout and a
        /// 360-second command timeout. Errors are shown in a message box, and the cursor is reset
        /// in finally.
        /// </summary>
        private void btnBackupBanco_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Deseja fazer o backup do banco de dados agora?", "Confirmação!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // These folders are created on the machine running this form, while BACKUP
                    // DATABASE writes to a path on the SQL Server host, so they line up only when
                    // both run on the same machine.
                    if (!System.IO.Directory.Exists(@"C:\LanroVia"))
                        System.IO.Directory.CreateDirectory(@"C:\LanroVia");
                    if (!System.IO.Directory.Exists(@"C:\LanroVia\Backup"))
                        System.IO.Directory.CreateDirectory(@"C:\LanroVia\Backup");

                    // The two options are removed only when they appear spelled exactly like this,
                    // with the trailing semicolon. A missing "EntitiesContext" entry makes the
                    // indexer return null and this line throws into the catch.
                    var connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["EntitiesContext"].ConnectionString.Replace("MultipleActiveResultSets=True;", "").Replace("Asynchronous Processing=True;", "");
                    Cursor.Current = Cursors.WaitCursor;
                    // The timeout is appended directly, so it is joined correctly only when the
                    // stored connection string ends with a semicolon.
                    using (var sqlConnection = new SqlConnection(connectionString + $"Connection Timeout=120;"))
                    {
                        sqlConnection.Open();
                        using (SqlCommand command = new SqlCommand())
                        {
                            // Backs up only the database named PDV, and only while it is online
                            // (state 0) and not in standby. The file name is path + name + '_' +
                            // the date in CONVERT style 112, giving
                            // C:\LanroVia\Backup\PDV_yyyymmdd.BAK. Two runs on the same day
                            // therefore target the same file, and without INIT, BACKUP appends a
                            // second backup set to it instead of replacing it.
                            string backup = @"DECLARE @name NVARCHAR(256) -- database name  
                                    DECLARE @path NVARCHAR(512) -- path for backup files  
                                    DECLARE @fileName NVARCHAR(512) -- filename for backup  
                                    DECLARE @fileDate NVARCHAR(40) -- used for file name
 
                                    -- specify database backup directory
                                    SET @path = 'C:\LanroVia\Backup\'  
 
                                    -- specify filename format
                                    SELECT @fileDate = CONVERT(NVARCHAR(20),GETDATE(),112) 
 
                                    DECLARE db_cursor CURSOR READ_ONLY FOR  
                                    SELECT name 
                                    FROM master.sys.databases 
                                    WHERE name IN ('PDV')
                                    AND state = 0 -- database is online
                                    AND is_in_standby = 0 -- database is not read only for log shipping
 
                                    OPEN db_cursor   
                                    FETCH NEXT FROM db_cursor INTO @name   
 
                                    WHILE @@FETCH_STATUS = 0   
                                    BEGIN   
                                       SET @fileName = @path + @name + '_' + @fileDate + '.BAK'  
                                       BACKUP DATABASE @name TO DISK = @fileName  
 
                                       FETCH NEXT FROM db_cursor INTO @name   
                                    END   
 
                                    CLOSE db_cursor   
                                    DEALLOCATE db_cursor";
                            command.Connection = sqlConnection;
                            // 360 seconds is allowed for the backup itself, separate from the
                            // 120-second connect timeout.
                            command.CommandTimeout = 360;
                            command.CommandText = backup;
                            // The script selects the database by name, so if no online,
                            // non-standby database called PDV exists, the loop body never runs,
                            // nothing is written and the success message below still appears.
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }

                    // Reached only when ExecuteNonQuery did not throw.
                    MessageBox.Show("Backup feito com sucesso");
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show(Resource::InnerException.Exception(erro, false), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}

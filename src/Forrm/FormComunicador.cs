/*
 * Base window for the communicator's operations. Subclasses override ExecutarAntesDaOperacao and
 * ExecutarOperacao and report through the protected progress, status and error helpers. Executar
 * decides how the steps run: after an optional pen drive choice, hidden mode runs them on the
 * calling thread, while shown mode opens the window modally and runs them from the Shown event,
 * keeping the code in retorno until the user closes the window. Each helper writes to the window's
 * controls and, in web mode, also to Exportacao, and errors also go to the event log.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NORDARIX.Defs;
using NORDARIX.ExportacaoDados;
using NORDARIX.Registro;
using NORDARIX.RegistroREP;
using NORDARIX.USBDevice;
using NORDARIX.Utilitarios;

namespace NORDARIX.Forrm
{
    /// <summary>
    /// Window of every operation. Executar runs ExecutarAntesDaOperacao and ExecutarOperacao and
    /// shows their progress and texts; hidden, it runs them without a window or message boxes. In
    /// web mode every text, the progress and the final code also go to Exportacao (saida.prv).
    /// </summary>
    internal class FormComunicador : Form
    {
        private System.ComponentModel.IContainer components = null;
        protected Panel pnlClient;
        private Label lblProgresso;
        private ProgressBar pgbProgresso;
        private ListBox lstStatus;
        private Button btnFechar;

        /// <summary>
        /// Licence data of the clock; AtualizaEquipamento fills DadosRegistro before calling the
        /// base ExecutarOperacao.
        /// </summary>
        protected ValidarRegistro validarRegistro = new ValidarRegistro();

        /// <summary>
        /// Starts true, so message boxes stay off until Executar sets the real mode.
        /// </summary>
        private bool modoOculto = true;
        private bool executando;
        /// <summary>
        /// Code of the last run, set by ExecutarEtapas in hidden mode or by the Shown handler, and
        /// read by Executar once the window closes.
        /// </summary>
        private int retorno;
        private string unidadePenDrive = "";
        /// <summary>
        /// Written by PenDriveAcaoExecutada on the list's thread and read after
        /// acaoPenDriveRecebida is signalled.
        /// </summary>
        private TipoAcaoExecutar acaoPenDrive = TipoAcaoExecutar.Cancelar;
        private ManualResetEvent acaoPenDriveRecebida = new ManualResetEvent(false);

        public FormComunicador()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Root of the chosen pen drive, ending in "\".
        /// </summary>
        internal string UnidadePenDrive
        {
            get { return unidadePenDrive; }
            set { unidadePenDrive = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlClient = new System.Windows.Forms.Panel();
            this.lblProgresso = new System.Windows.Forms.Label();
            this.pgbProgresso = new System.Windows.Forms.ProgressBar();
            this.lstStatus = new System.Windows.Forms.ListBox();
            this.btnFechar = new System.Windows.Forms.Button();
            this.pnlClient.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlClient
            // 
            this.pnlClient.Controls.Add(this.lblProgresso);
            this.pnlClient.Controls.Add(this.pgbProgresso);
            this.pnlClient.Controls.Add(this.lstStatus);
            this.pnlClient.Controls.Add(this.btnFechar);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 0);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(422, 194);
            this.pnlClient.TabIndex = 0;
            // 
            // lblProgresso
            // 
            this.lblProgresso.Location = new System.Drawing.Point(10, 8);
            this.lblProgresso.Name = "lblProgresso";
            this.lblProgresso.Size = new System.Drawing.Size(402, 30);
            this.lblProgresso.TabIndex = 0;
            // 
            // pgbProgresso
            // 
            this.pgbProgresso.Location = new System.Drawing.Point(10, 40);
            this.pgbProgresso.Name = "pgbProgresso";
            this.pgbProgresso.Size = new System.Drawing.Size(402, 18);
            this.pgbProgresso.TabIndex = 1;
            // 
            // lstStatus
            // 
            this.lstStatus.Location = new System.Drawing.Point(10, 64);
            this.lstStatus.Name = "lstStatus";
            this.lstStatus.Size = new System.Drawing.Size(402, 93);
            this.lstStatus.TabIndex = 2;
            // 
            // btnFechar
            // 
            this.btnFechar.Enabled = false;
            this.btnFechar.Location = new System.Drawing.Point(337, 163);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new System.Drawing.Size(75, 23);
            this.btnFechar.TabIndex = 3;
            this.btnFechar.Text = "Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
            // 
            // FormComunicador
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 194);
            this.Controls.Add(this.pnlClient);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormComunicador";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Comunicador Brinorix REP3";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormComunicador_FormClosing);
            this.Shown += new System.EventHandler(this.FormComunicador_Shown);
            this.pnlClient.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs the operation and returns its code. With modoUSB the user first picks the pen drive;
        /// Cancelar returns RetornoDefs.RETORNO_CANCELADO. Shown, the window stays until the user
        /// closes it.
        /// </summary>
        public int Executar(bool modoUSB, bool modoOculto)
        {
            this.modoOculto = modoOculto;
            // The serial number is exported first, so saida.prv carries it even when the run is
            // cancelled.
            if (Comunicador.Instance.Parametros.ModoWeb)
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_NUMERO_SERIE, 0, Comunicador.Instance.Parametros.NumeroSerie);

            // In shown mode ShowDialog blocks until the window closes, by which time
            // FormComunicador_Shown has stored the code in retorno.
            if (modoUSB && !SelecionarPenDrive())
                retorno = RetornoDefs.RETORNO_CANCELADO;
            else if (modoOculto)
                retorno = ExecutarEtapas();
            else
                ShowDialog();

            if (Comunicador.Instance.Parametros.ModoWeb)
            {
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_RETORNO, 0, retorno.ToString());
                // The final code is added before SalvarEmAquivo writes the collected values.
                Exportacao.SalvarEmAquivo();
            }
            return retorno;
        }

        private int ExecutarEtapas()
        {
            ExecutarAntesDaOperacao();
            return ExecutarOperacao();
        }

        /// <summary>
        /// Shows FPenDriveList over pnlClient. Its OK and Cancelar arrive through OnAcaoExecutada on
        /// another thread, so after OK the answer is awaited.
        /// </summary>
        private bool SelecionarPenDrive()
        {
            PenDriveMngrDataFind unidades = new PenDriveMngrDataFind();
            FPenDriveList listaPenDrive = new FPenDriveList();
            listaPenDrive.OnAcaoExecutada = PenDriveAcaoExecutada;
            // The list must close with OK, its answer must arrive within 5 seconds, and that
            // answer must be Atualizar; any other outcome counts as cancelled.
            if (listaPenDrive.ExecuteForm(unidades, pnlClient) != DialogResult.OK
                || !acaoPenDriveRecebida.WaitOne(5000)
                || acaoPenDrive != TipoAcaoExecutar.Atualizar)
            {
                return false;
            }
            unidadePenDrive = Util.PutSlash(unidades[unidades.IndiceSelecionado].NomeUnidade);
            return true;
        }

        private void PenDriveAcaoExecutada(TipoAcaoExecutar acaoExecutada)
        {
            acaoPenDrive = acaoExecutada;
            acaoPenDriveRecebida.Set();
        }

        protected virtual void ExecutarAntesDaOperacao()
        {
        }

        /// <summary>
        /// The registration check of the full update: within the trial it goes on; expired and
        /// unregistered it answers ERRO_REGISTROEXPIRADO. Unless hidden, RegistroEquipamento is
        /// shown to an unregistered clock.
        /// </summary>
        protected virtual int ExecutarOperacao()
        {
            validarRegistro.VerificarRegistro();
            if (validarRegistro.DadosRegistro.Registrado)
                return RetornoDefs.RETORNO_OK;

            if (!modoOculto)
                new RegistroEquipamento().ExecuteForm(validarRegistro);

            // Read again after the registration screen, so registering there lets the operation go
            // on; an unregistered clock still within its trial also goes on.
            if (validarRegistro.DadosRegistro.Registrado || !validarRegistro.DadosRegistro.Expirado)
                return RetornoDefs.RETORNO_OK;

            AtribuirTextoErro("Registro expirado.", RetornoDefs.ERRO_REGISTROEXPIRADO);
            return RetornoDefs.ERRO_REGISTROEXPIRADO;
        }

        private void FormComunicador_Shown(object sender, EventArgs e)
        {
            // Set before the steps so FormComunicador_FormClosing refuses a user close during
            // them; the finally clears it and enables Fechar even if a step throws.
            executando = true;
            try
            {
                retorno = ExecutarEtapas();
            }
            finally
            {
                executando = false;
                btnFechar.Enabled = true;
            }
        }

        /// <summary>
        /// Only user closes are refused while running; closes for other reasons, such as a system
        /// shutdown, go ahead.
        /// </summary>
        private void FormComunicador_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The window stays while the operation runs.
            if (executando && e.CloseReason == CloseReason.UserClosing)
                e.Cancel = true;
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets a shown window repaint while the operation runs on its thread.
        /// </summary>
        private void AtualizarTela()
        {
            // DoEvents also processes input such as a close request, which
            // FormComunicador_FormClosing refuses while executando is set; a hidden run pumps no
            // messages.
            if (Visible)
                Application.DoEvents();
        }

        protected void AtribuirTextoProgresso(string texto, int codigo)
        {
            lblProgresso.Text = texto;
            if (Comunicador.Instance.Parametros.ModoWeb)
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_STATUS, codigo, texto);
            AtualizarTela();
        }

        protected void AtribuirProgressoMaximo(int maximo)
        {
            // A negative maximum becomes 0, and the bar restarts at 0.
            pgbProgresso.Maximum = Math.Max(maximo, 0);
            AtribuirProgresso(0);
        }

        protected void AtribuirProgresso(int valor)
        {
            // Values are clamped to 0..Maximum, so overshooting the total just fills the bar.
            pgbProgresso.Value = Math.Min(Math.Max(valor, 0), pgbProgresso.Maximum);
            if (Comunicador.Instance.Parametros.ModoWeb)
            {
                // Whole percent by integer division: 150 of 400 gives 37, and a zero maximum
                // exports 0.
                int percentual = pgbProgresso.Maximum > 0 ? pgbProgresso.Value * 100 / pgbProgresso.Maximum : 0;
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_PROGRESSO, 0, percentual.ToString());
            }
            AtualizarTela();
        }

        protected void IncrementarProgresso(int incremento)
        {
            AtribuirProgresso(pgbProgresso.Value + incremento);
        }

        /// <summary>
        /// Adds a status line; tipo is a Defs.Function type, or -1 for a data line.
        /// </summary>
        protected void AdicionarStatus(string texto, int tipo, int codigo)
        {
            // Only warnings get a prefix, and only on screen; the web export gets the raw text.
            lstStatus.Items.Add(tipo == Function.FUNCTION_ADDTEXT_TYPE_WARNING ? "Atenção: " + texto : texto);
            if (Comunicador.Instance.Parametros.ModoWeb)
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_INFORMACOES, codigo, texto, true);
            AtualizarTela();
        }

        protected void AtribuirTextoErro(string texto, int codigo)
        {
            lstStatus.Items.Add("Erro: " + texto);
            // Error texts are logged in any mode, not only in web mode.
            Comunicador.Instance.LogEventos.AdicionarErro(texto);
            if (Comunicador.Instance.Parametros.ModoWeb)
                Exportacao.setValoresParaExp(Exportacao.Definicoes.TIPO_INFO_ERRO, codigo, texto);
            AtualizarTela();
        }

        protected void ExibirMensagemErro(int codigo)
        {
            MostrarErro(string.Format("Erro {0} ao executar a operação.", codigo), codigo);
        }

        protected void ExibirMensagemErro(Exception excecao)
        {
            Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao executar a operação.", excecao);
            // The exception is logged with a fixed text, while the user sees only its Message.
            MostrarErro(excecao.Message, ErroDefs.COMUNICADOR_ERRO);
        }

        private void MostrarErro(string texto, int codigo)
        {
            AtribuirTextoErro(texto, codigo);
            // A hidden run keeps the error in the list, the log and the export, with no message
            // box.
            if (!modoOculto)
                MessageBox.Show(texto, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

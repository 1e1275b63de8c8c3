/*
 * Shows a modal dialog where the user types a 12-character registration key for one equipment
 * item, passes it to ValidarRegistro.RegistrarEquipamento and reports the returned code, either in
 * a message box or, in web mode, through Exportacao. ExecuteForm has to be the entry point: it
 * stores the validator that the closing handler and the Registrar button read, fills in the
 * remaining-days text, and then blocks in ShowDialog. The cancelar flag starts true and only a
 * successful registration clears it, so FormClosing can tell an abandoned registration from a
 * completed one. When the unregistered period has expired, abandoning it either asks for
 * confirmation or exports an error.
 */
using System;
using System.Windows.Forms;
using NORDARIX.Forrm;
using NORDARIX.RegistroREP;
using NORDARIX.ExportacaoDados;
using NORDARIX.Defs;

namespace NORDARIX.Registro
{
    internal class RegistroEquipamento : Form
    {
        /// <summary>
        /// Validator passed to ExecuteForm. It is null until then, so the Registrar and FormClosing
        /// handlers depend on ExecuteForm having run before the dialog is shown.
        /// </summary>
        ValidarRegistro validadorReg;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox ptbChave;
        private System.Windows.Forms.Label lblInformacao;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblInformacao2;
        private System.Windows.Forms.LinkLabel lblLink;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnRegistrar;
        private System.Windows.Forms.TextBox edtChave;
        private System.Windows.Forms.Panel pnlBotton;
        private System.Windows.Forms.Button btnCancelar;
        private System.Windows.Forms.Label lblTempo;
        private System.Windows.Forms.PictureBox ptbAviso;

        public RegistroEquipamento()
        {
            InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistroEquipamento));
            this.ptbChave = new System.Windows.Forms.PictureBox();
            this.lblInformacao = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblInformacao2 = new System.Windows.Forms.Label();
            this.lblLink = new System.Windows.Forms.LinkLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnRegistrar = new System.Windows.Forms.Button();
            this.edtChave = new System.Windows.Forms.TextBox();
            this.pnlBotton = new System.Windows.Forms.Panel();
            this.btnCancelar = new System.Windows.Forms.Button();
            this.lblTempo = new System.Windows.Forms.Label();
            this.ptbAviso = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ptbChave)).BeginInit();
            this.pnlBotton.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ptbAviso)).BeginInit();
            this.SuspendLayout();
            // 
            // ptbChave
            // 
            this.ptbChave.Image = ((System.Drawing.Image)(resources.GetObject("ptbChave.Image")));
            this.ptbChave.Location = new System.Drawing.Point(12, 12);
            this.ptbChave.Name = "ptbChave";
            this.ptbChave.Size = new System.Drawing.Size(48, 48);
            this.ptbChave.TabIndex = 0;
            this.ptbChave.TabStop = false;
            // 
            // lblInformacao
            // 
            this.lblInformacao.AutoSize = true;
            this.lblInformacao.Location = new System.Drawing.Point(67, 13);
            this.lblInformacao.Name = "lblInformacao";
            this.lblInformacao.Size = new System.Drawing.Size(226, 13);
            this.lblInformacao.TabIndex = 1;
            this.lblInformacao.Text = "Bem vindo à tela de Registro do Equipamento!";
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(67, 35);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(381, 36);
            this.lblInfo.TabIndex = 2;
            this.lblInfo.Text = "Para realizar a comunicação com o Equipamento é necessário registrá-lo (procedimento individual, por equipamento).";
            // 
            // lblInformacao2
            // 
            this.lblInformacao2.AutoSize = true;
            this.lblInformacao2.Location = new System.Drawing.Point(67, 71);
            this.lblInformacao2.Name = "lblInformacao2";
            this.lblInformacao2.Size = new System.Drawing.Size(228, 13);
            this.lblInformacao2.TabIndex = 3;
            this.lblInformacao2.Text = "Caso ainda não possua a chave, acesse o link";
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.Location = new System.Drawing.Point(301, 71);
            this.lblLink.Name = "lblLink";
            this.lblLink.Size = new System.Drawing.Size(141, 13);
            this.lblLink.TabIndex = 4;
            this.lblLink.TabStop = true;
            this.lblLink.Text = "www.fornecedor.example/registro";
            this.lblLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLink_LinkClicked);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(67, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(375, 30);
            this.label1.TabIndex = 5;
            this.label1.Text = "O cadastro do Equipamento e a geração de sua chave, poderão ser realizados através de qualquer computador com acesso à internet.";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(67, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(375, 30);
            this.label2.TabIndex = 6;
            this.label2.Text = "Digite no campo abaixo a chave deste Equipamento e clique no botão \"Registrar\".";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(67, 162);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 21);
            this.label3.TabIndex = 7;
            this.label3.Text = "Chave do registro";
            // 
            // btnRegistrar
            // 
            this.btnRegistrar.Enabled = false;
            this.btnRegistrar.Location = new System.Drawing.Point(342, 177);
            this.btnRegistrar.Name = "btnRegistrar";
            this.btnRegistrar.Size = new System.Drawing.Size(75, 23);
            this.btnRegistrar.TabIndex = 9;
            this.btnRegistrar.Text = "Registrar";
            this.btnRegistrar.UseVisualStyleBackColor = true;
            this.btnRegistrar.Click += new System.EventHandler(this.btnRegistrar_Click);
            // 
            // edtChave
            // 
            this.edtChave.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.edtChave.Location = new System.Drawing.Point(70, 179);
            this.edtChave.MaxLength = 12;
            this.edtChave.Name = "edtChave";
            this.edtChave.Size = new System.Drawing.Size(257, 20);
            this.edtChave.TabIndex = 10;
            this.edtChave.TextChanged += new System.EventHandler(this.edtChave_TextChanged);
            // 
            // pnlBotton
            // 
            this.pnlBotton.Controls.Add(this.btnCancelar);
            this.pnlBotton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBotton.Location = new System.Drawing.Point(0, 234);
            this.pnlBotton.Name = "pnlBotton";
            this.pnlBotton.Size = new System.Drawing.Size(460, 33);
            this.pnlBotton.TabIndex = 11;
            // 
            // btnCancelar
            // 
            this.btnCancelar.Location = new System.Drawing.Point(316, 7);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new System.Drawing.Size(130, 23);
            this.btnCancelar.TabIndex = 12;
            this.btnCancelar.Text = "Registrar mais tarde";
            this.btnCancelar.UseVisualStyleBackColor = true;
            this.btnCancelar.Click += new System.EventHandler(this.btnCancelar_Click);
            // 
            // lblTempo
            // 
            this.lblTempo.AutoSize = true;
            this.lblTempo.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblTempo.Location = new System.Drawing.Point(85, 215);
            this.lblTempo.Name = "lblTempo";
            this.lblTempo.Size = new System.Drawing.Size(70, 13);
            this.lblTempo.TabIndex = 12;
            this.lblTempo.Text = "Faltam X dias";
            // 
            // ptbAviso
            // 
            this.ptbAviso.Image = ((System.Drawing.Image)(resources.GetObject("ptbAviso.Image")));
            this.ptbAviso.Location = new System.Drawing.Point(70, 212);
            this.ptbAviso.Name = "ptbAviso";
            this.ptbAviso.Size = new System.Drawing.Size(16, 16);
            this.ptbAviso.TabIndex = 13;
            this.ptbAviso.TabStop = false;
            // 
            // RegistroEquipamento
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 267);
            this.Controls.Add(this.ptbAviso);
            this.Controls.Add(this.lblTempo);
            this.Controls.Add(this.pnlBotton);
            this.Controls.Add(this.edtChave);
            this.Controls.Add(this.btnRegistrar);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblLink);
            this.Controls.Add(this.lblInformacao2);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblInformacao);
            this.Controls.Add(this.ptbChave);
            this.Name = "RegistroEquipamento";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Registro Equipamento - XXXXXXXXXXX";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RegistroEquipamento_FormClosing);
            this.Load += new System.EventHandler(this.RegistroEquipamento_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ptbChave)).EndInit();
            this.pnlBotton.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ptbAviso)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Mostra o form de registro do equipamento
        /// </summary>
        /// <param name="validaRegistro"></param>
        public void ExecuteForm(ValidarRegistro validaRegistro)
        {
            // Set before ShowDialog so that any close other than a successful registration counts
            // as a cancel in FormClosing. That covers the title-bar X, Alt+F4 and the lower
            // button.
            cancelar = true;//inicializa variavel de controle para cancelar a operação 

            this.Text = "Registro Equipamento - " + validaRegistro.DadosRegistro.NumeroREP;
            // Remaining days are 45 minus the days already counted. For example, a QuantidadeDias
            // of 40 gives 5, which is below 7 and turns the text red.
            int dias = 45 - validaRegistro.DadosRegistro.QuantidadeDias;
            lblTempo.Text = string.Format("O período de uso sem registro expira em {0} dia(s).", dias);
            if (dias < 7)
            {
                lblTempo.ForeColor = System.Drawing.Color.Red;
            }

            // An expired period replaces both the text and the colour set above. The lower button
            // also changes its label, because closing now triggers the confirmation in
            // FormClosing.
            if (validaRegistro.DadosRegistro.Expirado)
            {
                lblTempo.Text = "O período de uso sem registro expirou! Registre o Equipamento.";
                lblTempo.ForeColor = System.Drawing.Color.Red;
                btnCancelar.Text = "Cancelar";
            }
            validadorReg = validaRegistro;
            // Modal call that returns only after the form has closed, which means FormClosing has
            // allowed the close.
            this.ShowDialog();
        }

        /// <summary>
        /// Botão cancelar clicado
        /// OBS: Se o botão cancelar for clicado o comunicador sera desativado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            cancelar = true;
            this.Close();
        }

        /// <summary>
        /// Botão Cancelar só antes de fechar o form
        /// OBS: Se o botão cancelar for clicado o comunicador sera desativado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegistroEquipamento_FormClosing(object sender, FormClosingEventArgs e)
        {
            string mensagem = "O período de uso do software sem o registro para esse equipamento expirou. " +
                    "Ao cancelar o registro a comunicação será interrompida. " +
                    "Confirma o cancelamento do registro? ";
            // Action is taken only when the close is a cancel and the period has expired. A cancel
            // before expiry, or the close after a successful registration, goes through silently.
            if (cancelar && validadorReg.DadosRegistro.Expirado)
            {
                // In desktop mode the user is asked, and any answer other than Yes sets e.Cancel
                // and keeps the dialog open. In web mode no prompt is shown: an error record is
                // exported and the close proceeds.
                if (!Comunicador.Instance.Parametros.ModoWeb)
                {
                    if (MessageBoxPRV.Show(mensagem, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                    {
                        e.Cancel = true;
                    }
                }
                else
                {
                    Exportacao.setValoresParaExp("ERR", 21761, "Registro expirado.", false);//Envia mensagem de equipamento sem registro
                }   
            }
        }


        #region EventosForm

        private void RegistroEquipamento_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Mostra as mensagens de registro
        /// </summary>
        /// <param name="codRetorno"></param>
        private void ShowMessageReg(int codRetorno)
        {
            string mensagem = string.Empty;
            MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.Information;
            // Maps the return code from RegistrarEquipamento to a message and an icon. Unlisted
            // codes get a generic message, but the raw code is still passed on in web mode.
            switch (codRetorno)
            {
                case 0:
                    mensagem = "Registro efetuado com sucesso";
                    icon = System.Windows.Forms.MessageBoxIcon.Warning;
                    break;
                case 21765:
                    mensagem = "A chave de registro informada esta inválida.";
                    break;
                case 21766:
                    mensagem = "Falha ao ler as informações do registro.";
                    icon = System.Windows.Forms.MessageBoxIcon.Error;
                    break;
                case 21764:
                    mensagem = "Os dados informados estão inválidos.";
                    break;
                case 21763:
                    mensagem = "Erro ao salvar as informações no registro.";
                    icon = System.Windows.Forms.MessageBoxIcon.Error;
                    break;
                default:
                    mensagem = "Ocorreu um erro na operação.";
                    break;
            }

            // In web mode the message is exported together with the raw code instead of being
            // displayed, so no modal box waits for a user.
            if (Comunicador.Instance.Parametros.ModoWeb)
            {
                Exportacao.setValoresParaExp("ERR", codRetorno, mensagem, false);
            }
            else
            {
                MessageBoxPRV.Show(mensagem, this.Text, MessageBoxButtons.OK, icon);
            }
        }

        /// <summary>
        /// Realiza a acao de gravar o registro no Equipamento
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegistrar_Click(object sender, EventArgs e)
        {
            // Re-entrancy guard: a second click that arrives while the registration call or its
            // message box is still running returns at once. The finally block clears the flag even
            // if RegistrarEquipamento throws.
            if (busy)
                return;
            try
            {
                busy = true;

                int retorno = validadorReg.RegistrarEquipamento(edtChave.Text);

                ShowMessageReg(retorno);


                // Only on RETORNO_OK is cancelar cleared before Close, so FormClosing does not
                // treat this close as an abandoned registration. Any other code leaves the form
                // open for another attempt.
                if (retorno == NORDARIX.Defs.RetornoDefs.RETORNO_OK)
                {
                    cancelar = false;
                    this.Close();
                }
            }
            finally
            {
                busy = false;
            }
        }

        private void lblLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://" + lblLink.Text);
        }

        private bool cancelar;
        private bool busy;

        /// <summary>
        /// The button is enabled only at exactly 12 characters, which matches MaxLength 12 on the
        /// box. Because the box uses upper character casing, typed keys reach RegistrarEquipamento
        /// in uppercase.
        /// </summary>
        private void edtChave_TextChanged(object sender, EventArgs e)
        {
            btnRegistrar.Enabled = false;

            if (edtChave.Text.ToString().Length == 12)
            {
                btnRegistrar.Enabled = true;
            }

        }
        #endregion


    }
}

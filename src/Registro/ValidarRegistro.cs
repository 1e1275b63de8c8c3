using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using NORDARIX.Defs;
using NORDARIX.Registro;
using NORDARIX.Utilitarios;

namespace NORDARIX.RegistroREP
{
    /// <summary>
    /// Registration of a clock. The first check starts a 45-day trial; its dates, the last access
    /// and a registered key stay in "&lt;serial&gt;.ini" in the library's own folder, beside
    /// Comunicador.ini, whatever its BaseDados setting says.
    /// </summary>
    internal class ValidarRegistro
    {
        public const int DIAS_TRIAL = 45;
        private const string SECAO = "REGISTRO";
        private const string FORMATO_DATA = "yyyy-MM-dd HH:mm:ss";

        private InfoRegistro dadosRegistro = new InfoRegistro();

        public InfoRegistro DadosRegistro
        {
            get { return dadosRegistro; }
        }

        private IniFile ArquivoRegistro()
        {
            return new IniFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Comunicador.Instance.Parametros.NumeroSerie + ".ini"));
        }

        /// <summary>
        /// A missing date takes the default; one that cannot be read counts as the earliest date.
        /// </summary>
        private static DateTime LerData(IniFile ini, string chave, DateTime valorPadrao)
        {
            string valor = ini.IniReadValue(SECAO, chave, "");
            DateTime data;
            if (valor.Length == 0)
                return valorPadrao;
            return DateTime.TryParseExact(valor, FORMATO_DATA, CultureInfo.InvariantCulture, DateTimeStyles.None, out data) ? data : DateTime.MinValue;
        }

        /// <summary>
        /// Reads the trial and the registration of the clock in Parametros.NumeroSerie. A stored
        /// key counts only while it is the answer of the registration server. A computer date
        /// before the last access counts as expired.
        /// </summary>
        public void VerificarRegistro()
        {
            IniFile ini = ArquivoRegistro();
            DateTime agora = DateTime.Now;

            dadosRegistro.NumeroREP = Comunicador.Instance.Parametros.NumeroSerie;
            dadosRegistro.DataIniAcesso = LerData(ini, "DataIniAcesso", agora);
            dadosRegistro.DataFimTrial = LerData(ini, "DataFimTrial", dadosRegistro.DataIniAcesso.AddDays(DIAS_TRIAL));
            dadosRegistro.UltimaAcesso = LerData(ini, "UltimaAcesso", agora);

            string chave = ini.IniReadValue(SECAO, "Chave", "");
            dadosRegistro.Registrado = chave.Length > 0 && chave == new validaRegitroViaWeb().enviarDados(dadosRegistro.NumeroREP);
            dadosRegistro.QuantidadeDias = (agora.Date - dadosRegistro.DataIniAcesso.Date).Days;
            dadosRegistro.Expirado = agora > dadosRegistro.DataFimTrial || agora < dadosRegistro.UltimaAcesso;
            if (agora > dadosRegistro.UltimaAcesso)
                dadosRegistro.UltimaAcesso = agora;

            ini.IniWriteValue(SECAO, "DataIniAcesso", dadosRegistro.DataIniAcesso.ToString(FORMATO_DATA, CultureInfo.InvariantCulture));
            ini.IniWriteValue(SECAO, "DataFimTrial", dadosRegistro.DataFimTrial.ToString(FORMATO_DATA, CultureInfo.InvariantCulture));
            ini.IniWriteValue(SECAO, "UltimaAcesso", dadosRegistro.UltimaAcesso.ToString(FORMATO_DATA, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The key is valid only when it is the registration server's answer for this clock.
        /// </summary>
        public int RegistrarEquipamento(string chave)
        {
            string resposta = new validaRegitroViaWeb().enviarDados(dadosRegistro.NumeroREP);
            if (string.IsNullOrEmpty(resposta))
                return RetornoDefs.ERRO_REG_LERINFO;
            if (resposta != chave)
                return RetornoDefs.ERRO_REG_CHAVEINVALIDA;

            // Tipo 2 is a CPF and tipo 1 a CNPJ, as in Empresa.prv.
            string documento = Convert.ToString(dadosRegistro.CPFCNPJ);
            if (dadosRegistro.TipoIdentificador == 2 ? !Util.CPFValido(documento) : !Util.CNPJValido(documento))
                return RetornoDefs.ERRO_REG_DADOSINVALIDOS;

            try
            {
                ArquivoRegistro().IniWriteValue(SECAO, "Chave", chave);
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao salvar o registro do equipamento.", ex);
                return RetornoDefs.ERRO_REG_SALVARDADOS;
            }
            dadosRegistro.Registrado = true;
            return RetornoDefs.RETORNO_OK;
        }
    }
}

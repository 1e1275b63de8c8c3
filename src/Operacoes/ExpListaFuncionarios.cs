/*
 * Exports the device's employee list to the file named in Comunicador's parameters.
 * ExecutarOperacao connects through InterfaceNT, reports progress on a five-step bar, calls
 * exportarListaFuncionarios and then disconnects. That method reads the list over the network
 * through Sincronizador. It writes one code page 1252 line per employee in the
 * badge;PIS;name;SIM/NAO layout that AtualizacaoFuncionario checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using NORDARIX.Defs;
using NORDARIX.BaseDados;
using NORDARIX.Modelo;
using NORDARIX.Utilitarios;


namespace NORDARIX.Operacoes
{
    class ExpListaFuncionarios : Forrm.FormComunicador
    {
        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso("Aguarde...", ErroDefs.ERR_ESPERA_COMANDO);
            AtribuirProgressoMaximo(5);

            try
            {
                int retorno = NET.InterfaceNT.Conectar();

                // A connection error is shown and returned as is; Desconectar is not called,
                // because the finally below has not been entered yet.
                if (retorno != RetornoDefs.RETORNO_OK)
                {
                    this.ExibirMensagemErro(retorno);
                    AtribuirTextoProgresso("Não foi possível obter a lista de funcionários do REP.", ErroDefs.ERR_OPERACAO_CANCELADA);
                    return retorno;
                }
                AtribuirTextoProgresso("Lendo funcionários de REP", ErroDefs.ERR_COLETANDO_FUNCIONARIOS);
                AtribuirProgresso(2);
                try
                {
                    if (this.exportarListaFuncionarios() != RetornoDefs.RETORNO_OK)
                    {
                        AtribuirTextoProgresso("Não foi possível obter a lista de funcionários do REP", ErroDefs.ERR_OPERACAO_CANCELADA);
                        return RetornoDefs.ERRO;
                    }

                    AtribuirProgresso(5);
                    AtribuirTextoProgresso("A exportação foi realizada com sucesso.", ErroDefs.ERR_EXPORTACAO_REALIZADA);
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    // Runs after every outcome of the export once the connection succeeded.
                    NET.InterfaceNT.Desconectar();
                }
            }
            catch (Exception ex)
            {
                // Any exception from connecting, exporting or disconnecting ends up here and
                // returns COMUNICADOR_ERRO.
                AtribuirTextoProgresso("Não foi possível obter a data e a hora do equipamento.", ErroDefs.ERR_COLETANDO_DATAHORA);
                ExibirMensagemErro(ex);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }

        public int exportarListaFuncionarios() {
            grIndividualBiometria grIndividualBio = new grIndividualBiometria();

            List<Funcionario> lista  = new List<Funcionario>();

            string caminhoDestino = Comunicador.Instance.Parametros.CaminhoArquivo;

            // A null path or one shorter than 3 characters returns ERRO_PARAMETRO_INVALIDO.
            if (caminhoDestino == null || caminhoDestino.Length < 3)
                 return RetornoDefs.ERRO_PARAMETRO_INVALIDO;

            // The folder ends at the last backslash or slash; a bare file name is in the current
            // folder.
            int separador = caminhoDestino.LastIndexOfAny(new char[] { '\\', '/' });
            // For example, "C:\saida\lista.txt" gives "C:\saida".
            string diretorio = separador < 0 ? "." : caminhoDestino.Substring(0, separador);

            if (!Directory.Exists(diretorio))
                return RetornoDefs.ERRO_DIRETORIOINVALIDO;

            Sincronizador sinc;
            MemoryStream stream;
            int retorno;

            try {
                // The list is read before the file is opened, so a read failure leaves any
                // existing file untouched. A false result or an exception returns
                // ERR_DEMO_STREAMVIAREDE, while a parsing error code is returned as is.
                sinc = new Sincronizador();
                AtribuirTextoProgresso("Carregando lista de usuários...", ErroDefs.ERR_DEBUG);
                if (!sinc.ObterStreamViaRede(out stream, true))
                    return ErroDefs.ERR_DEMO_STREAMVIAREDE;
                retorno = sinc.ObterListaFuncionarios(stream, out lista);
                if (retorno != RetornoDefs.RETORNO_OK)
                    return retorno;
            }catch {
                return ErroDefs.ERR_DEMO_STREAMVIAREDE;
            }
            
            
            try
            {
                // false overwrites any existing file instead of appending.
                StreamWriter writerBancoDados = new StreamWriter(caminhoDestino,false, Encoding.GetEncoding(1252));

                try {
                    string linha;
                    foreach (Funcionario funcionario in lista) {
                        // Employees whose PIS starts with "FF" are left out, the same filter
                        // ListarUsuariosBiometria uses.
                        if (funcionario.Pis.Substring(0,2) != "FF")
                        {

                            linha = "";
                            // PadLeft and PadRight only widen, so badge "123" becomes
                            // "0000000000000123". A value already longer than its width is written
                            // whole, which makes the line longer than 86 characters.
                            linha += (funcionario.Cracha).PadLeft(16, '0') + ";";
                            linha += (funcionario.Pis).PadLeft(12, '0') + ";";
                            linha += funcionario.Nome.PadRight(52, ' ') + ";";
                            linha += (funcionario.UtilizaLeitorBio ? "SIM" : "NAO");
                            writerBancoDados.WriteLine(linha);
                        }
                    }
                } finally {
					if (writerBancoDados != null)
						writerBancoDados.Dispose();
				}
            }catch {
                // Any failure creating or writing the file returns ERR_CRIACAO_ARQUIVO.
                return ErroDefs.ERR_CRIACAO_ARQUIVO;
            }

            return RetornoDefs.RETORNO_OK;
        }
    }

}

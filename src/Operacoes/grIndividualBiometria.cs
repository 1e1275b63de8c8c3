/*
 * Lists the clock's users and moves one user's fingerprints between the caller and the clock.
 * Every public method passes its work to ExecutarConectado as a delegate, so connecting,
 * disconnecting and turning exceptions into a fixed code happen in one place. Reading looks up the
 * user's fingerprint ids in the listing that LerLista fetches through Sincronizador, then reads
 * each record by id. Writing first decodes and checks every template, pads each one to a full
 * record and sends them all in one packet, so an empty set clears the user's fingerprints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NORDARIX.BaseDados;
using NORDARIX.Defs;
using NORDARIX.GB;
using NORDARIX.Modelo;
using NORDARIX.NET;
using NORDARIX.Protocolo;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Lists the clock's users and reads, writes and deletes one user's fingerprints. Each call
    /// connects and disconnects. A template is the Base64 of the first 499 bytes of the clock's
    /// 500-byte record (498 of template and the status byte); the reader byte is written as 0.
    /// </summary>
    internal class grIndividualBiometria
    {
        /// <summary>
        /// With the 500-byte record of the class comment this is 499, the length every decoded
        /// template must have.
        /// </summary>
        private const int TAM_TEMPLATE = Biometria.TAM_REGISTRO_BIO - 1;

        /// <summary>
        /// Connects, runs the operation and disconnects. An exception is logged and answered with
        /// codigoErro.
        /// </summary>
        private int ExecutarConectado(Func<int> operacao, int codigoErro)
        {
            try
            {
                int retorno = InterfaceNT.Conectar();
                if (retorno != RetornoDefs.RETORNO_OK)
                    return retorno;
                // The finally disconnects even when the delegate throws; a failed Conectar returns
                // its own code without logging, and the delegate never runs.
                try
                {
                    return operacao();
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro no gerenciamento biométrico individual.", ex);
                return codigoErro;
            }
        }

        /// <summary>
        /// Used only inside ExecutarConectado delegates, on the open connection. lista starts empty
        /// and stays empty when the stream cannot be fetched.
        /// </summary>
        private int LerLista(out List<Funcionario> lista, bool lerFuncionarios)
        {
            MemoryStream stream;
            Sincronizador sincronizador = new Sincronizador();
            lista = new List<Funcionario>();
            if (!sincronizador.ObterStreamViaRede(out stream, lerFuncionarios))
                return RetornoDefs.ERRO_FALHA_OBTER_LISTA_FUNCIONARIOS;
            if (sincronizador.ObterListaFuncionarios(stream, out lista) != RetornoDefs.RETORNO_OK)
                return RetornoDefs.ERRO_LISTAGEM_INVALIDA;
            return RetornoDefs.RETORNO_OK;
        }

        public int listarUsuarios(out List<Funcionario> lista, bool lerFuncionarios)
        {
            List<Funcionario> listaLida = new List<Funcionario>();
            // A lambda cannot assign an out parameter, so it fills a local that is copied out
            // afterwards; if Conectar fails, the caller gets that local's empty list.
            int retorno = ExecutarConectado(() => LerLista(out listaLida, lerFuncionarios), RetornoDefs.ERRO_FALHA_OBTER_LISTA_FUNCIONARIOS);
            lista = listaLida;
            return retorno;
        }

        public int LerDigitaisUsuario(string pis, out string[] templates)
        {
            List<string> lidos = new List<string>();
            int retorno = ExecutarConectado(() =>
            {
                List<Funcionario> lista;
                int ret = LerLista(out lista, false);
                if (ret != RetornoDefs.RETORNO_OK)
                    return ret;
                // The argument is zero-padded to 12 characters before comparing, so "1234" matches
                // a listed "000000001234".
                Funcionario funcionario = lista.Find(f => f.Pis == pis.PadLeft(12, '0'));
                if (funcionario == null)
                    return RetornoDefs.ERRO_NAO_PRESENTE_NA_LISTAGEM;
                foreach (ushort idDigital in funcionario.IdsBiometricos)
                {
                    PacoteResposta resposta = InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteLerDigital(idDigital));
                    // One non-OK result ends the loop, so a single unreadable id fails the whole
                    // call.
                    if (resposta.GetDadosReader().ReadInt16() != RetornoDefs.RETORNO_OK)
                        return RetornoDefs.ERRO_FALHA_AO_LER_DIGITAIS;
                    lidos.Add(Convert.ToBase64String(resposta.GetDadosReader().ReadBytes(TAM_TEMPLATE)));
                }
                return RetornoDefs.RETORNO_OK;
            }, RetornoDefs.ERRO_FALHA_AO_LER_DIGITAIS);
            // Templates come back only on full success; any failure gives an empty array, never
            // the records read before it.
            templates = retorno == RetornoDefs.RETORNO_OK ? lidos.ToArray() : new string[0];
            return retorno;
        }

        /// <summary>
        /// Replaces the user's fingerprints with the given ones; none removes them.
        /// </summary>
        private int GravarDigitais(string pis, List<byte[]> digitais)
        {
            return ExecutarConectado(() =>
            {
                PacoteResposta resposta = InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteGravarRegistroBioFunc(pis, digitais));
                short resultado = resposta.GetDadosReader().ReadInt16();
                // Only the not-registered result is mapped to a library code; any other device
                // result, success included, is passed back unchanged.
                if (resultado == ProtocoloDefs.RET_MT_FUNC_NAO_CAD)
                    return RetornoDefs.ERRO_NAO_PRESENTE_NA_LISTAGEM;
                return resultado;
            }, RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL);
        }

        public int GravaDigitaisUsuario(string pis, string[] templates)
        {
            List<byte[]> digitais = new List<byte[]>();
            // Every template is checked before connecting, so one bad Base64 string or one wrong
            // length rejects the call without touching the clock.
            foreach (string template in templates)
            {
                byte[] bytes;
                try
                {
                    bytes = Convert.FromBase64String(template);
                }
                catch
                {
                    return RetornoDefs.ERRO_PARAMETRO_INVALIDO;
                }
                if (bytes.Length != TAM_TEMPLATE)
                    return RetornoDefs.ERRO_PARAMETRO_INVALIDO;
                // Resize appends one zero byte: 499 bytes become a 500-byte record ending in 0.
                Array.Resize(ref bytes, Biometria.TAM_REGISTRO_BIO);
                digitais.Add(bytes);
            }
            // An empty array sends no records and so removes the user's fingerprints, as
            // excluirDigitaisFuncionario does.
            return GravarDigitais(pis, digitais);
        }

        public int excluirDigitaisFuncionario(string pis)
        {
            return GravarDigitais(pis, new List<byte[]>());
        }
    }
}

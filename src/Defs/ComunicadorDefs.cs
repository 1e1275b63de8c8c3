/*
 * Names the log file and the configuration INI file, plus three update files. Also names the
 * sections and keys read from the INI: Pasta and TamMaximo under LOG, Ativo under DEBUG.
 */
using System;

namespace NORDARIX.Defs
{
    /// <summary>
    /// Constantes para leitura e escrita do arquivo ComunicadoRep3.ini
    /// </summary>
    static class ComunicadorDefs
    {
        public const String LOG_NOME_ARQUIVO = "ComunicadorREP3.log";
        public const String CFG_NOME_ARQUIVO = "ComunicadorREP3.ini";
        public const String ATUALIZACAO_FUNCIONARIO = "Funcionarios.prv";
        public const String ATUALIZACAO_CONFIGURACAO = "ConfiguracaoREP.ini";
        public const String ATUALIZACAO_EMPRESA = "Empresa.prv";

        public const String LOG_SECAO_LOG = "LOG";
        public const String LOG_CHAVE_PASTA_LOG = "Pasta";
        public const String LOG_CHAVE_TAM_MAXIMO = "TamMaximo";
        public const String LOG_SECAO_DEBUG = "DEBUG";
        public const String LOG_CHAVE_DEBUG_ATIVO = "Ativo"; 
    }
}

namespace NORDARIX.Defs
{
    /// <summary>
    /// Tipos das linhas de status de FormComunicador.AdicionarStatus; -1 é uma linha de dados.
    /// </summary>
    static class Function
    {
        public const int FUNCTION_ADDTEXT_TYPE_SUCCESS = 0;
        public const int FUNCTION_ADDTEXT_TYPE_INFO = 1;
        public const int FUNCTION_ADDTEXT_TYPE_WARNING = 2;
    }
}

namespace NORDARIX.NET
{
    /// <param name="modulo">Dados do modulo localizado</param>
    public delegate void ModuloLocalizadoDelegate(PITCPInfo modulo);


}

/*
 * Contract for backing up, restoring and generating a test file of fingerprints at a given path,
 * each returning success as a bool; restore also reports alert and fingerprint counts.
 */
namespace NORDARIX.GB
{
    public interface IGerenciamentoBiometrico
    {
        bool EfetuarBackupDigitais(string caminhoNomeArquivo);

        bool EfetuarRestoreDigitais(string caminhoNomeArquivo, out int totAlertas, out int quantidadeDigitais);

        bool GerarArquivoTesteBiometrico(string caminhoNomeArquivo);
    }
}

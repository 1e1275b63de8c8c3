/*
 * Moves the record files for the configured serial number from the pen drive folder
 * UnidadePenDrive into the collection folder. Each file is copied first, and its source is deleted
 * only after that copy succeeds. Progress and status go to the inherited form methods, and each
 * outcome is logged through Comunicador.Instance.LogEventos. ExecutarOperacao returns RETORNO_OK
 * when no file matches or every file moves. It returns ERRO_COMUNICADOR_ERRO_GERAL when any file
 * stays behind or the listing itself throws.
 */
using System;
using System.IO;
using NORDARIX.Defs;
using NORDARIX.Protocolo;
using NORDARIX.Exceptions;
using NORDARIX.Modelo;
using NORDARIX.GB;
using System.Windows.Forms;
using System.Reflection;

namespace NORDARIX.Operacoes
{
    internal class ColetaUSB : Forrm.FormComunicador
    {
        
        /// <summary>
        /// Resolves the destination on every call. An empty CaminhoColeta falls back to the
        /// executable's folder, and a path that does not exist is logged and raises
        /// PastaColetaInvalidaException. The result always ends in a backslash, so a file name can
        /// be appended directly.
        /// </summary>
        private String ObterPastaDestino()
        {
            String retorno = Comunicador.Instance.Parametros.CaminhoColeta;

            if (String.IsNullOrEmpty(retorno))
            {
                retorno = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                if (!Directory.Exists(retorno))
                {
                    PastaColetaInvalidaException ex = new PastaColetaInvalidaException();
                    Comunicador.Instance.LogEventos.AdicionarExcecao("Falha ao criar o afd em: " + retorno, ex);
                    throw ex;
                }
            }

            return retorno + (retorno.EndsWith(@"\") ? "" : @"\");
        }

        protected override int ExecutarOperacao()
        {
            this.AtribuirTextoProgresso("Movendo arquivos...", 16659);
            
            //Atribuir máximo de progresso.
            this.AtribuirProgressoMaximo(1);

            try
            {
              DirectoryInfo di = new DirectoryInfo(UnidadePenDrive);

              // Substring(11, 6) takes characters 12 to 17 of the serial number, so a serial
              // shorter than 17 characters throws and lands in the outer catch. For a 17-character
              // serial ending in "123456", the mask is "CD-AFD*123456.txt".
              String mascara = "CD-AFD*" + Comunicador.Instance.Parametros.NumeroSerie.Substring(11, 6) + ".txt";

              FileInfo[] files = di.GetFiles(mascara);

                if (files.Length == 0)
                {
                   AtribuirProgresso(1);
                   AdicionarStatus("Não existem arquivos a serem coletados", 2, 17240);
                   Comunicador.Instance.LogEventos.AdicionarAlerta("Não existem arquivos a serem coletados");
                  return RetornoDefs.RETORNO_OK;
                }

                // Replaces the maximum of 1 set before the listing with the file count, now that
                // files exist.
                this.AtribuirProgressoMaximo(files.Length);

                int coletados = 0;
                foreach (FileInfo file in files)
                {
                  try
                  {
                     // ObterPastaDestino runs inside the per-file try, so an invalid destination
                     // fails each file separately and leaves it on the pen drive. The copy
                     // overwrites any same-named file already in the destination.
                     File.Copy(file.FullName, ObterPastaDestino() + file.Name, true);
                     File.Delete(file.FullName);
                     coletados++;
                     this.IncrementarProgresso(1);
                  }
                  catch (Exception excep1)
                  {
                     AtribuirTextoProgresso("Não foi possível efetuar a coleta.", 16406);
                     Comunicador.Instance.LogEventos.AdicionarExcecao("Não foi possível efetuar a coleta.", excep1);
                  }
                }
              
              // A file that could not be moved makes the collection fail; it stays on the pen drive.
              if (coletados < files.Length)
              {
                  AdicionarStatus(String.Format("{0} arquivos coletados", coletados), 2, 17241);
                  this.AtribuirTextoErro("Erro no comunicador", RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL);
                  return RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL;
              }
              AtribuirTextoProgresso("Coleta concluída com sucesso!", 16903);
              AdicionarStatus(String.Format("{0} arquivos coletados",files.Length), 0, 17241);
              Comunicador.Instance.LogEventos.AdicionarMensagem(String.Format("Coleta concluída com sucesso. {0} arquivos coletados.", files.Length));
              return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
              AtribuirTextoProgresso("Não foi possível efetuar a coleta.", 16407);
              this.ExibirMensagemErro(ex);
              this.AtribuirTextoErro("Erro no comunicador", RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL);
              return RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL;
            }
        }
    }
}

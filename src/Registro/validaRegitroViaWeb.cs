using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace NORDARIX.Registro
{
   class validaRegitroViaWeb
    {
        //URL do validacao
        private const string URL = "http://www.registro-rep.example/registro/verificaRegistroREP.php";

        //Metodo para se enviar formulario
        private const string METODO = "POST";

        //Variavel que árma formulario
        private const string NOME_VARIAVEL = "nsr";


        /// <summary>
        /// Metodo que envia os numeros para validação
        /// </summary>
        /// <param name="NumeroRep"></param>
        /// <returns>retorna se é valido ou invalido</returns>
        public String enviarDados(String NumeroRep){
            try{
               // A 17-character number has the character at index 10 replaced by '0'. Numbers of
               // any other length are sent unchanged.
               if (NumeroRep.Length == 17)
               {
                  NumeroRep = NumeroRep.Remove(10, 1);
                  NumeroRep = NumeroRep.Insert(10, "0");
               }

                //instanciar obj webcliente
                WebClient objetoEnviado = new WebClient();

                //instaciar obj para arma formulario
                NameValueCollection form = new NameValueCollection();
                // The form value is the Base64 of the UTF-8 bytes, posted as form fields.
                form[NOME_VARIAVEL] = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(NumeroRep));

                //Efetuar a transação por http, com os dados
                byte[] dadosEnviados = objetoEnviado.UploadValues(URL, METODO, form);

                //converte o retorno dos dados
                string resposta = System.Text.Encoding.UTF8.GetString(dadosEnviados);
                
                //liberar objeto
                objetoEnviado.Dispose();

                // The response body is returned as it is. Any exception, including a null
                // NumeroRep, also returns "", so an empty reply cannot be told apart from a
                // failure.
                return resposta;

            }
            catch{
                
                //retorna caso não de para conectar com a internet
                return "";
            }
        }
    }
}

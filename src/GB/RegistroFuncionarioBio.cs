using System;
using System.Collections.Generic;

namespace NORDARIX.GB
{
   /// <summary>
   /// Classe que encapsula armazenamento do registro biométrico do funcionário
   /// </summary>
    class RegistroFuncionarioBio
    {
        /// <summary>
        /// The list is created with the object, so getDigitais never returns null. It returns this
        /// same list, so changes made by the caller alter the stored fingerprints.
        /// </summary>
        private List<Byte[]> digitais = new List<byte[]>();

        /// <summary>
        /// Pis do funcionario
        /// </summary>
        public String Pis { get; set; }

        /// <summary>
        /// Adiciona uma digital na lista de digitais do funcionario
        /// </summary>
        /// <param name="digital">digital para adicionar</param>
        public void AddDigital(byte[] digital)
        {
            // Null and repeated arrays are stored as given.
            digitais.Add(digital);
        }

        /// <summary>
        /// Apaga todas as digitais do funcionario
        /// </summary>
        public void ApagarDigitais()
        {
            digitais.Clear();
        }

        /// <summary>
        /// Recupera a lista de digitais do funcionario
        /// </summary>
        /// <returns>Lista das digitais</returns>
        public List<Byte[]> getDigitais()
        {
            return digitais;
        }
    }
}

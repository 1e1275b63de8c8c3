/*
 * Holds one employee's data: badge, PIS, name, biometric flag, responsible flag and a list of
 * biometric ids, each stored in its own field with no checks.
 */
using System;
using System.Collections.Generic;

namespace NORDARIX.Modelo
{
    internal class Funcionario
    {
        //Campos
        private string pis;
        private string cracha;
        private string nome;
        private bool utilizaLeitorBio;
        private bool isResponsavel;

        public string Cracha
        {
            get { return cracha; }
            set { cracha = value; }
        }
        public string Pis
        {
            get { return pis; }
            set { pis = value; }
        }

        /// <summary>
        /// The list is created together with the object and has only a getter, so it is never null.
        /// Callers add ids to this same list instead of replacing it.
        /// </summary>
        private List<UInt16> idsBiometrico = new List<UInt16>();
        public List<UInt16> IdsBiometricos
        {
            get { return idsBiometrico; }
        }

        public string Nome
        {
            get { return nome; }
            set { nome = value; }
        }

        public bool UtilizaLeitorBio
        {
            get { return utilizaLeitorBio; }
            set { utilizaLeitorBio = value; }
        }

        public bool IsResponsavel { 
            get { return isResponsavel; } 
            set { isResponsavel = value; } 
        }

     
    }
}

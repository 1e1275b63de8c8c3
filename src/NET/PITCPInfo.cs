/*
 * Parses a device's '/'-separated status reply into readable fields. The IP comes from the
 * sender's endpoint and the rest from the reply text. The third segment is a set of one-character
 * flags read by position.
 */
using System;
using System.Net;

namespace NORDARIX.NET
{
    public class PITCPInfo
    {
        private string ip;
        private int porta;
        private string numeroEquipamento;
        private string statusIP;
        private string statusConexao;
        private string modoOperacao;
        private string macAddress;

        public PITCPInfo(IPEndPoint remoteEndPoint, string pacote)
        {
            // The reply needs at least six segments and a third segment of at least five
            // characters, or indexing throws; a non-numeric port makes Convert.ToInt32 throw.
            string[] sl = pacote.Split('/');
            this.ip = remoteEndPoint.Address.ToString();
            this.porta = Convert.ToInt32(sl[1]);

            //I DHCP ativo, M IP fixo, F falta de Informação.
            switch (sl[2][3])
            {
                case 'I':
                    this.statusIP = "DHCP ativo";
                    break;
                case 'M':
                    this.statusIP = "IP fixo";
                    break;
                default:
                    this.statusIP = "Não obtido";
                    break;

            }

            if (sl[2][4] == 'C')
            {
                this.statusConexao = "Aberta";
            }
            else
            {
                this.statusConexao = "Fechada";
            }
            // The equipment number is the fifth and sixth segments joined.
            this.numeroEquipamento = sl[4] + sl[5];

            // Precedence: E at index 2 wins, then any index 1 other than '*', then N at index 0.
            // Example: the flags N*-IC give DHCP ativo, Aberta and Normal.
            if (sl[2][2] == 'E')
            {
                this.modoOperacao = "Modo de Erro";
            }
            else if (sl[2][1] != '*')
            {                
                this.modoOperacao = "Modo de Configuração";
            }
            else
            {
                if(sl[2][0] != 'N')
                {
                    this.modoOperacao = "Modo de Atualização";
                }
                else
                {
                    this.modoOperacao = "Normal";
                }
            }           

        }

        public string IP
        {
            get { return ip; }
        }


        public int Porta
        {
            get { return porta; }
        }

        public string NumeroEquipamento
        {
            get { return numeroEquipamento; }
        }


        public string StatusIP
        {
            get { return statusIP; }
        }

        public string StatusConexao
        {
            get { return statusConexao; }
        }

        public string ModoOperacao
        {
            get { return modoOperacao; }
            set { modoOperacao = value; }
        }


        /// <summary>
        /// The constructor does not set it, so it stays null until assigned.
        /// </summary>
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }
        
    }
}

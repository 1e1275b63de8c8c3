using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using NORDARIX.Defs;
using System.Windows.Forms;
using System.Diagnostics;

namespace NORDARIX.NET
{
    /// <summary>
    /// Classe que tem por objetivo localizar equipamentos presentes em uma determinada sub rede
    /// </summary>
    internal class PITCP
    {
        /// <summary>
        /// One UDP socket serves every search on this instance; replies are read from it until the
        /// search time runs out.
        /// </summary>
        private UdpClient client;
        private int udpPort;
        /// <summary>
        /// Set for the length of a ListarModulos search so a second call made meanwhile (for
        /// example through Application.DoEvents) returns at once instead of sharing the socket.
        /// </summary>
        private bool busy;
        public event NORDARIX.NET.ModuloLocalizadoDelegate OnModuloLocalizado;
        /// <summary>
        /// Construtor da classe que cria um cliente UDP e o estado como não ocupado
        /// </summary>
        public PITCP()
        {
            // Left unbound; the first Send binds it to a local port, and replies come back to that
            // port.
            client = new UdpClient();
            client.EnableBroadcast = true;
            udpPort = 32767;
        }
        /// <summary>
        /// Método que verifica se o código do produto informado esta compreendido na lista de códigos suportados
        /// </summary>
        /// <param name="produto">Código do produto</param>
        /// <param name="lista">Código dos produtos</param>
        /// <returns></returns>
        private bool VerificaProdutoLista(string produto, string[] lista)
        {
            foreach (string listaProd in lista)
            {
                // Substring match, not equality: a reply is accepted when any listed code appears
                // anywhere in its text. An empty code in the list matches every reply.
                if (produto.IndexOf(listaProd) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Método que verifica se o número de equipamento informado esta compreendido no código do produto
        /// </summary>
        /// <param name="produto">Código do produto</param>
        /// <param name="numeroEquipamento">Número do equipamento</param>
        /// <returns></returns>
        private bool VerificaNumeroEquipamento(string[] produto, string numeroEquipamento)
        {
            try
            {
                // A reply is expected to split on '/' into exactly six fields; any other count is
                // rejected before indexing.
                if (produto.Length != 6)
                {
                    return false;
                }
                if (!produto[4].Contains("PRV008"))
                {
                    return false;
                }
                // Builds a 15-character serial from fields 4 and 5: three characters from position
                // 3 of field 4, "0", two from position 6, two from the start of field 5, "0", then
                // six from position 2 of field 5.
                string serialEletronico = produto[4].Substring(3, 3) + "0" +
                        produto[4].Substring(6, 2) +
                        produto[5].Substring(0, 2) + "0" +
                        produto[5].Substring(2, 6);
                // Takes characters 2-4, 6-9 and 11-16 of the serial, each gap filled with "0", so
                // separators at positions 5 and 10 are skipped; the result is also 15 characters,
                // comparable with the one above.
                string numEquipamento = numeroEquipamento.Substring(2, 3) + "0" + numeroEquipamento.Substring(6, 4)
                                + "0" + numeroEquipamento.Substring(11, 6);
                return (numEquipamento.Equals(serialEletronico));
            }
            catch (Exception)
            {
                // A short field or serial makes Substring throw, which is treated as no match
                // rather than an error.
                return false;
            }
        }
        /// <summary>
        /// Método responsável em localizar dispositivos através da rede IP
        /// </summary>
        /// <param name="tempoBusca">
        /// Tempo de busca em milisegundos pelo equipamento na rede IP
        /// </param>
        /// <param name="codProduto">
        /// Array com os códigos dos produtos, que deverão ser localizados na rede IP nos broadcasts enviados pelos dispositivos
        /// </param>
        public void ListarModulos(int tempoBusca, string[] codProduto)
        {
            // Re-entrancy guard: the overlapping call gets no search and no events, and no error.
            if (busy) //Se estiver efetuando a leitura pela sub-rede
            {
                return;
            }
            busy = true;
            try
            {
                byte[] m_byteSend = new byte[1];
                byte[] m_byteReceive;
                // Reused as the ref argument of Receive, so after each read it holds the sender of
                // that reply.
                IPEndPoint m_remoteEP = new IPEndPoint(IPAddress.Parse("255.255.255.255"), udpPort);
                ASCIIEncoding encoding = new ASCIIEncoding();
                string infoModulo = "";
                try
                {
                    // The query is the single byte 'X'; any device that answers is a candidate.
                    m_byteSend[0] = Convert.ToByte('X');
                    client.Send(m_byteSend, 1, m_remoteEP);
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    // Polls Available instead of blocking on Receive so the time limit is kept and
                    // the UI keeps pumping messages. With tempoBusca 0 or less the loop never runs
                    // and nothing is found.
                    while (stopWatch.ElapsedMilliseconds < tempoBusca)
                    {
                        if (client.Available <= 0)
                        {
                            Application.DoEvents();
                            continue;
                        }
                        m_byteReceive = client.Receive(ref m_remoteEP);
                        infoModulo = encoding.GetString(m_byteReceive);
                        // A null or empty product list accepts every reply.
                        if (codProduto == null || codProduto.Length == 0 || VerificaProdutoLista(infoModulo, codProduto))
                        {
                            PITCPInfo pitcpInfo = new PITCPInfo(m_remoteEP, infoModulo);
                            if (OnModuloLocalizado != null)
                            {
                                // Each handler runs asynchronously on a thread-pool thread, so it
                                // may run after this method returns and must not touch form
                                // controls directly. BeginInvoke takes one subscriber at a time.
                                foreach (ModuloLocalizadoDelegate handler in OnModuloLocalizado.GetInvocationList())
                                    handler.BeginInvoke(pitcpInfo, null, null);
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    throw;
                }

            }
            finally
            {
                // Cleared in finally so a socket error does not leave the instance permanently
                // busy.
                busy = false;
            }
        }
        /// <summary>
        /// Método responsável em localizar dispositivos através da rede IP
        /// </summary>
        /// <param name="tempoBusca">
        /// Tempo de busca em milisegundos pelo equipamento na rede IP
        /// </param>
        /// <param name="codProduto">
        /// Array com os códigos dos produtos, que deverão ser localizados na rede IP nos broadcasts enviados pelos dispositivos
        /// </param>
        /// <param name="numeroEquipamento">Número do equipamento que deseja localizar (serial)</param>
        public void ListarModulos(int tempoBusca, string[] codProduto, string numeroEquipamento)
        {
            if (busy) //Se estiver efetuando a leitura pela sub-rede
            {
                return;
            }
            busy = true;
            try
            {
                byte[] m_byteSend = new byte[1];
                byte[] m_byteReceive;
                IPEndPoint m_remoteEP = new IPEndPoint(IPAddress.Parse("255.255.255.255"), udpPort);
                ASCIIEncoding encoding = new ASCIIEncoding();
                string infoModulo = "";
                try
                {
                    m_byteSend[0] = Convert.ToByte('X');
                    client.Send(m_byteSend, 1, m_remoteEP);
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    while (stopWatch.ElapsedMilliseconds < tempoBusca)
                    {
                        if (client.Available <= 0)
                        {
                            Application.DoEvents();
                            continue;
                        }
                        m_byteReceive = client.Receive(ref m_remoteEP);
                        infoModulo = encoding.GetString(m_byteReceive);
                        if (codProduto == null || codProduto.Length == 0 || VerificaProdutoLista(infoModulo, codProduto))
                        {
                            string[] produto = infoModulo.Split(new char[] { '/' });
                            // Only replies whose serial fields match numeroEquipamento raise the
                            // event; the product-code filter runs first.
                            if (VerificaNumeroEquipamento(produto, numeroEquipamento))
                            {
                                PITCPInfo pitcpInfo = new PITCPInfo(m_remoteEP, infoModulo);
                                if (OnModuloLocalizado != null)
                                {
                                    foreach (ModuloLocalizadoDelegate handler in OnModuloLocalizado.GetInvocationList())
                                        handler.BeginInvoke(pitcpInfo, null, null);
                                }
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                busy = false;
            }
        }
        /// <summary>
        /// Localiza um equipamento repp na rede IP através do número serial
        /// </summary>
        /// <param name="tempoBusca">Tempo de busca pelo equipamento</param>
        /// <param name="numeroSerial">Número serial do equipamento a ser localizado</param>
        /// <param name="pitcpInfo">Informações do equipamento localizado</param>
        /// <returns>False caso o equipamento não tenha sido localizado, True caso contrário</returns>
        public bool LocalizarREP(int tempoBusca, string numeroSerial, out PITCPInfo pitcpInfo)
        {
            pitcpInfo = null;
            byte[] m_byteSend = new byte[1];
            byte[] m_byteReceive;
            IPEndPoint m_remoteEP = new IPEndPoint(IPAddress.Parse("255.255.255.255"), udpPort);
            ASCIIEncoding encoding = new ASCIIEncoding();
            string infoModulo = "";
            try
            {
                m_byteSend[0] = Convert.ToByte('X');
                client.Send(m_byteSend, 1, m_remoteEP);
                Stopwatch stopWatch = Stopwatch.StartNew();
                while (stopWatch.ElapsedMilliseconds < tempoBusca)
                {
                    if (client.Available <= 0)
                    {
                        Application.DoEvents();
                        continue;
                    }
                    m_byteReceive = client.Receive(ref m_remoteEP);
                    infoModulo = encoding.GetString(m_byteReceive);
                    // With no serial given, the first device that answers is returned.
                    if (numeroSerial != null && numeroSerial.Length != 0)
                    {
                        string[] produto = infoModulo.Split(new char[] { '/' });
                        if (!VerificaNumeroEquipamento(produto, numeroSerial))
                        {
                            continue;
                        }
                    }
                    pitcpInfo = new PITCPInfo(m_remoteEP, infoModulo);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }




    }
}

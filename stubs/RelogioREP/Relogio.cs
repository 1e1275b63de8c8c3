// STAND-IN: not a real time clock (REP). It answers the library's TCP protocol on every local
// address from a state file (Estado.cs), so that every job can run here, and the search by serial
// on UDP port 32767. It follows the library's own code (src/): frames and CRC Protocolo/Pacote.cs
// and PacoteResposta.cs, greeting Modelo/Modelo.cs getInfoREP, login and signatures
// NET/InterfaceNT.cs Conectar and Protocolo/FactoryPacotes.cs GetPacoteLogin and GetTagPacote,
// commands Protocolo/FactoryPacotes.cs, the search NET/PITCP.cs LocalizarREP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace RelogioREP
{
    public class Relogio
    {
        private const int TAM_PAGINA = 264;
        private const int PAGINA_RESPONSAVEIS = 7;
        private const int PAGINA_BOBINA = 8;
        private const int PAGINA_USUARIOS = 0x100;
        private const int PAGINA_NOMES = 0x200;
        private const int TOTAL_PAGINAS = 0x500;
        private const int MAX_USUARIOS = 3000;
        private const int MAX_FALHAS_LOGIN = 3;
        private const int PORTA_BUSCA = 32767;

        // Results (ProtocoloDefs)
        private const short OK = 0;
        private const short MRP_ERRO = 0x104;
        private const short MRP_DATA_INVALIDA = 0x107;
        private const short MT_CHEIA = 0x403;
        private const short FUNC_NAO_CAD = 0x404;
        private const short QTD_DIG_EXCEDIDA = 0x405;
        private const short SENHA_INVALIDA = 0x701;
        private const short TENTATIVAS_EXCEDIDAS = 0x704;
        private const short RESPONSAVEL_NAO_CAD = 0x902;

        // Commands of error replies (ProtocoloDefs 0x50-0x57)
        private const byte CMD_ERRO_AUTENTICACAO = 0x50;
        private const byte CMD_INVALIDO = 0x51;
        private const byte CMD_PARAMETRO_INVALIDO = 0x52;
        private const byte CMD_LOGIN_NAO_EFETUADO = 0x53;
        private const byte CMD_ERRO_CRC = 0x57;

        private readonly Estado estado;
        private readonly TcpListener servidor;
        private readonly UdpClient busca;
        private readonly DateTime inicio;
        private readonly string chavePublica;
        private TimeSpan ajusteRelogio;
        private int falhasLogin;

        public Relogio(Estado estado, int porta)
        {
            this.estado = estado;
            servidor = new TcpListener(IPAddress.Any, porta);
            busca = new UdpClient();
            // Every stand-in on this machine answers the search, as every clock on a network does.
            busca.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            RsaKeyPairGenerator gerador = new RsaKeyPairGenerator();
            gerador.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair par = gerador.GenerateKeyPair();
            // A new key pair is generated at every start, so the key that ObterChavePublica reads
            // changes each time this program runs, whereas a clock keeps one key.
            chavePublica = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(par.Public).GetEncoded());
            // The clock's time at start; the employer's MRP record carries it.
            inicio = estado.DataHoraInicial ?? DateTime.Now;
            // The clock's time is only an offset from the computer's clock. Command 3 changes the
            // offset, and the offset is lost when the program ends, unlike a clock's own time.
            ajusteRelogio = inicio - DateTime.Now;
        }

        public Estado Estado
        {
            get { return estado; }
        }

        public string ChavePublica
        {
            get { return chavePublica; }
        }

        public int Porta
        {
            get { return ((IPEndPoint)servidor.LocalEndpoint).Port; }
        }

        public DateTime Agora
        {
            get { return DateTime.Now + ajusteRelogio; }
        }

        public void Iniciar()
        {
            servidor.Start();
            busca.Client.Bind(new IPEndPoint(IPAddress.Any, PORTA_BUSCA));
            EmSegundoPlano(() =>
            {
                TcpClient cliente = servidor.AcceptTcpClient();
                Thread sessao = new Thread(() => Atender(cliente));
                sessao.IsBackground = true;
                sessao.Start();
            });
            EmSegundoPlano(ResponderBusca);
        }

        public void Parar()
        {
            servidor.Stop();
            busca.Close();
        }

        /// <summary>
        /// Runs one step of a listener over and over on a thread of its own, until Parar closes
        /// the socket.
        /// </summary>
        private static void EmSegundoPlano(Action passo)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                        passo();
                }
                catch (SocketException)
                {
                    // Parar closed the socket.
                }
                catch (ObjectDisposedException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Answers the search 'X' with six fields split on '/': name, TCP port, status letters
        /// (normal mode, fixed IP), firmware, then the serial's digits as VerificaNumeroEquipamento
        /// reads them: 3-5 and 7-8 in field 4 from its fourth character, with the product code
        /// PRV008, and 9-10 and 12-17 in field 5.
        /// </summary>
        private void ResponderBusca()
        {
            IPEndPoint origem = new IPEndPoint(IPAddress.Any, 0);
            byte[] pedido = busca.Receive(ref origem);
            if (pedido.Length != 1 || pedido[0] != 'X')
                return;
            string serie = estado.NumeroSerie;
            // The status letters and the firmware, 1.5 here and in the greeting, are fixed,
            // whereas a clock reports its own mode and version.
            byte[] resposta = Encoding.ASCII.GetBytes(string.Format("REP/{0}/N*-M-/1.5/REP{1}{2}PRV008/{3}{4}", Porta,
                serie.Substring(2, 3), serie.Substring(6, 2), serie.Substring(8, 2), serie.Substring(11, 6)));
            busca.Send(resposta, resposta.Length, origem);
        }

        #region Codificação

        private static byte[] Bcd(string digitos, int tamanho)
        {
            digitos = digitos.PadLeft(tamanho * 2, '0');
            byte[] bcd = new byte[tamanho];
            for (int i = 0; i < tamanho; i++)
                bcd[i] = (byte)(((digitos[2 * i] - '0') << 4) | (digitos[2 * i + 1] - '0'));
            return bcd;
        }

        private static byte Bcd(int valor)
        {
            return (byte)(((valor / 10) << 4) | (valor % 10));
        }

        private static int DeBcd(byte valor)
        {
            return (valor >> 4) * 10 + (valor & 0xF);
        }

        private static string Hex(byte[] dados, int inicio, int tamanho)
        {
            return BitConverter.ToString(dados, inicio, tamanho).Replace("-", "");
        }

        private static byte[] Texto1252(string texto, int tamanho)
        {
            byte[] bytes = new byte[tamanho];
            byte[] origem = Encoding.GetEncoding(1252).GetBytes(texto.PadRight(tamanho).Substring(0, tamanho));
            Array.Copy(origem, bytes, tamanho);
            return bytes;
        }

        /// <summary>
        /// Text of an MRP record: 32-127 stored as c - 32, 160-255 as c - 64.
        /// </summary>
        private static void TextoMRP(string texto, int tamanho, List<byte> destino)
        {
            foreach (char c in texto.PadRight(tamanho).Substring(0, tamanho))
                destino.Add((byte)(c >= 32 && c < 128 ? c - 32 : c >= 160 && c < 256 ? c - 64 : 0));
        }

        /// <summary>
        /// NSR: four BCD bytes, least significant first.
        /// </summary>
        private static byte[] Nsr(int nsr)
        {
            byte[] bcd = Bcd(nsr.ToString("D8"), 4);
            Array.Reverse(bcd);
            return bcd;
        }

        private static byte[] Resultado(short codigo)
        {
            return BitConverter.GetBytes(codigo);
        }

        #endregion

        #region Conexão

        private class Sessao
        {
            public RsaKeyParameters ChaveCliente;
            public int PosicaoMRP;
        }

        private static void EnviarPacote(Stream stream, byte comando, byte[] dados)
        {
            byte[] quadro = new byte[dados.Length + 6];
            quadro[0] = 123;
            quadro[1] = comando;
            quadro[2] = (byte)(dados.Length & 0xFF);
            quadro[3] = (byte)(dados.Length >> 8);
            Array.Copy(dados, 0, quadro, 4, dados.Length);
            quadro[dados.Length + 4] = 125;
            byte crc = (byte)(comando ^ quadro[2] ^ quadro[3]);
            foreach (byte b in dados)
                crc ^= b;
            quadro[dados.Length + 5] = crc;
            stream.Write(quadro, 0, quadro.Length);
        }

        private static byte[] LerExato(BinaryReader leitor, int tamanho)
        {
            byte[] dados = leitor.ReadBytes(tamanho);
            if (dados.Length != tamanho)
                throw new EndOfStreamException();
            return dados;
        }

        private void Atender(TcpClient cliente)
        {
            Sessao sessao = new Sessao();
            try
            {
                using (cliente)
                using (NetworkStream stream = cliente.GetStream())
                {
                    BinaryReader leitor = new BinaryReader(stream);
                    lock (estado)
                    {
                        EnviarPacote(stream, 0, Saudacao());
                    }
                    while (true)
                    {
                        if (leitor.ReadByte() != 123)
                            continue;
                        byte comando = leitor.ReadByte();
                        byte[] tamanho = LerExato(leitor, 2);
                        byte[] dados = LerExato(leitor, tamanho[0] + tamanho[1] * 256);
                        byte[] tag = LerExato(leitor, 128);
                        byte crc = leitor.ReadByte();
                        leitor.ReadByte(); // 125

                        byte crcCalculado = (byte)(comando ^ tamanho[0] ^ tamanho[1]);
                        foreach (byte b in dados)
                            crcCalculado ^= b;

                        lock (estado)
                        {
                            if (crc != crcCalculado)
                                EnviarPacote(stream, CMD_ERRO_CRC, new byte[0]);
                            else if (comando == 1)
                                EnviarPacote(stream, comando, Login(sessao, dados, tag));
                            else if (sessao.ChaveCliente == null)
                                EnviarPacote(stream, CMD_LOGIN_NAO_EFETUADO, new byte[0]);
                            else if (!Verificar(sessao.ChaveCliente, AssinadoPeloCliente(comando, tamanho, dados), tag))
                                EnviarPacote(stream, CMD_ERRO_AUTENTICACAO, new byte[0]);
                            else
                                Responder(stream, sessao, comando, dados);
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Responder(Stream stream, Sessao sessao, byte comando, byte[] dados)
        {
            byte[] resposta;
            try
            {
                resposta = Executar(sessao, comando, dados);
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
            {
                // Data too short or out of range for the command.
                EnviarPacote(stream, CMD_PARAMETRO_INVALIDO, new byte[0]);
                return;
            }
            EnviarPacote(stream, resposta == null ? CMD_INVALIDO : comando, resposta ?? new byte[0]);
            if (comando == 2)
                sessao.ChaveCliente = null;
        }

        /// <summary>
        /// Greeting: serial (9 BCD bytes), second, minute, hour, day, weekday, month, year (BCD),
        /// firmware major and minor, and 104 bytes of the clock's key.
        /// </summary>
        private byte[] Saudacao()
        {
            List<byte> dados = new List<byte>(Bcd(estado.NumeroSerie, 9));
            DateTime agora = Agora;
            dados.AddRange(new byte[] { Bcd(agora.Second), Bcd(agora.Minute), Bcd(agora.Hour), Bcd(agora.Day), Bcd((int)agora.DayOfWeek), Bcd(agora.Month), Bcd(agora.Year % 100), 1, 5 });
            dados.AddRange(Encoding.ASCII.GetBytes(chavePublica.Substring(0, 104)));
            return dados.ToArray();
        }

        private static byte[] AssinadoPeloCliente(byte comando, byte[] tamanho, byte[] dados)
        {
            byte[] assinado = new byte[3 + dados.Length];
            assinado[0] = comando;
            assinado[1] = tamanho[1];
            assinado[2] = tamanho[0];
            Array.Copy(dados, 0, assinado, 3, dados.Length);
            return assinado;
        }

        private static bool Verificar(RsaKeyParameters chave, byte[] mensagem, byte[] assinatura)
        {
            ISigner verificador = SignerUtilities.GetSigner("SHA256withRSA");
            verificador.Init(false, chave);
            verificador.BlockUpdate(mensagem, 0, mensagem.Length);
            return verificador.VerifySignature(assinatura);
        }

        /// <summary>
        /// Login data: CPF (6 BCD bytes), then the client's key: a 3-byte exponent and a 128-byte
        /// modulus. The Tag signs the password padded to 8 with '0'.
        /// </summary>
        private byte[] Login(Sessao sessao, byte[] dados, byte[] tag)
        {
            if (falhasLogin >= MAX_FALHAS_LOGIN)
                return Resultado(TENTATIVAS_EXCEDIDAS);
            RsaKeyParameters chave = new RsaKeyParameters(false, new BigInteger(1, dados, 9, 128), new BigInteger(1, dados, 6, 3));
            if (!Verificar(chave, Encoding.ASCII.GetBytes(estado.Senha.PadLeft(8, '0')), tag))
            {
                falhasLogin++;
                return Resultado(SENHA_INVALIDA);
            }
            falhasLogin = 0;
            sessao.ChaveCliente = chave;
            return Resultado(OK);
        }

        #endregion

        #region Comandos

        /// <summary>
        /// Reply data of a logged-in command, or null for an unknown command.
        /// </summary>
        private byte[] Executar(Sessao sessao, byte comando, byte[] dados)
        {
            switch (comando)
            {
                case 2:
                    return Resultado(OK);
                case 3:
                    return GravarDataHora(dados);
                case 4:
                    estado.TipoEmpregador = dados[0];
                    estado.CpfCnpj = Hex(dados, 1, 7);
                    estado.Cei = Hex(dados, 8, 6);
                    estado.RazaoSocial = Encoding.GetEncoding(1252).GetString(dados, 14, 150).TrimEnd();
                    estado.LocalPrestacao = Encoding.GetEncoding(1252).GetString(dados, 164, 100).TrimEnd();
                    return Resultado(OK);
                case 5:
                    return LerEmpregador();
                case 6:
                    return ExcluirUsuario(Hex(dados, 0, 6));
                case 7:
                case 8:
                    return GravarUsuario(dados, comando == 7);
                case 9:
                    return PosicionarMRP(sessao);
                case 16:
                    return LerRegistroMRP(sessao);
                case 17:
                    return LerPagina(BitConverter.ToInt16(dados, 0), BitConverter.ToInt16(dados, 2), BitConverter.ToInt16(dados, 4));
                case 18:
                case 19:
                case 20:
                case 21:
                    estado.Configuracoes[comando] = dados;
                    return Resultado(OK);
                case 0x22:
                    return LerDigital((ushort)(dados[0] + dados[1] * 256));
                case 0x23:
                    return Encoding.ASCII.GetBytes(chavePublica);
                case 0x24:
                    return GravarDigitaisUsuario(dados);
                case 0x25:
                    return GravarDigitalResponsavel(dados);
                default:
                    return null;
            }
        }

        private byte[] GravarDataHora(byte[] dados)
        {
            try
            {
                DateTime novaDataHora = new DateTime(2000 + DeBcd(dados[6]), DeBcd(dados[5]), DeBcd(dados[3]), DeBcd(dados[2]), DeBcd(dados[1]), DeBcd(dados[0]));
                ajusteRelogio = novaDataHora - DateTime.Now;
                return Resultado(OK);
            }
            catch (ArgumentOutOfRangeException)
            {
                return Resultado(MRP_DATA_INVALIDA);
            }
        }

        private byte[] LerEmpregador()
        {
            List<byte> dados = new List<byte>(Resultado(OK));
            dados.Add((byte)estado.TipoEmpregador);
            dados.AddRange(Bcd(estado.CpfCnpj, 7));
            dados.AddRange(Bcd(estado.Cei, 6));
            dados.AddRange(Texto1252(estado.RazaoSocial, 150));
            dados.AddRange(Texto1252(estado.LocalPrestacao, 100));
            return dados.ToArray();
        }

        /// <summary>
        /// Employee data: PIS and badge (6 BCD bytes each), 10 unused bytes, the reader flag and a
        /// 52-byte name. Including a known PIS replaces its data.
        /// </summary>
        private byte[] GravarUsuario(byte[] dados, bool incluir)
        {
            string pis = Hex(dados, 0, 6);
            Usuario usuario = estado.LocalizarUsuario(pis);
            if (usuario == null)
            {
                if (!incluir)
                    return Resultado(FUNC_NAO_CAD);
                if (estado.Usuarios.Count >= MAX_USUARIOS)
                    return Resultado(MT_CHEIA);
                usuario = new Usuario { Pis = pis };
                estado.Usuarios.Add(usuario);
            }
            usuario.Cracha = Hex(dados, 6, 6);
            usuario.UtilizaLeitorBio = dados[22] != 0;
            usuario.Nome = Encoding.GetEncoding(1252).GetString(dados, 23, 52).TrimEnd();
            return Resultado(OK);
        }

        private byte[] ExcluirUsuario(string pis)
        {
            Usuario usuario = estado.LocalizarUsuario(pis);
            if (usuario == null)
                return Resultado(FUNC_NAO_CAD);
            estado.ApagarDigitais(usuario);
            estado.Usuarios.Remove(usuario);
            return Resultado(OK);
        }

        /// <summary>
        /// The MRP: the employer's record, then one record a punch of the state file. A record's
        /// reply holds the result, a reserved byte and the record, which takes its length less
        /// those three bytes in the MRP.
        /// </summary>
        private List<byte[]> RegistrosMRP()
        {
            List<byte[]> registros = new List<byte[]>();
            List<byte> empresa = new List<byte> { 0, 0, 0, 240 };
            empresa.AddRange(new byte[] { Bcd(inicio.Day), Bcd(inicio.Month), Bcd(inicio.Year % 100), Bcd(inicio.Hour), Bcd(inicio.Minute) });
            // Always six zero bytes here, and the record's time is the start time, whereas a clock
            // stores the CPF and time of the actual change.
            empresa.AddRange(new byte[6]); // CPF of the responsible person
            empresa.Add((byte)estado.TipoEmpregador);
            empresa.AddRange(Bcd(estado.CpfCnpj, 7));
            empresa.AddRange(Bcd(estado.Cei, 6));
            TextoMRP(estado.RazaoSocial, 150, empresa);
            TextoMRP(estado.LocalPrestacao, 100, empresa);
            empresa.AddRange(Nsr(1));
            registros.Add(empresa.ToArray());

            // Punches come only from the state file; nothing here adds one while running, whereas
            // each punch on a clock adds a record.
            foreach (Marcacao marcacao in estado.Marcacoes)
            {
                int dias = (marcacao.DataHora.Year - 2000) * 372 + (marcacao.DataHora.Month - 1) * 31 + marcacao.DataHora.Day - 1;
                int minutos = marcacao.DataHora.Hour * 60 + marcacao.DataHora.Minute;
                List<byte> ponto = new List<byte> { 0, 0, 0, (byte)(0xE0 + minutos / 200), (byte)(dias / 200), (byte)(dias % 200), (byte)(minutos % 200) };
                ponto.AddRange(Bcd(marcacao.Pis, 6));
                ponto.AddRange(Nsr(registros.Count + 1));
                registros.Add(ponto.ToArray());
            }
            return registros;
        }

        /// <summary>
        /// Pointers EPL and EPG: 8 ASCII hex digits each, least significant first.
        /// </summary>
        private byte[] PosicionarMRP(Sessao sessao)
        {
            sessao.PosicaoMRP = 0;
            int total = 0;
            foreach (byte[] registro in RegistrosMRP())
                total += registro.Length - 3;
            char[] epg = total.ToString("X8").ToCharArray();
            Array.Reverse(epg);
            List<byte> dados = new List<byte>(Resultado(OK));
            dados.AddRange(Encoding.ASCII.GetBytes("00000000"));
            dados.AddRange(Encoding.ASCII.GetBytes(epg));
            return dados.ToArray();
        }

        private byte[] LerRegistroMRP(Sessao sessao)
        {
            List<byte[]> registros = RegistrosMRP();
            if (sessao.PosicaoMRP >= registros.Count)
                return new byte[] { MRP_ERRO & 0xFF, MRP_ERRO >> 8, 0 };
            return registros[sessao.PosicaoMRP++];
        }

        /// <summary>
        /// The work memory, pages of 264 bytes: supervisors (14-byte slots) in page 7, roll counters
        /// in page 8, the user table (22-byte entries, six FF bytes after the last) from page 0x100
        /// and the users' flag and name (53 bytes each) from page 0x200. Unused bytes are FF.
        /// </summary>
        private byte[] LerPagina(short pagina, short posicao, short quantidade)
        {
            byte[] memoria = new byte[TOTAL_PAGINAS * TAM_PAGINA];
            for (int i = 0; i < memoria.Length; i++)
                memoria[i] = 0xFF;

            int pos = PAGINA_RESPONSAVEIS * TAM_PAGINA;
            foreach (Usuario responsavel in estado.Responsaveis)
            {
                Array.Copy(Bcd(responsavel.Pis, 6), 0, memoria, pos, 6);
                ushort id = responsavel.Digitais.Count > 0 ? responsavel.Digitais[0] : (ushort)0xFFFF;
                Array.Copy(BitConverter.GetBytes(id), 0, memoria, pos + 6, 2);
                Array.Clear(memoria, pos + 8, 4);
                pos += 14;
            }

            pos = PAGINA_BOBINA * TAM_PAGINA;
            // The roll counters stay as the file set them because nothing here prints; a clock's
            // counters grow as it prints.
            Array.Copy(BitConverter.GetBytes(estado.LinhasImpressas), 0, memoria, pos, 4);
            Array.Copy(BitConverter.GetBytes(estado.ComprovantesImpressos), 0, memoria, pos + 4, 4);
            Array.Copy(BitConverter.GetBytes(estado.TamanhoBobina), 0, memoria, pos + 8, 4);

            int posUsuario = PAGINA_USUARIOS * TAM_PAGINA;
            int posNome = PAGINA_NOMES * TAM_PAGINA;
            foreach (Usuario usuario in estado.Usuarios)
            {
                Array.Copy(Bcd(usuario.Pis, 6), 0, memoria, posUsuario, 6);
                Array.Copy(Bcd(usuario.Cracha, 6), 0, memoria, posUsuario + 6, 6);
                for (int j = 0; j < Estado.MAX_DIGITAIS_USUARIO; j++)
                    Array.Copy(BitConverter.GetBytes(j < usuario.Digitais.Count ? usuario.Digitais[j] : (ushort)0), 0, memoria, posUsuario + 12 + 2 * j, 2);
                posUsuario += 22;

                memoria[posNome] = (byte)(usuario.UtilizaLeitorBio ? 1 : 0);
                Array.Copy(Texto1252(usuario.Nome, 52), 0, memoria, posNome + 1, 52);
                posNome += 53;
            }

            byte[] dados = new byte[quantidade];
            Array.Copy(memoria, pagina * TAM_PAGINA + posicao, dados, 0, quantidade);
            return dados;
        }

        /// <summary>
        /// Reply: the result and the 500-byte record.
        /// </summary>
        private byte[] LerDigital(ushort id)
        {
            byte[] registro;
            if (!estado.Digitais.TryGetValue(id, out registro))
                return Resultado(FUNC_NAO_CAD);
            List<byte> dados = new List<byte>(Resultado(OK));
            dados.AddRange(registro);
            return dados.ToArray();
        }

        private static List<byte[]> LerRegistrosDigitais(byte[] dados, int inicio, int quantidade)
        {
            List<byte[]> registros = new List<byte[]>();
            for (int i = 0; i < quantidade; i++)
            {
                byte[] registro = new byte[Estado.TAM_DIGITAL];
                Array.Copy(dados, inicio + i * Estado.TAM_DIGITAL, registro, 0, Estado.TAM_DIGITAL);
                registros.Add(registro);
            }
            return registros;
        }

        /// <summary>
        /// PIS (6 BCD bytes), the count and the 500-byte records; they replace the user's
        /// fingerprints, and none removes them.
        /// </summary>
        private byte[] GravarDigitaisUsuario(byte[] dados)
        {
            Usuario usuario = estado.LocalizarUsuario(Hex(dados, 0, 6));
            if (usuario == null)
                return Resultado(FUNC_NAO_CAD);
            if (dados[6] > Estado.MAX_DIGITAIS_USUARIO)
                return Resultado(QTD_DIG_EXCEDIDA);
            estado.ApagarDigitais(usuario);
            foreach (byte[] registro in LerRegistrosDigitais(dados, 7, dados[6]))
                usuario.Digitais.Add(estado.GuardarDigital(registro));
            return Resultado(OK);
        }

        private byte[] GravarDigitalResponsavel(byte[] dados)
        {
            Usuario responsavel = estado.Responsaveis.Find(r => r.Pis == Hex(dados, 0, 6));
            if (responsavel == null)
                return Resultado(RESPONSAVEL_NAO_CAD);
            estado.ApagarDigitais(responsavel);
            responsavel.Digitais.Add(estado.GuardarDigital(LerRegistrosDigitais(dados, 6, 1)[0]));
            return Resultado(OK);
        }

        #endregion
    }
}

/*
 * Turns a dump of the device's memory into employee lists and the local XML base.
 * ObterStreamViaRede and ObterStreamResponsavel fetch pages over the network and write them after
 * a text header. ObterMemoria strips the header and joins the packets into one byte buffer kept in
 * memoria. The parsers then read fixed-size records from that buffer: a user table of 22-byte
 * entries ending at an all-FF PIS, and a name area at MEM_INICIO_DADOS of 53-byte records. Each
 * public reader reloads memoria, so an earlier call's buffer is replaced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORDARIX.Modelo;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using NORDARIX.Defs;
using System.Data;
using NORDARIX.Atualizacao;
using NORDARIX.Protocolo;


namespace NORDARIX.BaseDados
{
    class Sincronizador
    {
        /// <summary>
        /// A 6-byte PIS of all 0xFF bytes, as a hex string, ends the user table.
        /// </summary>
        private const string FIM_LISTA = "FFFFFFFFFFFF";
        /// <summary>
        /// Byte image built by the latest ObterMemoria call; each public reader replaces it.
        /// </summary>
        private byte[] memoria;
        private List<Funcionario> listaFuncionarios;
        private int qtdFuncionariosCadastrados;
        /// <summary>
        /// Offset of the name area. It equals 256 pages of 264 bytes (256 × 264 = 67584 = 0x10800),
        /// which is why ObterStreamViaRede switches to reading names after its 256th page.
        /// </summary>
        private const int MEM_INICIO_DADOS = 0x10800;

        public int QtdFuncionariosCadastrados
        {
            get { return qtdFuncionariosCadastrados; }
        }

        /// <summary>
        /// Appends a page by growing the array and copying the page to the old end, so each call
        /// copies the whole buffer once more.
        /// </summary>
        private void GravarPaginaMemoria(byte[] pagina, ref byte[] pMemoria)
        {
            int inicio = pMemoria.Length;
            Array.Resize<byte>(ref pMemoria, pMemoria.Length + pagina.Length);
            Array.Copy(pagina, 0, pMemoria, inicio, pagina.Length);
        }

        /// <summary>
        /// Expects a 32-byte header followed by a whole number of 269-byte frames; returns
        /// ERRO_SINC_STREAM_INVALIDO when the stream does not fit that shape.
        /// </summary>
        private int ObterMemoria(Stream stream, ref byte[] pMemoria)
        {
            // Closing this reader in finally also closes the given stream, so callers cannot read
            // it again afterwards.
            BinaryReader br = new BinaryReader(stream);
            try
            {
                // Example: 32 + 2 × 269 = 570 bytes passes, while 571 bytes does not.
                if ((stream.Length - 32) % 269 != 0)
                {
                    Comunicador.Instance.LogEventos.AdicionarErro("Não foi possível gerar a base de dados, stream inválido.");
                    return RetornoDefs.ERRO_SINC_STREAM_INVALIDO;
                }
                pMemoria = new byte[0];
                stream.Seek(0x20, SeekOrigin.Begin);
                PacoteResposta pct = new PacoteResposta();
                while (stream.Position < stream.Length)
                {
                    // PacoteResposta is fed one byte at a time. Each time it reports a complete
                    // packet, its Dados are appended and a fresh parser starts the next packet.
                    // Bytes of an incomplete last packet are never appended.
                    pct.TratarDadoRecebido((byte)stream.ReadByte(),false);
                    if (pct.PacoteRecebido)
                    {
                        this.GravarPaginaMemoria(pct.Dados, ref pMemoria);
                        pct = new PacoteResposta();
                    }
                }
                return RetornoDefs.RETORNO_OK;
            }
            finally
            {
                br.Close();
            }
        }

        

        /// <summary>
        /// Reads the user table from the start of the buffer into listaFuncionarios. If the buffer
        /// reaches the name area, it then fills in each user's flag and name by list position.
        /// </summary>
        private void ObterListaFuncionarios(byte[] pMemoria)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(pMemoria));

            listaFuncionarios = new List<Funcionario>();

            bool fimLista = false;
            while (!fimLista)
            {
                Funcionario f = new Funcionario();
                f.Pis = System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(br.ReadBytes(6)), "-", "").ToUpper();
                // An empty PIS means ReadBytes hit the end of the buffer, which also stops the
                // loop.
                fimLista = f.Pis.Equals(FIM_LISTA) || string.IsNullOrEmpty(f.Pis);
                if (!fimLista)
                {
                    f.Cracha = System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(br.ReadBytes(6)), "-", "");
                    // Each entry is a 6-byte PIS, a 6-byte badge and five 16-bit ids, 22 bytes in
                    // all; only zero ids are skipped here.
                    for (int j = 0; j < 5; j++)
                    {
                        ushort cod = (ushort)(br.ReadInt16());
                        if (cod > 0)
                        {
                            f.IdsBiometricos.Add(cod);
                        }
                    }
                    listaFuncionarios.Add(f);
                }
            }

            // Names are read in list order with no seek between them, so the i-th 53-byte record
            // belongs to the i-th user: one flag byte, then 52 bytes of Windows-1252 text.
            if (br.BaseStream.Length > MEM_INICIO_DADOS)
            {
                br.BaseStream.Seek(MEM_INICIO_DADOS, SeekOrigin.Begin);

                for (int i = 0; i < listaFuncionarios.Count; i++)
                {
                    listaFuncionarios[i].UtilizaLeitorBio = br.ReadByte() != 00;

                    string nome = Encoding.GetEncoding(1252).GetString(br.ReadBytes(52)).Trim();

                    //Limpar a string do caracter errado
                    listaFuncionarios[i].Nome = System.Text.RegularExpressions.Regex.Replace(nome, "ÿ", "");
                }
            }
        }

        /// <summary>
        /// Loads the responsibles' stream into memoria, replacing the users' buffer, and appends
        /// each responsible that has a valid id to the caller's list, marked IsResponsavel. Entries
        /// are 12 bytes: a 6-byte PIS, a 16-bit id and 4 skipped bytes. An entry whose PIS starts
        /// with two 0xFF bytes is skipped whole. Each valid id adds one to both counters, and
        /// totalDigitais adds to what the caller already counted.
        /// </summary>
        private bool ObterListaResponsaveis(ref List<Funcionario> listaFuncionariosBiometricos, Stream resp, out int totalResponsaveis, ref int totalDigitais)
        {
            totalResponsaveis = 0;

            int ret = this.ObterMemoria(resp, ref this.memoria);

            if (ret != RetornoDefs.RETORNO_OK)
            {
                Comunicador.Instance.LogEventos.AdicionarInformacao(string.Format("Erro {0} ao obter a lista de responsáveis", ret));
                return false;
            }

            BinaryReader reader = new BinaryReader(new MemoryStream(this.memoria));

            try
            {
                for (; reader.BaseStream.Position < reader.BaseStream.Length; )
                {
                    Funcionario e = new Funcionario();
                    byte[] pis = reader.ReadBytes(6);
                    if(pis[0] == 0xff && pis[1] == 0xff)
                        reader.ReadBytes(6);
                    else
                    {
                        e.Pis = System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(pis), "-", "").ToUpper();
                        ushort cod = (ushort)(reader.ReadInt16());
                        // Zero and 0xFFFF both mean no id.
                        if (cod > 0 && cod != 0xFFFF)
                        {
                            totalResponsaveis++;
                            totalDigitais++;
                            e.IdsBiometricos.Add(cod);
                        }
                        if (e.IdsBiometricos.Count > 0)
                        {
                            e.IsResponsavel = true;
                            listaFuncionariosBiometricos.Add(e);
                        }

                        //Pula os 4 bytes restantes da posição
                        reader.ReadBytes(4);   
                    }
                }
                return true;
            }
            finally
            {
                reader.Close();
            }

        }

        /// <summary>
        /// Parses the users' dump and keeps those with at least one id and a PIS not starting with
        /// FF. It fills in their names, then appends the responsibles from resp. The list passed in
        /// is replaced by a new one.
        /// </summary>
        public bool ObterListaUsuariosBiometricos(Stream stream, Stream resp, ref List<Funcionario> listaFuncionariosBiometricos, out int totalDigitais, out int totalResponsaveis)
        {
            int ret = ObterMemoria(stream, ref memoria);
            totalDigitais = 0;
            totalResponsaveis = 0;

            if (ret != RetornoDefs.RETORNO_OK)
            {
                Comunicador.Instance.LogEventos.AdicionarInformacao(string.Format("Erro {0} ao obter a lista de usuários", ret));
                return false;
            }


            BinaryReader br = new BinaryReader(new MemoryStream(memoria));

            try
            {
                listaFuncionariosBiometricos = new List<Funcionario>();

                listaFuncionariosBiometricos.Clear();
                // Each listed user's place in the table, which is also its name record's place.
                List<int> posicoesTabela = new List<int>();

                bool fimLista = false;
                int cont = 0;
                while (!fimLista)
                {
                    Funcionario f = new Funcionario();
                    // cont counts every entry read, the terminator included, so cont - 1 is the
                    // current entry's zero-based table index.
                    cont++;
                    
                    f.Pis = System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(br.ReadBytes(6)), "-", "").ToUpper();
                    fimLista = f.Pis.Equals(FIM_LISTA) || string.IsNullOrEmpty(f.Pis);
                    if (!fimLista)
                    {
                        f.Cracha = System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(br.ReadBytes(6)), "-", "");

                        for (int j = 0; j < 5; j++)
                        {
                            ushort cod = (ushort)(br.ReadInt16());
                            if (cod > 0 && cod != 0xFFFF)
                            {
                                totalDigitais++;
                                f.IdsBiometricos.Add(cod);
                            }
                        }
                        if (f.IdsBiometricos.Count > 0)
                        {
                            // The FF check runs after the ids are counted, so ids of entries left
                            // out here still add to totalDigitais.
                            if (f.Pis.Substring(0, 2) != "FF")
                            {
                                listaFuncionariosBiometricos.Add(f);   
                                posicoesTabela.Add(cont - 1);
                            }
                        }
                    }
                }

                // Each listed user's name record is read from its own place in the table, so the
                // users left out do not shift the names.
                for (int i = 0; i < listaFuncionariosBiometricos.Count; i++)
                {
                    // Example: the entry at table index 2 has its name record at 0x10800 + 2 × 53
                    // = 0x1086A.
                    br.BaseStream.Seek(MEM_INICIO_DADOS + posicoesTabela[i] * 53, SeekOrigin.Begin);
                    listaFuncionariosBiometricos[i].UtilizaLeitorBio = br.ReadByte() != 0;

                    string nome = Encoding.GetEncoding(1252).GetString(br.ReadBytes(52)).Trim();

                    //Limpar a string do caracter errado
                    listaFuncionariosBiometricos[i].Nome = System.Text.RegularExpressions.Regex.Replace(nome, "ÿ", "");

                    // Calling DoEvents every ten names keeps the window responsive while this loop
                    // runs on the UI thread.
                    if ((i % 10) == 0)
                    {
                        Application.DoEvents();
                    }
                }


                // The names must be read before this call, because it replaces memoria with the
                // responsibles' buffer; br still reads the users' array it was given.
                if (!this.ObterListaResponsaveis(ref listaFuncionariosBiometricos, resp, out totalResponsaveis, ref totalDigitais))
                {
                    return false;
                }


                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            
        }

        /// <summary>
        /// Builds one read request for each page from 0x100 to 0x4FF, 1024 requests of 264 bytes
        /// from offset 0. The key pairs the command in hex with a four-digit running count, so the
        /// sorted list returns them in page order.
        /// </summary>
        public SortedList<string, Pacote> CriarScriptSincronização()
        {
            SortedList<string, Pacote> pacotes = new SortedList<string, Pacote>();

            //Para memórias de 2 Mb
            for (short i = 0x100; i < 0x500; i++)
            {
                Pacote p = FactoryPacotes.GetPacoteLerBufferMT(i, 0, 264);
                string key = String.Format("{0:x2}:{1:d4}", p.Comando, pacotes.Count);
                pacotes.Add(key, p);
            }
            return pacotes;
        }

        public SortedList<string, Pacote> CriarScriptSincronizaçãoResp()
        {
            SortedList<string, Pacote> pacotes = new SortedList<string, Pacote>();

            // Only page 7 is requested, so the script holds a single packet.
            for (short i = 7; i < 8; i++)
            {
                Pacote p = FactoryPacotes.GetPacoteLerBufferMT(i, 0, 264);
                string key = String.Format("{0:x2}:{1:d4}", p.Comando, pacotes.Count);
                pacotes.Add(key, p);
            }

            return pacotes;
        }


        /// <summary>
        /// Downloads the user memory page by page after a timestamp and serial-number header. Pages
        /// are read from the device until one holds an all-FF PIS. After that, pages are written as
        /// empty 264-byte buffers without asking the device, until step 256, where the name area
        /// starts. Reading then resumes for just enough pages to cover the names. With
        /// lerFuncionarios false the stream ends at step 256.
        /// </summary>
        public bool ObterStreamViaRede(out MemoryStream stream, bool lerFuncionarios = true)
        {
            int passos = 0;
            int cont = 0;
            int contAntesFIM = 0;
            bool deveLerUsuario = true;
            bool flagFim = false;

            byte[]pacoteUsr = null;
            byte[] vetorPis = new byte[6];

            stream = null;
            try
            {
                MemoryStream mem = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(mem);
                // The header holds the second, minute, hour, day, month and year in that order,
                // then the serial number, written as characters.
                string cabecalho = String.Format("0{0:d2}{1:d2}{2:d2}{3:d2}{4:d2}{5:d4}{6}", DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, Comunicador.Instance.Parametros.NumeroSerie);
                writer.Write(cabecalho.ToCharArray());

                SortedList<string, Pacote> pacotes = CriarScriptSincronização();
                foreach (KeyValuePair<string, Pacote> item in pacotes)
                {
                    passos++;

                    if (deveLerUsuario)
                    {
                        PacoteResposta pctResposta = NORDARIX.NET.InterfaceNT.EnviarRequisicao(item.Value);
                        pacoteUsr = pctResposta.GetBufferPacote();

                        if (flagFim)
                        {
                            // Once started, this phase reads contAntesFIM + 1 more pages: the page
                            // read when the counter reaches zero is the last one.
                            if (contAntesFIM <= 0)
                            {
                                deveLerUsuario = false;
                            }
                            contAntesFIM--;
                        }
                        else
                        {
                            cont++;
                            // Each response holds 12 user entries of 22 bytes, with the first PIS
                            // at byte 4 of the buffer; one all-FF PIS ends the reading phase.
                            for (int n = 0; n < 12; n++)
                            {
                                Array.Copy(pacoteUsr, n * 22 + 4, vetorPis, 0, 6);
                                deveLerUsuario = !BitConverter.ToString(vetorPis).ToUpper().Contains("FF-FF-FF-FF-FF-FF");
                                if (!deveLerUsuario)
                                {
                                    break;
                                }
                            }                            
                        }
                    }
                    else
                    {
                        pacoteUsr = FactoryPacotes.GetPacoteBufferVazioPctResposta(0, 264).GetBufferPacote();

                        if (passos == 256)
                        {
                            deveLerUsuario = true;
                            flagFim = true;
                            // cont pages of 12 users need cont × 12 × 53 bytes of names. Example:
                            // cont = 3 gives 1908 / 256 = 7, so 8 name pages are read.
                            contAntesFIM = (cont * 12 * 53) / 256;
                        }
                    }

                   

                    writer.Write(pacoteUsr);

                    if ((passos % 10) == 0)
                    {
                        Application.DoEvents();
                    }

                    // flagFim is set only at step 256, so this stops right after the last page of
                    // the user table.
                    if (!lerFuncionarios)
                    {
                        if (flagFim)
                        {
                            break;
                        }
                    }
                }

                mem.Flush();
                mem.Seek(0, SeekOrigin.Begin);
                stream = mem;

                return true;
            }
            catch (Exception e)
            {
                // On any failure stream stays null.
                Comunicador.Instance.LogEventos.AdicionarExcecao("Não foi possível gerar o stream para sincronização da base de dados do Comunicador.", e);
                return false;
            }
        }

        
        /// <summary>
        /// Fetches the single page from CriarScriptSincronizaçãoResp behind the same header that
        /// ObterStreamViaRede writes; failures are logged and return false with stream null.
        /// </summary>
        public bool ObterStreamResponsavel(out MemoryStream stream)
        {
            byte[] pacoteUsr = null;

            stream = null;
            try
            {
                MemoryStream mem = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(mem);
                string cabecalho = String.Format("0{0:d2}{1:d2}{2:d2}{3:d2}{4:d2}{5:d4}{6}", DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, Comunicador.Instance.Parametros.NumeroSerie);
                writer.Write(cabecalho.ToCharArray());

                SortedList<string, Pacote> pacotes = CriarScriptSincronizaçãoResp();

                foreach (KeyValuePair<string, Pacote> item in pacotes)
                {
                    PacoteResposta pctResposta = NORDARIX.NET.InterfaceNT.EnviarRequisicao(item.Value);
                    pacoteUsr = pctResposta.GetBufferPacote();                    

                    writer.Write(pacoteUsr);
                }

                mem.Flush();
                mem.Seek(0, SeekOrigin.Begin);
                stream = mem;

                return true;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Não foi possível gerar o stream para sincronização dos responsáveis.", e);
                return false;
            }
        }

        /// <summary>
        /// When the dump does not fit, the ObterMemoria error code is returned unchanged. On
        /// success lista is the same list object held in listaFuncionarios.
        /// </summary>
        public int ObterListaFuncionarios(Stream stream, out List<Funcionario> lista)
        {
            lista = new List<Funcionario>();
            try
            {
                int ret = ObterMemoria(stream, ref memoria);
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                this.ObterListaFuncionarios(memoria);
                lista = this.listaFuncionarios;
            }
            catch
            {
                // Any parsing failure returns ERRO_COMUNICADOR_ERRO_GERAL and an empty list.
                return RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL;
            }
            return RetornoDefs.RETORNO_OK;
        
        }


        /// <summary>
        /// Rebuilds the XML base from a dump and saves it at
        /// Comunicador.Instance.ObterCaminhoBase(). Entries whose PIS contains FF anywhere are left
        /// out, and the rest are counted in qtdFuncionariosCadastrados, which restarts from zero on
        /// each call. Exceptions are logged and then thrown again.
        /// </summary>
        public int GerarBaseDados(Stream stream)
        {
            try
            {
                int ret = ObterMemoria(stream, ref memoria);
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                this.ObterListaFuncionarios(memoria);

                DataSet novoDataSet = new DataSet();
                FuncionarioXML xml = new FuncionarioXML();
                xml.MontaXMLPadrao(novoDataSet);

                qtdFuncionariosCadastrados = 0;
                foreach (Funcionario item in listaFuncionarios)
                {
                    if (!item.Pis.Contains("FF"))
                    {
                        xml.AdicionarRegistro(novoDataSet, item, "");
                        qtdFuncionariosCadastrados++; 
                    }                   
                }

                xml.SalvarArquivo(novoDataSet, Comunicador.Instance.ObterCaminhoBase());
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Não foi possível efetuar a sincronização da base de dados.", e);
                throw e;
            }
        }



    }
}

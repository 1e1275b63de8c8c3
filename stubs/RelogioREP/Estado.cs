// STAND-IN: the state of the time-clock stand-in (see Program.cs), read from a small text file
// and changed by the commands the clock receives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RelogioREP
{
    public class Usuario
    {
        public string Pis = "";
        public string Cracha = "";
        public string Nome = "";
        public bool UtilizaLeitorBio;
        public List<ushort> Digitais = new List<ushort>();
    }

    public class Marcacao
    {
        public string Pis = "";
        public DateTime DataHora;
    }

    /// <summary>
    /// One setting a line, "NAME=value", with ';' between fields:
    /// SERIE=17 digits; SENHA=data password;
    /// EMPREGADOR=type (1 CNPJ, 2 CPF);CPF/CNPJ;CEI;company name;work place;
    /// FUNCIONARIO=badge;PIS;name;SIM|NAO[;fingerprint...] (each the Base64 of a 500-byte record);
    /// RESPONSAVEL=CPF[;fingerprint]; MARCACAO=PIS;dd/MM/yyyy HH:mm;
    /// BOBINA=printed lines;printed receipts;roll length; RELOGIO=dd/MM/yyyy HH:mm, the clock's
    /// date and time at start (default: the computer's). '#' starts a comment.
    /// </summary>
    public class Estado
    {
        public const int TAM_DIGITAL = 500;
        public const int MAX_DIGITAIS_USUARIO = 5;

        public string NumeroSerie = "00000000000000000";
        public string Senha = "";
        public int TipoEmpregador = 1;
        public string CpfCnpj = "";
        public string Cei = "";
        public string RazaoSocial = "";
        public string LocalPrestacao = "";
        public List<Usuario> Usuarios = new List<Usuario>();
        public List<Usuario> Responsaveis = new List<Usuario>();
        public List<Marcacao> Marcacoes = new List<Marcacao>();
        public Dictionary<ushort, byte[]> Digitais = new Dictionary<ushort, byte[]>();
        public uint LinhasImpressas;
        public uint ComprovantesImpressos;
        public uint TamanhoBobina;
        public DateTime? DataHoraInicial;
        public Dictionary<byte, byte[]> Configuracoes = new Dictionary<byte, byte[]>();
        private ushort proximaDigital = 1;

        /// <summary>
        /// The state is only read from the file; nothing here writes it back, so changes made by
        /// commands are lost when the program ends, whereas a clock keeps its memory.
        /// </summary>
        public static Estado Carregar(string arquivo)
        {
            Estado estado = new Estado();
            foreach (string linhaArquivo in File.ReadAllLines(arquivo))
            {
                string linha = linhaArquivo.Trim();
                if (linha.Length == 0 || linha.StartsWith("#"))
                    continue;
                int igual = linha.IndexOf('=');
                string nome = linha.Substring(0, igual).Trim().ToUpperInvariant();
                string[] campos = linha.Substring(igual + 1).Split(';');
                switch (nome)
                {
                    case "SERIE":
                        estado.NumeroSerie = campos[0];
                        break;
                    case "SENHA":
                        estado.Senha = campos[0];
                        break;
                    case "EMPREGADOR":
                        estado.TipoEmpregador = int.Parse(campos[0]);
                        estado.CpfCnpj = campos[1];
                        estado.Cei = campos[2];
                        estado.RazaoSocial = campos[3];
                        estado.LocalPrestacao = campos[4];
                        break;
                    case "FUNCIONARIO":
                        Usuario usuario = new Usuario { Cracha = campos[0], Pis = campos[1].PadLeft(12, '0'), Nome = campos[2], UtilizaLeitorBio = campos[3] == "SIM" };
                        for (int i = 4; i < campos.Length; i++)
                            usuario.Digitais.Add(estado.GuardarDigital(Convert.FromBase64String(campos[i])));
                        estado.Usuarios.Add(usuario);
                        break;
                    case "RESPONSAVEL":
                        Usuario responsavel = new Usuario { Pis = campos[0].PadLeft(12, '0') };
                        if (campos.Length > 1 && campos[1].Length > 0)
                            responsavel.Digitais.Add(estado.GuardarDigital(Convert.FromBase64String(campos[1])));
                        estado.Responsaveis.Add(responsavel);
                        break;
                    case "MARCACAO":
                        estado.Marcacoes.Add(new Marcacao { Pis = campos[0].PadLeft(12, '0'), DataHora = DateTime.ParseExact(campos[1], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) });
                        break;
                    case "RELOGIO":
                        estado.DataHoraInicial = DateTime.ParseExact(campos[0], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                        break;
                    case "BOBINA":
                        estado.LinhasImpressas = uint.Parse(campos[0]);
                        estado.ComprovantesImpressos = uint.Parse(campos[1]);
                        estado.TamanhoBobina = uint.Parse(campos[2]);
                        break;
                    default:
                        throw new InvalidDataException("Linha desconhecida no arquivo de estado: " + linha);
                }
            }
            return estado;
        }

        public ushort GuardarDigital(byte[] registro)
        {
            if (registro.Length != TAM_DIGITAL)
                throw new InvalidDataException("Uma digital tem 500 bytes.");
            ushort id = proximaDigital++;
            Digitais[id] = registro;
            return id;
        }

        public void ApagarDigitais(Usuario usuario)
        {
            foreach (ushort id in usuario.Digitais)
                Digitais.Remove(id);
            usuario.Digitais.Clear();
        }

        public Usuario LocalizarUsuario(string pis)
        {
            return Usuarios.Find(u => u.Pis == pis);
        }
    }
}

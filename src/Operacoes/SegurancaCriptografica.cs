/*
 * Makes a 1024-bit RSA key pair with BouncyCastle and signs messages with SHA256withRSA.
 * CriarParChave must run before PegarAssinaturaPacote, because privateKey is null until a pair
 * exists. The public key is exposed as exponent bytes followed by modulus bytes, and a copy of the
 * most recent signature is kept.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using NORDARIX.NET;

namespace NORDARIX.Operacoes
{
    public class SegurancaCriptografica
    {

        #region Atributos

        private SHA256Managed hash256;
        private RsaKeyParameters publicKey;
        private byte[] chavePublica;
        private byte[] lastAssinatura;
        private RsaKeyParameters privateKey;
        #endregion

        #region Propriedades
        public byte[] ChavePublica
        {
            get
            {
                return chavePublica;
            }
        }

        public byte[] GetLastAssinatura
        {
            get
            {
                return lastAssinatura;
            }
        }

        #endregion

        #region Construtor

        public SegurancaCriptografica()
        {
            // 131 bytes holds a 3-byte exponent plus a 128-byte modulus. 65537, the library's
            // default exponent, takes 3 bytes unsigned. 128 is the signature size of a 1024-bit
            // key.
            chavePublica = new byte[131];
            lastAssinatura = new byte[128];
            hash256 = new SHA256Managed();          
        }
        #endregion

        #region Métodos

        /// <summary>
        /// Método que cria o par de chave(público e privado)
        /// </summary>  
        public void CriarParChave()
        {        
            RSAGerarChave();
        }

        /// <summary>
        /// Método que gera as chaves(privado e público) da criptografia RSA
        /// </summary>
        private void RSAGerarChave()
        {
            RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
            // Each call makes a new pair and replaces the previous keys, so signatures made before
            // that match only the old ChavePublica.
            rsaKeyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
           AsymmetricCipherKeyPair keyPair = rsaKeyPairGenerator.GenerateKeyPair();
           publicKey = (RsaKeyParameters)keyPair.Public;
           privateKey = (RsaKeyParameters)keyPair.Private;

            byte[] modulo = publicKey.Modulus.ToByteArrayUnsigned();
            byte[] expoente = publicKey.Exponent.ToByteArrayUnsigned();
            // The exponent and modulus are packed with no length fields. With exponent 65537 the
            // buffer is 01 00 01 followed by the 128 modulus bytes.
            Array.Copy(expoente, 0, chavePublica, 0, expoente.Length);
            Array.Copy(modulo, 0, chavePublica, expoente.Length, modulo.Length);
        }


        /// <summary>
        /// Método que efetua a assinatura de cada pacote
        /// </summary>
        /// <param name="messagem">Mensagem que será assinada</param>
        /// <param name="assinatura">Assinatura como resultado</param>
        public void PegarAssinaturaPacote(byte[] messagem, ref byte[] assinatura)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
                signer.Init(true, privateKey);
                signer.BlockUpdate(messagem, 0, messagem.Length);
                // assinatura is replaced with a new array. The caller's old array is not filled,
                // so callers must use the value handed back through ref.
                assinatura = signer.GenerateSignature();

                // The saved copy is resized to the latest signature's length, so GetLastAssinatura
                // always has the same length as that signature.
                if (lastAssinatura.Length != assinatura.Length)
                {
                    Array.Resize(ref lastAssinatura, assinatura.Length);
                }
                Array.Copy(assinatura, 0, lastAssinatura, 0, assinatura.Length);
            }
            catch (Exception ex)
            {
                // The error is logged and then thrown again, so callers still get the exception.
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao montar assinatura", ex);
                throw ex;
            }
        }
        #endregion
    }
}

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SyteVel.Client.ServicesConnection
{
    /// <summary>
    /// Classe de ajuda para criptografar e descriptografar texto utilizando o algoritmo AES.
    /// </summary>
    public class CryptoHelper
    {
        // Chave secreta para criptografia/descriptografia (você deve usar uma chave sua)
        private const string SecretKey = "CHANGE_ME_32_BYTE_SECRET_KEY_000";  // 256 bits

        /// <summary>
        /// Criptografa o texto passado utilizando a chave secreta.
        /// </summary>
        /// <param name="plainText">Texto a ser criptografado.</param>
        /// <returns>Texto criptografado em base64.</returns>
        public static string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            byte[] iv = new byte[16]; // IV = Vetor de Inicialização (AES usa 16 bytes como vetor)

            using Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(SecretKey); // Definindo a chave
            aes.IV = iv; // Definindo o IV

            // Criação do transformador (Encryptor)
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            // Criação do stream de memória e stream de criptografia
            using MemoryStream memoryStream = new MemoryStream();
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            using StreamWriter streamWriter = new StreamWriter(cryptoStream);

            // Escrevendo o texto sem formatação para o stream de criptografia
            streamWriter.Write(plainText);
            streamWriter.Close();

            // Retorno do texto criptografado em base64
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Descriptografa o texto criptografado passado utilizando a chave secreta.
        /// </summary>
        /// <param name="cipherText">Texto criptografado em base64.</param>
        /// <returns>Texto descriptografado.</returns>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            byte[] iv = new byte[16]; // IV = Vetor de Inicialização (AES usa 16 bytes como vetor)
            var buffer = Convert.FromBase64String(cipherText);

            // Criação do objeto Aes
            using Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(SecretKey);  // Definindo a chave
            aes.IV = iv;  // Definindo o IV

            // Criação do transformador (Decryptor)
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            // Criação do stream de memória e stream de descriptografia
            using MemoryStream memoryStream = new MemoryStream(buffer);
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using StreamReader streamReader = new StreamReader(cryptoStream);

            // Retorno do texto descriptografado
            return streamReader.ReadToEnd();
        }
    }

}

/*
 * General string helpers. They cover truncation, MD5 hashing, XML escaping, {tag} templating,
 * user-field prefixes, substring cutting at a marker, Brazilian CNPJ, CPF and phone formatting,
 * Base64 decoding, and accent and character removal. Most return an empty string or the input
 * unchanged for null or blank input, but the numeric formatters parse through ulong and throw on
 * input that is empty or not digits. Several helpers build on each other: the formatters reuse
 * SafeTrim and RemoverCaracteresCnpj, and RemovaEspacos reuses SubstituaCaracteres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteVel.Services.Extentions
{
    public static class StringExtentions
    {
        public static string MaxLength(this string texto, int pMax)
        {
            if (string.IsNullOrEmpty(texto))
                return string.Empty;

            // Null or empty gives an empty string. A negative pMax always passes the length test
            // and makes Substring throw.
            return texto.Length > pMax ? texto.Substring(0, pMax) : texto;
        }
        public static byte[] GetHash(string inputString)
        {
            HashAlgorithm algorithm = MD5.Create();
            // Hashes the UTF-8 bytes of the string, giving a 16-byte digest.
            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }
        public static string EncodeXml(this string value)
        {
            // "&" is replaced first so the ampersands added by the later replacements are not
            // escaped a second time.
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
        public static string GetHashString(this string inputString)
        {
            StringBuilder sb = new StringBuilder();
            // "X2" writes each byte as two uppercase hex digits, so the result is always 32
            // characters long.
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
        public static string ToCamelCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // Only the first character is lowered. For example, "CustomerName" becomes
            // "customerName" and "URL" becomes "uRL".
            return char.ToLowerInvariant(input[0]) + (input.Length > 1 ? input.Substring(1) : string.Empty);
        }
        public static string Fmt(this string input, params object[] values)
        {
            return string.Format(input, values);
        }
        public static bool EhEmail(this string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Faz a substitução de valores de uma string de acordo com um dicionario passado
        /// </summary>
        /// <param name="query">Query de configuração que será alterada</param>
        /// <param name="parameters">Dicionario de entrada de paramentros que irão substituir os valores</param>
        /// <returns></returns>
        public static string ReplaceTags(this string query, Dictionary<string, string> parameters)
        {

            // The lazy pattern matches each shortest {...} span, including newlines. For example,
            // "WHERE id = {id} AND d = {data}" yields "{id}" and "{data}".
            var regForEscapePath = new Regex(@"{(.|\n)+?}");

            foreach (var item in regForEscapePath.Matches(query))
            {
                // Every brace inside the match is stripped to form the key, so "{id}" gives the
                // key "id".
                var key = item.ToString().Replace("}", string.Empty).Replace("{", string.Empty);

                if (parameters.ContainsKey(key))
                {
                    // String.Replace swaps every copy of the tag at once. Tags with no key are
                    // left in place, and a null value becomes an empty string.
                    query = query.Replace(item.ToString(), parameters[key] ?? string.Empty);
                }
            }

            return query;
        }
        /// <summary>
        /// Obtem as Tags da query
        /// </summary>
        /// <param name="query">Query</param>
        /// <returns></returns>
        public static List<string> GetTags(this string query)
        {

            var regForEscapePath = new Regex(@"{(.|\n)+?}");
            var listTags = new List<string>();

            // Tags come back in order of appearance, and repeats are kept. For example, "{a} {b}
            // {a}" gives [a, b, a].
            foreach (var item in regForEscapePath.Matches(query))
            {
                var tag = item.ToString().Replace("}", string.Empty).Replace("{", string.Empty);
                listTags.Add(tag);
            }

            return listTags;
        }

        public static string ParaCampoDeUsuario(this string aliasId)
        {
            // Null, blank or already-prefixed names are returned unchanged, so applying this twice
            // never gives "U_U_".
            if (string.IsNullOrWhiteSpace(aliasId) || aliasId.StartsWith("U_"))
            {
                return aliasId;
            }

            return $"U_{aliasId}";
        }

        /// <summary>
        /// Every "U_" is removed wherever it appears, not just a leading one. For example,
        /// "U_MY_U_X" becomes "MY_X". A null input throws.
        /// </summary>
        public static string ParaSemPrefixoDoCampoDeUsuario(this string aliasId) => aliasId.Replace("U_", string.Empty);

        public static string SubStringInicioAte(this string valor, string textoDoIndice)
        {
            // Gives the text before the first occurrence of the marker, trimmed. For example, "12
            // dias" with " dias" gives "12". When the marker is absent the input comes back
            // untouched and untrimmed, and null stays null.
            var indexOfDia = valor?.IndexOf(textoDoIndice) ?? -1;

            return indexOfDia == -1 ? valor : SubStringInicioAte(valor, indexOfDia);
        }

        public static string SubStringInicioAte(this string valor, int indiceFinal)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return string.Empty;

            // -1 is the IndexOf "not found" value, and it passes the input through whole.
            if (indiceFinal == -1)
            {
                return valor;
            }

            return valor.Substring(0, indiceFinal).Trim();
        }

        public static string SubStringAteFinal(this string valor, string textoDoIndice)
        {
            // Gives the text from the marker itself to the end, trimmed. For example, "Total: 10"
            // with ":" gives ": 10". When the marker is absent the input is returned as it is.
            var indexOfDia = valor?.IndexOf(textoDoIndice) ?? -1;

            return indexOfDia == -1 ? valor : SubStringAteFinal(valor, indexOfDia);
        }

        public static string SubStringAteFinal(this string valor, int indexOfDia)
        {
            if (string.IsNullOrWhiteSpace(valor))
                return string.Empty;

            // The index must lie within the string, or Substring throws.
            return valor.Substring(indexOfDia, valor.Length - indexOfDia).Trim();
        }

        public static string RemoverCaracteresCnpj(this string valor)
        {
            if (valor == null)
                return string.Empty;

            // Strips dots, spaces, hyphens, parentheses and slashes, so "12.345.678/0001-90"
            // becomes "12345678000190". The phone formatter uses it too.
            return valor
                .Replace(".", "")
                .Replace(" ", "")
                .Replace("-", "")
                .Replace(")", "")
                .Replace("(", "")
                .Replace("/", "");
        }

        public static string SafeTrim(this string valor) => string.IsNullOrWhiteSpace(valor) ? string.Empty : valor.Trim();


        /// <summary>
        /// The ulong round-trip drops leading zeros, but the mask pads back to 14 digits. For
        /// example, "1234567000190" gives "01.234.567/0001-90". Empty or non-digit input throws
        /// FormatException.
        /// </summary>
        public static string FormatCnpj(this string CNPJ) => Convert.ToUInt64(RemoverCaracteresCnpj(SafeTrim(CNPJ))).ToString(@"00\.000\.000\/0000\-00");


        /// <summary>
        /// The same approach as the CNPJ formatter, padded to the 11 digits of a CPF.
        /// </summary>
        public static string FormatCpf(this string CPF) => Convert.ToUInt64(RemoverCaracteresCnpj(SafeTrim(CPF))).ToString(@"000\.000\.000\-00");

        public static string FormatPhoneNumber(this string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                return number;
            }

            // Leading zeros are lost in the parse. For example, "011 3456-7890" cleans to
            // "01134567890", parses to 1134567890, and leaves 10 digits.
            var cleaned = Convert.ToUInt64(RemoverCaracteresCnpj(SafeTrim(number))).ToString();

            // The digit count picks the mask: 11 and 10 include a two-digit area code, 9 and 8 are
            // local numbers, three or fewer are zero-padded to three digits, and any other length
            // returns the original input.
            switch (cleaned.Length)
            {
                case 11:
                    return Convert.ToUInt64(cleaned).ToString(@"(00) 00000-0000");
                case 10:
                    // Continuing the example, the 10 digits give "(11) 3456-7890".
                    return Convert.ToUInt64(cleaned).ToString(@"(00) 0000-0000");
                case 8:
                    return Convert.ToUInt64(cleaned).ToString(@"0000-0000");
                case 9:
                    return Convert.ToUInt64(cleaned).ToString(@"0 0000-0000");
                case var n when n <= 3:
                    return Convert.ToUInt64(cleaned).ToString(@"000");
                default:
                    return number;
            }
        }

        /// <summary>
        /// Codificação especializada para uso no 1MeXML
        /// Ignora as aspas simples pois no DI-Server isso as transforma em aspas comuns
        /// Isso faz a query de delete não funcionar nas tabelas de wod1 por exemplo
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MeXmlEncode(this string value)
        {
            // Blank input, including null, is returned unchanged instead of as an empty string.
            if (string.IsNullOrWhiteSpace(value))
                return value;

            // & deve ser o primeiro a ser substituído, pois caso contrário ficaria
            // substituindo os & que foram colocados pelos outros replaces (que estariam em seguida)
            return value
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        public static MemoryStream Base64ToMemory(this string arquivoEmBase64)
        {
            // Only the text after the last comma is decoded, so a data URL such as
            // "data:application/pdf;base64,JVBE" and bare Base64 both work.
            var arrayDoConteudoDoArquivo = (arquivoEmBase64 ?? string.Empty).Split(",");
            var conteudoDoArquivo = arrayDoConteudoDoArquivo.LastOrDefault();
            if (string.IsNullOrWhiteSpace(conteudoDoArquivo))
            {
                throw new Exception("Arquivo não preenchido.");
            }

            // Invalid Base64 throws FormatException. The caller owns the returned stream and
            // should dispose it.
            var bytes = Convert.FromBase64String(conteudoDoArquivo);

            var input = new MemoryStream(bytes);

            return input;
        }

        /// <summary>
		/// Remove acentos de uma string
		/// http://stackoverflow.com/questions/921180/how-can-i-ensure-that-a-string-is-normalized
		/// </summary>
		/// <param name="pValue">Valor de entrada</param>
		/// <returns></returns>
		public static string RemovaAcentos(this string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
                return pValue;

            // FormD splits an accented letter into its base letter and a combining mark. Dropping
            // the NonSpacingMark characters and recomposing turns "ação" into "acao".
            var temp = pValue.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder();

            for (var i = 0; i < temp.Length; i++)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(temp[i]);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(temp[i]);
                }
            }
            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Remove espaços de uma string
        /// </summary>
        /// <param name="stringValue">Valor da string</param>
        /// <returns></returns>
        public static string RemovaEspacos(this string stringValue)
        {
            // Only the ordinary space character is removed; tabs and line breaks stay.
            return SubstituaCaracteres(stringValue, " ", "");
        }

        /// <summary>
        /// Substitui os caractere de uma string por outro (substituição em lote de caracteres)
        /// </summary>
        /// <param name="pValue">valor de entrada</param>
        /// <param name="pCharacters">caracteres a serem substituidos</param>
        /// <param name="pNewCharacter">caractere que será usado no lugar</param>
        /// <returns></returns>
        public static string SubstituaCaracteres(this string pValue, string pCharacters, string pNewCharacter)
        {
            if (string.IsNullOrEmpty(pValue))
                return pValue;

            // Each character of pCharacters is replaced on its own, not the sequence as a whole.
            // For example, ("a-b.c", "-.", "") gives "abc". A null pCharacters throws.
            return pCharacters.ToCharArray().Aggregate(pValue, (current, item) => current.Replace(item.ToString(), pNewCharacter));
        }
    }
}

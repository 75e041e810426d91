/*
 * The exception raised when a requested record does not exist; ExtensaoDaException maps it to HTTP
 * 404.
 */
using System;

namespace SyteVel.Services.Excessoes
{
    public class RecursoNaoEncontradoException : Exception
    {
        public RecursoNaoEncontradoException(string message) : base(message)
        {
        }

        /// <summary>
        /// For example, ("Cliente", "42") gives the message "Cliente não encontrado com o id 42".
        /// </summary>
        public RecursoNaoEncontradoException(string nomeDoRegistro, string id) : base($"{nomeDoRegistro} não encontrado com o id {id}")
        {

        }
    }
}

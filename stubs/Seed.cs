// Stand-in for the VallaLio.Seed framework, which cannot be had here: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VallaLio.Seed.Validator;

namespace VallaLio.Seed.Cryptography
{
    /// <summary>
    /// Hash SHA-256 en hexadecimal; null se toma como texto vacío.
    /// </summary>
    public static class Crypto
    {
        public static string GetHash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}

namespace VallaLio.Seed.NLayer.Domain
{
    /// <summary>
    /// Entidad con su clave Id.
    /// </summary>
    public abstract class Entity<TKey>
    {
        public TKey Id { get; set; }
    }
}

namespace VallaLio.Seed.NLayer.Data
{
    /// <summary>
    /// Contexto de datos que el host entrega al plug-in.
    /// </summary>
    public interface IDataContext
    {
        IDataView<TEntity, TKey> GetView<TEntity, TKey>();
    }

    /// <summary>
    /// Consulta las entidades de un tipo.
    /// </summary>
    public interface IDataView<TEntity, TKey>
    {
        IEnumerable<TEntity> Query(Func<TEntity, bool> predicate);
    }
}

namespace VallaLio.Seed.NLayer.ExceptionHandling
{
    /// <summary>
    /// Error de reglas de negocio, con sus items invalidos.
    /// </summary>
    public class BusinessRulesException : Exception
    {
        public BusinessRulesException(string message, string code) : this(new List<InvalidItem> { new InvalidItem(message, code, null) }, null)
        {
        }

        public BusinessRulesException(ICollection<InvalidItem> invalidItems, Exception innerException) : base(string.Join(" ", invalidItems.Select(r => r.Message)), innerException)
        {
            InvalidItems = invalidItems;
        }

        public ICollection<InvalidItem> InvalidItems { get; }
    }
}

namespace VallaLio.Seed.Validator
{
    /// <summary>
    /// Regla incumplida: mensaje y codigo.
    /// </summary>
    public class InvalidItem
    {
        public InvalidItem(string message, string code, string member)
        {
            Message = message;
            Code = code;
        }

        public string Message { get; }
        public string Code { get; }
    }
}

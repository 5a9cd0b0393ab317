// Stand-in for the host's data context, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Membership.Domain.UserContext
{
    /// <summary>
    /// Contexto de datos del host en memoria: usuarios y valores de autenticacion.
    /// </summary>
    public class MemoryDataContext : IDataContext
    {
        private readonly List<object> entities = new List<object>();

        public void Add(User user)
        {
            entities.Add(user);
        }

        /// <summary>
        /// Guarda los valores que el plug-in agrego al usuario, con su UserId.
        /// </summary>
        public void Save(User user)
        {
            foreach (var authValue in user.AuthValues.Where(r => !entities.Contains(r)))
            {
                authValue.UserId = user.Id;
                entities.Add(authValue);
            }
        }

        public IDataView<TEntity, TKey> GetView<TEntity, TKey>()
        {
            return new MemoryDataView<TEntity, TKey>(entities.OfType<TEntity>());
        }
    }

    public class MemoryDataView<TEntity, TKey>(IEnumerable<TEntity> entities) : IDataView<TEntity, TKey>
    {
        public IEnumerable<TEntity> Query(Func<TEntity, bool> predicate)
        {
            return entities.Where(predicate);
        }
    }
}

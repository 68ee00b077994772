using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using SOLLAVO.Core.DAL;
using SOLLAVO.Core.My;

namespace SOLLAVO.Core.Security.BR
{
    /// <summary>
    /// Reads and writes one kind of security object in the store, each call on its own context.
    /// </summary>
    public abstract class BusinessRulesBase<T> where T : class
    {
        public List<T> GetBy(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes)
        {
            using (var db = new DataContext())
            {
                return includes.Aggregate(db.Set<T>().AsNoTracking(), (query, include) => query.Include(include)).Where(predicate).ToList();
            }
        }

        public List<T> GetBy(Expression<Func<T, bool>> predicate, ContextRequest contextRequest, params string[] includes)
        {
            using (var db = new DataContext())
            {
                return includes.Aggregate(db.Set<T>().AsNoTracking(), (query, include) => query.Include(include)).Where(predicate).ToList();
            }
        }

        /// <summary>
        /// Inserts the entity with a new key when its key is empty; objects it references are
        /// linked by their keys and not inserted.
        /// </summary>
        public virtual T Create(T entity, ContextRequest contextRequest = null)
        {
            using (var db = new DataContext())
            {
                var key = KeyOf(db);
                if ((Guid)key.GetValue(entity) == Guid.Empty)
                {
                    key.SetValue(entity, Utilities.UUID.NewSequential());
                }
                db.ChangeTracker.TrackGraph(entity, n => n.Entry.State = n.Entry.Entity == entity ? EntityState.Added : EntityState.Unchanged);
                db.SaveChanges();
                return entity;
            }
        }

        private static System.Reflection.PropertyInfo KeyOf(DataContext db)
        {
            return db.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties[0].PropertyInfo;
        }

        public void UpdateAgile(T entity, string[] propertyNames)
        {
            UpdateAgile(entity, null, propertyNames);
        }

        /// <summary>
        /// Writes only the named columns of the stored row with the entity's key.
        /// </summary>
        public void UpdateAgile(T entity, ContextRequest contextRequest, string[] propertyNames)
        {
            using (var db = new DataContext())
            {
                var key = KeyOf(db);
                var stored = db.Set<T>().Find(key.GetValue(entity));
                foreach (var name in propertyNames)
                {
                    db.Entry(stored).Property(name).CurrentValue = typeof(T).GetProperty(name).GetValue(entity);
                }
                db.SaveChanges();
            }
        }
    }
}

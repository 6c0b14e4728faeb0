// Stand-in for ABP's Volo.Abp.Ddd.Domain entity bases (package not served): the members the project uses.
using Volo.Abp.Auditing;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity<TKey>
    {
        TKey Id { get; }
    }

    /// <summary>Marks the root of an aggregate; default repositories are made for these.</summary>
    public interface IAggregateRoot
    {
    }

    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id) : base($"There is no {entityType.Name} with the id {id}.")
        {
        }

        public EntityNotFoundException(Type entityType) : base($"There is no such {entityType.Name}.")
        {
        }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Unlike ABP's AggregateRoot, this base has no ExtraProperties, no ConcurrencyStamp and no
    /// domain events.
    /// </summary>
    public abstract class AggregateRoot<TKey> : Entity<TKey>, IAggregateRoot
    {
        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>An aggregate root with creation, modification and soft-deletion audit fields, set by AbpDbContext.</summary>
    public abstract class FullAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ICreationAuditedObject, IModificationAuditedObject, IDeletionAuditedObject
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }

        protected FullAuditedAggregateRoot()
        {
        }

        protected FullAuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Auditing
{
    public interface ICreationAuditedObject
    {
        DateTime CreationTime { get; set; }
        Guid? CreatorId { get; set; }
    }

    public interface IModificationAuditedObject
    {
        DateTime? LastModificationTime { get; set; }
        Guid? LastModifierId { get; set; }
    }

    public interface IDeletionAuditedObject : ISoftDelete
    {
        new bool IsDeleted { get; set; }
        Guid? DeleterId { get; set; }
        DateTime? DeletionTime { get; set; }
    }
}

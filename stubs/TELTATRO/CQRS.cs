// Stand-in for the maker's platform framework (TELTATRO/B3): commands, events, aggregates, an in-memory
// event store, aggregate hydration and command handling. Only the members that the ticketing module calls.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.Logging;
using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.EnrichedEvents.Parts;
using TELTATRO.CQRS.Core.EventStore;
using TELTATRO.CQRS.Core.ReadModel;

namespace TELTATRO.CQRS.Core.Base
{
    public abstract class DomainCommand
    {
        public Guid ID { get; set; }
        public Guid AggregateID { get; set; }
        public string CreatedBy { get; set; }
    }

    public abstract class DomainEvent
    {
        public Guid ID { get; set; }
        public Guid AggregateID { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
    }
}

namespace TELTATRO.CQRS.Core.EnrichedEvents.Parts
{
    public enum CommunicationChannelType
    {
        Email
    }

    public class NotificationMetadata
    {
        public bool ShouldNotify { get; set; }
        public CommunicationChannelType CommunicationChannelType { get; set; }
    }
}

namespace TELTATRO.CQRS.Core.EnrichedEvents
{
    public abstract class DomainEventWithNotification : DomainEvent
    {
        public NotificationMetadata NotificationMetadata { get; set; }
    }
}

namespace TELTATRO.CQRS.Core.ReadModel
{
    public interface ISubscribeToAsync<in TEvent> where TEvent : DomainEvent
    {
        Task Apply(TEvent e, string tenantCode);
    }
}

namespace TELTATRO.CQRS.Core.EventStore
{
    public interface IEventStore
    {
        Task<IList<DomainEvent>> GetEvents(Guid aggregateID, string tenantCode);
        Task SaveEvent(DomainEvent e, string tenantCode);
    }

    /// <summary>
    /// Keeps each aggregate's events in memory, per tenant, in the order they were saved.
    /// </summary>
    public class InMemoryEventStore : IEventStore
    {
        private readonly ConcurrentDictionary<(string, Guid), List<DomainEvent>> _streams = new();

        public Task<IList<DomainEvent>> GetEvents(Guid aggregateID, string tenantCode)
        {
            if (!_streams.TryGetValue((tenantCode, aggregateID), out var stream))
                return Task.FromResult<IList<DomainEvent>>([]);
            lock (stream) return Task.FromResult<IList<DomainEvent>>(stream.ToList());
        }

        public Task SaveEvent(DomainEvent e, string tenantCode)
        {
            var stream = _streams.GetOrAdd((tenantCode, e.AggregateID), _ => []);
            lock (stream) stream.Add(e);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Builds an aggregate by applying its stored events in order.
    /// </summary>
    public static class AggregateFactory
    {
        public static Task<(T, DomainEvent)> GetHydratedAggregateWithLastEvent<T>(Guid aggregateID, string tenantCode, IEventStore eventStore)
            where T : CQRS.Aggregate<T>, new()
            => Hydrate<T>(aggregateID, tenantCode, eventStore, null);

        /// <summary>
        /// Logs an event that fails to apply and goes on with the next one.
        /// </summary>
        public static Task<(T, DomainEvent)> GetHydratedAggregateWithLastEventWithDebugging<T>(Guid aggregateID, string tenantCode, IEventStore eventStore, IErrorLogger errorLogger)
            where T : CQRS.Aggregate<T>, new()
            => Hydrate<T>(aggregateID, tenantCode, eventStore, errorLogger);

        private static async Task<(T, DomainEvent)> Hydrate<T>(Guid aggregateID, string tenantCode, IEventStore eventStore, IErrorLogger? errorLogger)
            where T : CQRS.Aggregate<T>, new()
        {
            var events = await eventStore.GetEvents(aggregateID, tenantCode);
            var aggregate = new T();
            foreach (var e in events)
            {
                try
                {
                    ApplyEvent(aggregate, e);
                }
                catch (Exception ex) when (errorLogger != null)
                {
                    errorLogger.AddToErrorLog(ex, LogMetaData.Create(tenantCode));
                }
            }
            return (aggregate, events.LastOrDefault());
        }

        public static void ApplyEvent(object aggregate, DomainEvent e)
        {
            var applier = typeof(CQRS.IApplyEvent<>).MakeGenericType(e.GetType());
            if (applier.IsInstanceOfType(aggregate))
                applier.GetMethod("Apply")!.Invoke(aggregate, BindingFlags.DoNotWrapExceptions, null, [e], null);
        }
    }
}

namespace TELTATRO.CQRS.Core.CQRS
{
    public abstract class Aggregate<T> where T : Aggregate<T>
    {
        public Guid AggregateID { get; set; }
    }

    public interface IHandleCommand<in TCommand> where TCommand : DomainCommand
    {
        IEnumerable<DomainEvent> Handle(TCommand c);
    }

    public interface IApplyEvent<in TEvent> where TEvent : DomainEvent
    {
        void Apply(TEvent e);
    }

    /// <summary>
    /// Hydrates the aggregate that a command names, lets it handle the command, then stores each
    /// event, applies it and hands it to every registered ISubscribeToAsync of its type.
    /// </summary>
    public class AggregateCommandHandler(IEventStore eventStore, IServiceProvider serviceProvider)
    {
        public async Task<T> Handle<T>(DomainCommand command, string tenantCode) where T : Aggregate<T>, new()
        {
            var handler = typeof(IHandleCommand<>).MakeGenericType(command.GetType());
            var (aggregate, _) = await AggregateFactory.GetHydratedAggregateWithLastEvent<T>(command.AggregateID, tenantCode, eventStore);
            if (!handler.IsInstanceOfType(aggregate))
                throw new InvalidOperationException($"{typeof(T).Name} does not handle {command.GetType().Name}.");

            var events = (IEnumerable<DomainEvent>)handler.GetMethod("Handle")!.Invoke(aggregate, BindingFlags.DoNotWrapExceptions, null, [command], null)!;
            foreach (var e in events.ToList())
            {
                await eventStore.SaveEvent(e, tenantCode);
                AggregateFactory.ApplyEvent(aggregate, e);

                var subscriberType = typeof(ISubscribeToAsync<>).MakeGenericType(e.GetType());
                foreach (var subscriber in serviceProvider.GetServices(subscriberType))
                    await (Task)subscriberType.GetMethod("Apply")!.Invoke(subscriber, BindingFlags.DoNotWrapExceptions, null, [e, tenantCode], null)!;
            }
            return aggregate;
        }
    }
}

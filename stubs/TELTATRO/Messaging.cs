// Stand-in for the maker's platform framework (TELTATRO/B3) and its DocumentBuilder.Contracts: sagas, the
// BuildDocumentAndSendEmail task, a service bus publisher that logs and keeps each email it is asked to send,
// and an SMS sender that logs and keeps each message. Nothing is delivered.
using System.Collections.Concurrent;
using DocumentBuilder.Contracts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using TELTATRO.Communication.Contracts.Parts;
using TELTATRO.Messaging.Core.ServiceBus.Configuration;
using TELTATRO.Messaging.Core.Workflow;
using TELTATRO.Messaging.Core.Workflow.Parameters;

namespace DocumentBuilder.Contracts
{
    public class DocumentParameters
    {
        public string Group { get; set; }
        public string TemplateFriendlyID { get; set; }
        public Dictionary<string, object> MergeFieldValues { get; set; }
    }
}

namespace TELTATRO.Communication.Contracts.Parts
{
    public class EmailParameters
    {
        public string Subject { get; set; }
        public string ToAddress { get; set; }
        public string ToName { get; set; }
        public string BCCEmail { get; set; }
    }
}

namespace TELTATRO.Messaging.Core.Workflow.Parameters
{
    public class BuildDocumentAndSendEmailTaskParameters
    {
        public Guid ID { get; set; }
        public string TenantCode { get; set; }
        public DocumentParameters DocumentParametersSource { get; set; }
        public EmailParameters EmailParametersSource { get; set; }
    }
}

namespace TELTATRO.Messaging.Core.Workflow
{
    public class Saga
    {
        public string Name { get; set; }
        public string TenantCode { get; set; }
        public List<object> Tasks { get; set; } = [];
    }

    public class SagaBuilder
    {
        private Saga _saga = new();

        public SagaBuilder CreateSaga(string name, string tenantCode)
        {
            _saga = new Saga { Name = name, TenantCode = tenantCode };
            return this;
        }

        public SagaBuilder AddTask(object taskParameters)
        {
            _saga.Tasks.Add(taskParameters);
            return this;
        }

        public Saga Build() => _saga;
    }
}

namespace TELTATRO.Messaging.Core.Workflow.BuilderExtensions
{
    public static class CommunicationServiceTasks
    {
        public static SagaBuilder AddBuildDocumentAndSendEmailTask(this SagaBuilder sagaBuilder, BuildDocumentAndSendEmailTaskParameters parameters)
            => sagaBuilder.AddTask(parameters);
    }
}

namespace TELTATRO.Messaging.Core.ServiceBus.Configuration
{
    public enum KnownService
    {
        Tickets
    }
}

namespace TELTATRO.Messaging.Core.ServiceBus
{
    public class EnqueueTaskResponse
    {
        public bool WasSuccessful { get; set; }
    }

    public interface IServiceBusPublisher<in T>
    {
        Task<EnqueueTaskResponse> EnqueueMessage(T message, TypeNameHandling typeNameHandling);
    }

    public interface IServiceBusPublisherFactory<in T>
    {
        IServiceBusPublisher<T> CreateMessagePublisher(KnownService knownService);
    }

    /// <summary>
    /// Logs each email that a saga asks for (address, template, merge fields) and keeps it in SentEmails.
    /// </summary>
    public class LoggingSagaPublisher(ILogger<LoggingSagaPublisher> logger) : IServiceBusPublisherFactory<Saga>, IServiceBusPublisher<Saga>
    {
        public ConcurrentQueue<BuildDocumentAndSendEmailTaskParameters> SentEmails { get; } = new();

        public IServiceBusPublisher<Saga> CreateMessagePublisher(KnownService knownService) => this;

        public Task<EnqueueTaskResponse> EnqueueMessage(Saga message, TypeNameHandling typeNameHandling)
        {
            // The message as a service bus would carry it.
            var saga = JsonConvert.DeserializeObject<Saga>(JsonConvert.SerializeObject(message, new JsonSerializerSettings { TypeNameHandling = typeNameHandling }),
                new JsonSerializerSettings { TypeNameHandling = typeNameHandling })!;
            foreach (var email in saga.Tasks.OfType<BuildDocumentAndSendEmailTaskParameters>())
            {
                logger.LogInformation("Email to {ToAddress} ({ToName}), template {TemplateFriendlyID}, merge fields {MergeFields}",
                    email.EmailParametersSource.ToAddress, email.EmailParametersSource.ToName, email.DocumentParametersSource.TemplateFriendlyID,
                    JsonConvert.SerializeObject(email.DocumentParametersSource.MergeFieldValues));
                SentEmails.Enqueue(email);
            }
            return Task.FromResult(new EnqueueTaskResponse { WasSuccessful = true });
        }
    }
}

namespace TELTATRO.Communication.Core.ApplicationServices
{
    public interface IQuickSMSSender
    {
        Task SendPlainSMS(string tenantCode, string message, string toMobilePhone);
    }

    /// <summary>
    /// Logs each SMS and keeps it in SentMessages.
    /// </summary>
    public class LoggingQuickSMSSender(ILogger<LoggingQuickSMSSender> logger) : IQuickSMSSender
    {
        public ConcurrentQueue<(string ToMobilePhone, string Message)> SentMessages { get; } = new();

        public Task SendPlainSMS(string tenantCode, string message, string toMobilePhone)
        {
            logger.LogInformation("SMS for tenant {TenantCode} to {ToMobilePhone}: {Message}", tenantCode, toMobilePhone, message);
            SentMessages.Enqueue((toMobilePhone, message));
            return Task.CompletedTask;
        }
    }
}

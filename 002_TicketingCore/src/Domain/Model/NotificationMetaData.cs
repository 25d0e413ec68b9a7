/*
 * Holds a nullable notification type typed as object, and the class suppresses the analyzer rule
 * about marking members static.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ticketing.Core.Domain.Model;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "As required by code conventions.")]
public class NotificationMetaData
{
    public object? NotificationType { get; set; }
}

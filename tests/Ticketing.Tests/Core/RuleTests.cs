/*
 * Unit checks of three rules that need no service provider: email address validation, the lookup
 * from priority to colour, and how a current ticket's second info line is joined.
 */
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Extensions;

namespace Ticketing.Tests.Core;

public class RuleTests
{
    /// <summary>
    /// Surrounding whitespace is accepted. A trailing dot, the display-name form, a value with no
    /// domain, and null are all rejected.
    /// </summary>
    [Theory]
    [InlineData("someone@mail.example", true)]
    [InlineData("  someone@mail.example ", true)]
    [InlineData("someone@mail.example.", false)]
    [InlineData("Someone <someone@mail.example>", false)]
    [InlineData("someone", false)]
    [InlineData(null, false)]
    public void SimpleEmailAddressValidatorAcceptsOnlyABareAddress(string? email, bool isValid) =>
        Assert.Equal(isValid, SimpleEmailAddressValidator.TestIfEmailIsValid(email));

    [Fact]
    public void PriorityColourComesFromTheEnumOrItsNameAndUnparsableTextThrows()
    {
        Assert.Equal("#ff4d4d", TicketPriority.Urgent.GetTicketPriorityColor());
        Assert.Equal("#66ff66", "Normal".GetTicketPriorityColor());
        // Text that does not parse as a priority is wrapped, so the thrown Exception holds the
        // ArgumentException as its inner exception.
        var error = Assert.Throws<Exception>(() => "Medium".GetTicketPriorityColor());
        Assert.IsType<ArgumentException>(error.InnerException);
    }

    [Fact]
    public void TicketInfoLine2DropsAnEmptyCategory()
    {
        // The line starts with '#' and the friendly ID, separates parts with " | " and ends with a
        // trailing separator. An empty category is left out instead of leaving an empty segment.
        Assert.Equal("#T1 | R9 | Issue |", new CurrentTicket { FriendlyID = "T1", RelatedRecordFriendlyID = "R9", Category = "Issue" }.TicketInfoLine2);
        Assert.Equal("#T1 | R9 |", new CurrentTicket { FriendlyID = "T1", RelatedRecordFriendlyID = "R9", Category = "" }.TicketInfoLine2);
    }
}

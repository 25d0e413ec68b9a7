/*
 * A Blazor dialog that collects a ticket category, title, description, optional assignee and
 * related record, then creates a ticket through command services. OnInitialized reads
 * configuration and the tenant's data store name, and active ticketing contacts are loaded after
 * the first render. The host opens the dialog through one of the OpenDialogAsync overloads, each
 * of which clears the form state first. SaveButtonClicked validates the fields and calls
 * CreateNewTicket, which sends the create-ticket command, creates the ticket's note stream and, if
 * an assignee was chosen, saves an assignment note. The dialog then hides and TicketSaved is
 * raised with the new ticket.
 */
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Popups;
using TELTATRO.CRUD.DataAccess;
using Ticketing.UI.Components.Internal;
using Ticketing.UI.DataAccess.NoteStream;
using Humanizer;
using TELTATRO.IdentityClient.Basic.Queries;
using Ticketing.UI.DataAccess.DataGenerator;
using Ticketing.Core.Queries;
using TELTATRO.UI.Core.Model;
using Microsoft.Extensions.Options;
using Ticketing.Core.Configuration;
using Ticketing.UI.DataAccess.Commands;
using TELTATRO.Common.Logging;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Model;
using Ticketing.UI.DataAccess.NoteStream.Commands;
using Ticketing.Core.Model;
using TELTATRO.Common.Tenancy;
using TELTATRO.CRUD.DataAccess.Configuration;
using Ticketing.UI.DataAccess.NoteStream.Model;
using TELTATRO.Common.OtherExtensions;


namespace Ticketing.UI.Components;

public partial class AddNewTicketDialog : TicketingComponent, IDisposable
{
    private string? _title;
    private string? _selectedTicketCategory;
    private SfDialog? _dialog;
    private string _errorMessage = "";
    private bool _isDebugMode = false;
    private string? _selectedPersonFriendlyIDAssignedToTicket;
    private string? _ticketDescription;
    private TicketingClientAppConfiguration _ticketingClientAppConfiguration = null!;
    private bool _allowCustomRelatedRecordFriendlyIDs = false;
    private bool _isSaveDisabled = false;
    private string? _relatedRecordFriendlyID;
    /// <summary>
    /// Starts empty and is replaced after the first render. AvailablePeopleToAssignTo projects it,
    /// and CreateNewTicket looks up the chosen assignee in it, so both see nothing until loading
    /// finishes.
    /// </summary>
    private ICollection<TicketingContact> _availableTicketingContacts = new List<TicketingContact>();

    [Parameter]
    public string RelatedRecordTypeLabel { get; set; } = "Related Record";

        
    [Inject] private IDataListQuery DataListQuery { get; set; } = null!;
    [Inject] private IOptionsSnapshot<CRUDDataAccessConfiguration> CRUDDataAccessConfigurationOptions { get; set; } = null!;
    [Inject] private ITenantCatalog TenantCatalog { get; set; } = null!;
    [Inject] private IOptionsSnapshot<TicketingClientAppConfiguration> TicketingClientAppConfigurationOptions { get; set; } = null!;
    [Inject] private IDataGeneratorQueries DataGeneratorQueries { get; set; } = null!;
    [Inject] private ICurrentUserQueries CurrentUserQueries { get; set; } = null!;
    [Inject] private ITicketingContactQueries TicketingContactQueries { get; set; } = null!;
    [Inject] private INoteStreamCommands NoteStreamCommands { get; set; } = null!;
    [Inject] private ITicketCommands TicketCommands { get; set; } = null!;
    [Inject] private IErrorLogger ErrorLogger { get; set; } = null!;
    /// <summary>
    /// Set only by the second OpenDialogAsync overload. ResetForm does not clear it.
    /// </summary>
    private ICollection<TicketRelatedRecordIdentifier>? _ticketRelatedRecordFriendlyIDs = null;
    private string _definedListDataStoreName = "";
    
    [EditorRequired] 
    [Parameter] 
    public string TenantCode { get; set; } = null!;
    [Parameter]
    public EventCallback CancelOperation { get; set; }

    [Parameter] 
    public EventCallback<Ticket> TicketSaved { get; set; }

    /// <summary>
    /// NOTE:  This exists to give the host the ability to override the ReportedByFriendlyID.
    /// For example, if this is a TicketingContact component, and a basic user is using that
    /// component, we don't want to use the user's FriendlyID as the ReportedByFriendlyID.
    /// </summary>
    [Parameter]
    public string? OverrideReportedByFriendlyID { get; set; }

    /// <summary>
    /// True only when the list is non-null and holds at least one entry, so a null list and an
    /// empty list act the same.
    /// </summary>
    private bool _allowUserToSelectFromListOfRelatedRecordFriendlyIDs
    {
        get => _ticketRelatedRecordFriendlyIDs is not null && _ticketRelatedRecordFriendlyIDs.Any();
    }
    /// <summary>
    /// Gives the FriendlyID of each loaded contact in list order, or an empty array before contacts
    /// load or when loading failed.
    /// </summary>
    private string[] AvailablePeopleToAssignTo
    {
        get => _availableTicketingContacts.Select(x=>x.FriendlyID).ToArray();
    }
    protected override void OnInitialized()
    {
        _isDebugMode = true;
        // With IOptionsSnapshot, Get with a null name returns the default, unnamed options
        // instance.
        _ticketingClientAppConfiguration = TicketingClientAppConfigurationOptions.Get(null);
        
        // Needs TenantCode already set when the component initializes, which is why the parameter
        // is marked EditorRequired.
        _definedListDataStoreName = TenantCatalog.GetDataStoreConfiguration(TenantCode).Name;
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Contacts are fetched only once, on the first render. On failure the error is shown and
        // logged, and the contact list stays empty.
        if (firstRender)
        {
            try
            {
                // The configured role name is passed as a one-element collection, so only contacts
                // with that single role are returned.
                _availableTicketingContacts =
                    await TicketingContactQueries.GetActiveTicketingContacts(TenantCode, [_ticketingClientAppConfiguration.TicketingContactUserRoleName]);
            }
            catch (Exception ex)
            {
                _errorMessage = ex.Message;
                ErrorLogger.AddToErrorLog(ex, TELTATRO.Common.Logging.LogMetaData.Create(TenantCode));
            }
        }
    }
    /// <summary>
    /// Overload for a fixed related record: after the reset, Save stays enabled because the related
    /// record is already known.
    /// </summary>
    public async Task OpenDialogAsync(string relatedRecordFriendlyID)
    {
        ResetForm();
        _relatedRecordFriendlyID = relatedRecordFriendlyID;

        await _dialog!.ShowAsync();
    }
    
    public async Task OpenDialogAsync(ICollection<TicketRelatedRecordIdentifier>? ticketRelatedRecordIDs, bool allowCustomRelatedRecordFriendlyIDs)
    {
        ResetForm();
        // Save starts disabled until RelatedRecordValueChanged sees a non-empty related record.
        _isSaveDisabled = true;

        _ticketRelatedRecordFriendlyIDs = ticketRelatedRecordIDs;
        _allowCustomRelatedRecordFriendlyIDs = allowCustomRelatedRecordFriendlyIDs;
        _relatedRecordFriendlyID = null;

        await _dialog!.ShowAsync();
    }

    /// <summary>
    /// Messages are appended, so with both fields empty the user sees "Ticket Category is required.
    /// Title is required.  " and nothing is saved.
    /// </summary>
    private async Task SaveButtonClicked()
    {
        try
        {
            _errorMessage = "";
            
            // #1  Check Fields
            if (string.IsNullOrEmpty(_selectedTicketCategory))
            {
                _errorMessage += "Ticket Category is required.  ";
            }
            
            if (string.IsNullOrEmpty(_title))
            {
                _errorMessage += "Title is required.  ";
            }
            
            // If any prevalidations on the form failed, we will not proceed
            if (!string.IsNullOrEmpty(_errorMessage))  return;
            
            
            // #2 Save the new Ticket
            _isSaveDisabled = true;
            // Save is disabled before the awaited creation calls, so the button cannot be used
            // again while they run.
            await UpdateUI();
            
            Ticket? ticket = await CreateNewTicket();
            // A null result re-enables Save so the user can try again with the same input.
            if (ticket == null)
            {
                _errorMessage  = "Could not create ticket.";
                _isSaveDisabled = false;
                return;
            }

            // The dialog is hidden before TicketSaved is raised, so the host's handler runs after
            // the dialog is closed.
            await _dialog!.HideAsync();

            // #3  Emit the TicketSaved event to let the outside world know a Ticket was saved
            await TicketSaved.InvokeAsync(ticket);
        }
        catch (Exception ex)
        {
            // Any exception from validation or creation ends here: the message is shown, Save is
            // re-enabled and the error is logged for the tenant.
            _errorMessage = ex.Message;
            _isSaveDisabled = false;
            ErrorLogger.AddToErrorLog(ex, TELTATRO.Common.Logging.LogMetaData.Create(TenantCode));
        }
    }

    /// <summary>
    /// The aggregate and note stream IDs are made up front so the create command can carry the note
    /// stream ID, and the note stream can point back to the ticket aggregate.
    /// </summary>
    private async Task<Ticket?> CreateNewTicket()
    {
        Guid ticketAggregateID = Guid.NewGuid();
        Guid ticketNoteStreamID = Guid.NewGuid();
        // The returned short code becomes the TicketIdentifier of the new ticket.
        string shortCode = await DataGeneratorQueries.GetNextShortCode(TenantCode, 5);
        TicketingContact? assignedTicketingContact = null;

        // If the selected FriendlyID is not among the loaded contacts, the assignee stays null,
        // but the assignment note below is still written with the selected ID.
        if (!string.IsNullOrEmpty(_selectedPersonFriendlyIDAssignedToTicket))
        {
            assignedTicketingContact = _availableTicketingContacts
                .FirstOrDefault(x => x.FriendlyID == _selectedPersonFriendlyIDAssignedToTicket);
        }

        // A null or empty override falls back to the current user's display name. The result is
        // used for CreatedBy, ReportedByFriendlyID and both notes.
        string currentUserDisplayName = string.IsNullOrEmpty(OverrideReportedByFriendlyID)?
            await CurrentUserQueries.GetCurrentUserDisplayName():OverrideReportedByFriendlyID;

        // Title falls back to "New Request" and Description to an empty string. Priority is always
        // Normal, and the reporter's email and phone are sent empty.
        CreateTicket createTicket = new CreateTicket
        {
            ID = Guid.NewGuid(),
            TicketIdentifier = shortCode,
            TenantCode = TenantCode, 
            
            AggregateID = ticketAggregateID,
                // The AggregateID is how the command-side identifies the aggregate
            CreatedBy = currentUserDisplayName,
                // This is the user performing this operation.  We want to make
                // sure to store that in the database for audit purposes.
                
            Title = _title ?? "New Request",
            Description = _ticketDescription ?? "",
            Category = _selectedTicketCategory,
            TicketPriority = Core.Domain.Model.TicketParts.TicketPriority.Normal,
            RelatedRecordFriendlyID = _relatedRecordFriendlyID,
            ReportedByFriendlyID = currentUserDisplayName,
            ReportedByEmailAddress = "",
            ReportedByMobilePhone = "",
            AssignedToTicketingContact = assignedTicketingContact,
            TicketNoteStreamID = ticketNoteStreamID
        };
        
        // SaveButtonClicked sets the same message again when it receives the null.
        Ticket? ticket = await TicketCommands.SendCreateTicketCommand(TenantCode, createTicket);
        if (ticket == null)
        {
            _errorMessage  = "Could not create ticket.";
            return null;
        }
        
        // Create TicketNote NoteStream in this module
        CreateNoteStreamForRecord createNoteStreamForRecord = new()
        {
            AggregateID = ticketNoteStreamID,
            TenantCode = TenantCode,
            RelatedDataListName = "CurrentTicket",
            RelatedRecordID = ticketAggregateID,
            RelatedRecordFriendlyID = ticket.FriendlyID
        };

        // The note stream uses the ID generated above and is linked to the ticket aggregate and to
        // the FriendlyID returned by the command.
        await NoteStreamCommands.SendCreateNoteStreamForRecordCommand(TenantCode, createNoteStreamForRecord);

        
        if (!string.IsNullOrEmpty(_selectedPersonFriendlyIDAssignedToTicket))
        {
            // Record the assignment of the ticket as a note

            SaveNote saveNoteForAssignmentChange = new()
            {
                ID = Guid.NewGuid(),
                AggregateID = ticket.TicketNoteStreamID,
                CreatedBy = currentUserDisplayName,
                Note = new Note
                {
                    ID = Guid.NewGuid(),
                    Content = "Ticket assigned to " + _selectedPersonFriendlyIDAssignedToTicket,
                    Subject = "PersonAssignedToTicket".Titleize(),
                    CreatedBy = currentUserDisplayName,
                    DateCreated = DateTime.UtcNow,
                    NoteType = "Assignment Change"
                }                
            };
            
            // The note is added to the stream whose ID comes from the returned ticket's
            // TicketNoteStreamID.
            await NoteStreamCommands.SaveNote(TenantCode, saveNoteForAssignmentChange);
        }

        
        return ticket;
    }
    
    /// <summary>
    /// Cancel path: the dialog is hidden first, then the host is told through CancelOperation.
    /// </summary>
    private async Task CloseDialog()
    {
        await _dialog!.HideAsync();
        await CancelOperation.InvokeAsync();
    }

    /// <summary>
    /// Clears the form fields and the error text and re-enables Save. The related-record list and
    /// the custom-ID flag are left as they are.
    /// </summary>
    private void ResetForm()
    {
        _errorMessage = "";
        _isSaveDisabled = false;
        _relatedRecordFriendlyID = null;
        _selectedPersonFriendlyIDAssignedToTicket = null;
        _ticketDescription = null;
        _title = null;
        _selectedTicketCategory = null;
    }

    private void RelatedRecordValueChanged()
    {
        // For example, an empty or null related record disables Save, and any non-empty value
        // enables it.
        _isSaveDisabled = string.IsNullOrEmpty(_relatedRecordFriendlyID);
    }
    
    public void Dispose()
    {
        _dialog!.Dispose();
    }

    private void SelectedTicketCategoryChanged(DefinedListItem selectedItem)
    {
        // Stores the item's DefinedListValue, which is the value SaveButtonClicked checks and
        // sends as the ticket's Category.
        _selectedTicketCategory = selectedItem.DefinedListValue;
    }
    /// <summary>
    /// Handles errors raised while loading ticket categories. It logs the exception and shows its
    /// best relevant message, and it returns a completed task because no asynchronous work is
    /// needed.
    /// </summary>
    private Task HandleTicketCategoryDropDownException(Exception ex)
    {
        ErrorLogger.AddToErrorLog(ex, TELTATRO.Common.Logging.LogMetaData.Create(TenantCode));
        _errorMessage = $"Ticket categories error: {ex.GetBestRelevantMessage()}";
        return Task.CompletedTask;
    }
}

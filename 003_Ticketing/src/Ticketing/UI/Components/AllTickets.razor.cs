/*
 * Shows a tenant's tickets on active and closed tabs whose headers carry counts, and offers a
 * dialog for adding a ticket to the supplied related records. After the first render the active
 * grid is asked to reload. GetTicketsForTenant queries both the active and the closed lists on
 * every call, so both header counts stay current, and then returns only the list that was asked
 * for. Query failures are logged and shown through _errorMessage instead of thrown, and an empty
 * list comes back. Disposing releases both grids.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.UI.Components.Basic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Grids;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Ticketing.Core.Model;

namespace Ticketing.UI.Components
{
    public partial class AllTickets : ComponentBase, IDisposable
    {
        /// <summary>
        /// Scopes every ticket query and every error log entry.
        /// </summary>
        [EditorRequired] [Parameter] public string TenantCode { get; set; }

        [Parameter] public string CurrentUserFriendlyID { get; set; }

        [Parameter] public bool ShouldShowHeader { get; set; } = true;

        /// <summary>
        /// Used in the error text when no records are supplied, e.g. "No Related Record found to
        /// add a ticket to."
        /// </summary>
        [Parameter] public string RelatedRecordTypeLabel { get; set; } = "Related Record";

        /// <summary>
        /// A null or empty collection turns off adding tickets.
        /// </summary>
        [Parameter] public ICollection<TicketRelatedRecordIdentifier> TicketRelatedRecordIdentifiers { get; set; } =
            new List<TicketRelatedRecordIdentifier>();

        private TicketsGrid _ticketsGridActive;
        private TicketsGrid _ticketsGridClosed;

        private string _errorMessage;

        [Inject] private IErrorLogger ErrorLogger { get; set; }
        [Inject] private ICurrentTicketQueries CurrentTicketQueries { get; set; }
        private AddNewTicketDialog _addNewTicketDialog;
        /// <summary>
        /// Uses the same test as the guard in OpenNewTicketDialog.
        /// </summary>
        private bool _canAddNewTickets => TicketRelatedRecordIdentifiers != null && TicketRelatedRecordIdentifiers.Any();

        /// <summary>
        /// For example, _countActive 3 gives "3 Active" and 0 gives "No Active Tickets".
        /// </summary>
        private string GetActiveTabHeaderText => _countActive > 0 ? $"{_countActive} Active" : "No Active Tickets";
        private string GetClosedTabHeaderText => _countClosed > 0 ? $"{_countClosed} Closed" : "No Closed Tickets";
        /// <summary>
        /// Both counts are set only by GetTicketsForTenant, so the headers read zero until a query
        /// succeeds.
        /// </summary>
        private int _countActive;
        private int _countClosed;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Grid references exist only once rendering has happened, so the refresh waits for the
            // first render and later renders skip it.
            if (firstRender)
            {
                await RefreshActiveTicketsGrid();
            }
        }

        private async Task OpenNewTicketDialog()
        {
            // Sets an error message and does not open the dialog when there is nothing to attach a
            // ticket to.
            if (TicketRelatedRecordIdentifiers == null || !TicketRelatedRecordIdentifiers.Any())
            {
                _errorMessage = "No " + RelatedRecordTypeLabel + " found to add a ticket to.";
                return;
            }
            await _addNewTicketDialog?.OpenDialogAsync(TicketRelatedRecordIdentifiers, false);
        }

        private async Task<ICollection<CurrentTicket>> GetTicketsForTenant(bool returnActiveOnesOnly)
        {
            try
            {
                // A null result counts as empty. Both queries run whichever list is requested, so
                // the two counts refresh together.
                var activeTickets = await CurrentTicketQueries.GetActive(TenantCode) ?? new List<CurrentTicket>();
                if (_countActive != activeTickets.Count)
                    _countActive = activeTickets.Count;
                var closedTickets = await CurrentTicketQueries.GetClosed(TenantCode) ?? new List<CurrentTicket>();
                if (_countClosed != closedTickets.Count)
                    _countClosed = closedTickets.Count;
                return returnActiveOnesOnly ? activeTickets : closedTickets;
            }
            catch (Exception ex)
            {
                ErrorLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
                // Execution falls through to the empty list returned after the finally block.
                _errorMessage = ex.GetBestRelevantMessage();
            }
            finally
            {
                // Runs on both success and failure, so new counts or the error message get
                // rendered.
                StateHasChanged();
            }

            return new List<CurrentTicket>();
        }

        public async Task RefreshActiveTicketsGrid()
        {
            // Does nothing until rendering has set the grid reference.
            if (_ticketsGridActive != null) await _ticketsGridActive.RefreshGrid(true);
        }

        public async Task RefreshOpenTicketsGrid()
        {
            if (_ticketsGridActive != null) await _ticketsGridActive.RefreshGrid(true);
        }

        /// <summary>
        /// The null-conditional calls cover grids that were never rendered.
        /// </summary>
        public void Dispose()
        {
            _ticketsGridActive?.Dispose();
            _ticketsGridClosed?.Dispose();
        }
    }
}

/*
 * Shows the tickets linked to one related record on active and closed tabs, split by each ticket's
 * IsActiveStatus. A single query fetches every ticket for the record. GetTicketsForRelatedRecord
 * splits the result, updates both tab counts and returns the half that was asked for. After the
 * first render the open grid is refreshed, and RefreshAllData refreshes the open grid and then the
 * closed one. Failures are logged, shown through _errorMessage and yield an empty list. Disposing
 * releases both grids and the dialog.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.UI.Components.Basic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;

namespace Ticketing.UI.Components
{
    public partial class TicketsForRelatedRecord : ComponentBase, IDisposable
    {
        [EditorRequired] [Parameter] public string TenantCode { get; set; }

        /// <summary>
        /// Passed together with TenantCode to fetch this record's tickets.
        /// </summary>
        [EditorRequired] [Parameter] public string RelatedRecordFriendlyID { get; set; }

        [Parameter] public string CurrentUserFriendlyID { get; set; }
        [Parameter] public bool ShouldShowHeader { get; set; } = true;
        [Parameter] public string RelatedRecordTypeLabel { get; set; } = "Related Record";

        private TicketsGrid _ticketsGridOpen;
        private TicketsGrid _ticketsGridClosed;

        private string _errorMessage;

        [Inject] private IEventLogger EventLogger { get; set; }
        [Inject] private ICurrentTicketQueries CurrentTicketQueries { get; set; }
        private AddNewTicketDialog _addNewTicketDialog;

        /// <summary>
        /// For example, 2 gives "2 Active" and 0 gives "No Active Tickets".
        /// </summary>
        private string GetActiveTabHeaderText => _countActive > 0 ? $"{_countActive} Active" : "No Active Tickets";
        private string GetClosedTabHeaderText => _countClosed > 0 ? $"{_countClosed} Closed" : "No Closed Tickets";
        private int _countActive;
        private int _countClosed;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The grid reference is only set after rendering, so the refresh waits for the
                // first render.
                await RefreshOpenTicketsGrid();
            }
        }


        private async Task OpenNewTicketDialog(string relatedRecordFriendlyID)
        {
            // Passes a single record ID to the dialog, unlike the tenant-wide view, which passes a
            // collection.
            await _addNewTicketDialog?.OpenDialogAsync(relatedRecordFriendlyID);
        }

        private async Task<ICollection<CurrentTicket>> GetTicketsForRelatedRecord(bool returnActiveOnesOnly)
        {
            try
            {
                // A null result is treated as an empty list.
                var allTickets = await CurrentTicketQueries.GetForRelatedRecordFriendlyID(TenantCode, RelatedRecordFriendlyID) ?? new List<CurrentTicket>();
                // ToList materialises each half, so Count and the returned list don't re-run the
                // filter. For example, 5 tickets with 2 active give 2 active and 3 closed.
                var activeTickets = allTickets.Where(t => t.IsActiveStatus).ToList();
                if (_countActive != activeTickets.Count)
                    _countActive = activeTickets.Count;
                var closedTickets = allTickets.Where(t => !t.IsActiveStatus).ToList();
                if (_countClosed != closedTickets.Count)
                    _countClosed = closedTickets.Count;
                // Re-renders so the tab headers show the new counts.
                StateHasChanged();
                return returnActiveOnesOnly ? activeTickets : closedTickets;
            }
            catch (Exception ex)
            {
                _errorMessage = ex.GetBestRelevantMessage();
                EventLogger.AddToErrorLog(ex, LogMetaData.Create(TenantCode));
                StateHasChanged();
                // The grid gets no rows instead of an exception.
                return new List<CurrentTicket>();
            }
        }

        public async Task RefreshOpenTicketsGrid()
        {
            if (_ticketsGridOpen != null) await _ticketsGridOpen.RefreshGrid(true);
        }

        public async Task RefreshAllData()
        {
            await RefreshOpenTicketsGrid();
            // Runs after the open grid's refresh has finished, never alongside it.
            if (_ticketsGridClosed != null) await _ticketsGridClosed.RefreshGrid(true);
        }

        public void Dispose()
        {
            // The null-conditional calls cover components that were never rendered.
            _ticketsGridOpen?.Dispose();
            _ticketsGridClosed?.Dispose();
            _addNewTicketDialog?.Dispose();
        }
    }
}

/*
 * Contract for saving a hidden event; HiddenEventCommands implements it over HTTP.
 */
using Ticketing.Core.Model;
using System.Threading.Tasks;

namespace Ticketing.UI.DataAccess.Commands
{
    public interface IHiddenEventCommands
    {
        Task Save(HiddenEvent hiddenEvent);
    }
}

/*
 * Contract for obtaining a tenant's next short code of a given length.
 */
using System.Threading.Tasks;

namespace Ticketing.UI.DataAccess.DataGenerator
{
    public interface IDataGeneratorQueries
    {
        Task<string> GetNextShortCode(string tenantCode, int stringLength);
    }
}

// Stand-in for the maker's Ixtelin.BigDataSdk, which can't be had here.
using System.Threading.Tasks;

namespace Ixtelin.BigDataSdk
{
    public interface IBigDataClient
    {
        Task PostSerializableDataAsync(object data, string appId);
    }
}

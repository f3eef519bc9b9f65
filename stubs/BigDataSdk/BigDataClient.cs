// Stand-in for the maker's Ixtelin.BigDataSdk, which can't be had here: posts a data contract as
// JSON to the URL that BIGDATA_URL sets.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Ixtelin.BigDataSdk
{
    public class BigDataClient : IBigDataClient
    {
        private readonly string _url = Environment.GetEnvironmentVariable("BIGDATA_URL") ?? "http://localhost:8090/bigdata";

        /// <summary>
        /// Throws when the send fails or the service answers with a failure status.
        /// </summary>
        public async Task PostSerializableDataAsync(object data, string appId)
        {
            var settings = new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(data.GetType(), settings).WriteObject(stream, data);
                using (var client = new HttpClient())
                using (var content = new ByteArrayContent(stream.ToArray()))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    client.DefaultRequestHeaders.Add("X-App-Id", appId);
                    using (var response = await client.PostAsync(_url, content))
                    {
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }
    }
}

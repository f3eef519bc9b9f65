/*
 * Wraps a BigData SDK client that posts one event per call. Init stores the user id, version and
 * fingerprint, then creates the client, printing rather than throwing if creation fails. PushEvent
 * builds a MelraZoEvent from those stored fields plus its arguments and posts it under the fixed
 * app id, again printing any error. Call Init first: without it the fields are null and the client
 * is unset, so the post throws inside PushEvent's try and is only printed.
 */
using Ixtelin.BigDataSdk;
using MelraZo.AppEventDefinition;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelraZo.InstallStats.BigData
{
    public class BigDataService
    {
        private const string CortexAPPID = "<app-id>";
        private IBigDataClient _bigDataClient;
        private string _uuid;
        private string _cortexVersion;
        private string _deviceFingerprint;

        public void Init(string uuid, string cortexVersion, string deviceFingerprint)
        {
            this._uuid = uuid;
            this._cortexVersion = cortexVersion;
            this._deviceFingerprint = deviceFingerprint;
            try
            {
                // If this throws, _bigDataClient stays null, and every later PushEvent then fails
                // inside its try block.
                _bigDataClient = new BigDataClient();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Create BigDataClient failed." + Environment.NewLine + ex);
            }
        }

        public async Task PushEvent(string category, string action, string label = null, long? value = null, IDictionary<EventDimensions, string> dimensions = null)
        {
            var data = CreateEvent(category, action, label, value, dimensions);
            try
            {
                Console.WriteLine($"Send event: {category}:{action}:{label}:{value}");
                await _bigDataClient.PostSerializableDataAsync(data, CortexAPPID);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Send event failed: {category}:{action}:{label}:{value}" + Environment.NewLine + ex);
            }
        }

        private MelraZoEvent CreateEvent(string category, string action, string label = null, long? value = null, IDictionary<EventDimensions, string> dimensions = null)
        {
            // A null action or label becomes an empty string and a null value becomes 0, so the
            // serialized event carries no null scalars apart from the stored fields.
            return new MelraZoEvent
            {
                UUID = _uuid,
                CortexVersion = _cortexVersion,
                DeviceFingerprint = _deviceFingerprint,
                Timestamp = S3AvroFormater.GetUtcNow(),

                EventCategory = category,
                EventAction = action ?? string.Empty,
                EventLabel = label ?? string.Empty,
                EventValue = value.HasValue ? value.Value : 0,
                EventDimensions = ConvertToBigDataDimensions(dimensions),
            };
        }

        private Dictionary<string, string> ConvertToBigDataDimensions(IDictionary<EventDimensions, string> dimensions)
        {
            // Returns an empty dictionary, never null, when no dimensions are given.
            var res = new Dictionary<string, string>();
            if (dimensions != null)
            {
                foreach (var item in dimensions)
                {
                    // Each key is the enum member's byte value written in decimal; for example, a
                    // member whose value is 3 becomes key "3", matching the byte keys the GA event
                    // uses.
                    var key = ((byte)item.Key).ToString();
                    res.Add(key, item.Value);
                }
            }
            return res;
        }
    }
}

// Stand-in for the maker's Ixtelin.GoogleAnalytics client library, which can't be had here: sends
// Measurement Protocol (v1) event hits to the collect URL that GA_COLLECT_URL sets.
using Ixtelin.GoogleAnalytics.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ixtelin.GoogleAnalytics
{
    public class GAHitsTracker
    {
        private readonly string _collectUrl = Environment.GetEnvironmentVariable("GA_COLLECT_URL") ?? "http://localhost:8090/collect";
        private readonly string _trackingId;
        private readonly string _clientId;
        private readonly string _appName;
        private readonly string _userId;
        private readonly string _appVersion;
        private readonly IGALogger _logger;

        public GAHitsTracker(string trackingId, string clientId, string appName, string userId, string appVersion, IGALogger logger)
        {
            _trackingId = trackingId;
            _clientId = clientId;
            _appName = appName;
            _userId = userId;
            _appVersion = appVersion;
            _logger = logger;
        }

        public async Task<SendingHitResult> SendEventAsync(string category, string action, string label = null, long? value = null, IDictionary<byte, string> customDimensions = null)
        {
            var hit = new Dictionary<string, string>
            {
                { "v", "1" }, { "tid", _trackingId }, { "cid", _clientId }, { "uid", _userId },
                { "an", _appName }, { "av", _appVersion }, { "t", "event" }, { "ec", category }, { "ea", action },
            };
            if (label != null)
            {
                hit["el"] = label;
            }
            if (value.HasValue)
            {
                hit["ev"] = value.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (customDimensions != null)
            {
                foreach (var dimension in customDimensions)
                {
                    hit["cd" + dimension.Key] = dimension.Value;
                }
            }

            var name = $"{category}:{action}";
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.PostAsync(_collectUrl, new FormUrlEncodedContent(hit)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.Info("GA hit sent: " + name);
                        return new SendingHitResult { Success = true };
                    }
                    var failure = new HttpRequestException($"GA answered {(int)response.StatusCode} {response.ReasonPhrase}");
                    _logger.Warn(failure, "GA hit refused: " + name);
                    return new SendingHitResult { Exception = failure };
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GA hit not sent: " + name);
                return new SendingHitResult { Exception = ex };
            }
        }
    }
}

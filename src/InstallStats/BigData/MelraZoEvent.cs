/*
 * Describes one analytics event in the shape BigDataService posts it. Only the properties marked
 * DataMember are part of the data contract. EventDimensions starts as an empty dictionary so it is
 * never null. ToString joins category, action, label and value with colons.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelraZo.InstallStats.BigData
{
    [DataContract]
    public class MelraZoEvent
    {
        [DataMember]
        public string UUID { get; set; }

        [DataMember]
        public string CortexVersion { get; set; }

        [DataMember]
        public string DeviceFingerprint { get; set; }

        [DataMember]
        public string Timestamp { get; set; }

        [DataMember]
        public string EventCategory { get; set; }

        [DataMember]
        public string EventAction { get; set; }

        [DataMember]
        public string EventLabel { get; set; }

        [DataMember]
        public long EventValue { get; set; }

        [DataMember]
        public Dictionary<string, string> EventDimensions { get; set; } = new Dictionary<string, string>();

        public override string ToString()
        {
            return $"{EventCategory}:{EventAction}:{EventLabel}:{EventValue}";
        }
    }
}

namespace MelraZo.InstallStats.BigData
{
    /// <summary>
    /// Data contract for the event posted to BigData; member names form the serialized field names,
    /// so renaming a property changes the wire format.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class MelraZoEvent
    {
        [System.Runtime.Serialization.DataMember]
        public string UUID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string CortexVersion { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DeviceFingerprint { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Timestamp { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string EventCategory { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string EventAction { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string EventLabel { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long EventValue { get; set; }

        /// <summary>
        /// Initialized so the field serializes as an empty map rather than null when the object is
        /// built without dimensions.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.Collections.Generic.Dictionary<string,string> EventDimensions { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        public override string ToString()
        {
            return $"{EventCategory}:{EventAction}:{EventLabel}:{EventValue}";
        }
    }
}
